// The player's screen in words: the active objects of the scene, what each visible component shows, then the
// cursor and the GUI labels drawn this frame.
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public static class Dump
    {
        public static string Scene(GameObject root = null)
        {
            var sb = new StringBuilder();
            var roots = root != null ? new[] { root } : SceneManager.GetActiveScene().GetRootGameObjects()
                .Concat(SceneManager.GetDontDestroyOnLoadRoots()).ToArray();
            sb.Append("scene ").Append(SceneManager.GetActiveScene().name).Append('\n');
            foreach (GameObject go in roots) Write(go, 0, sb);
            if (root == null)
            {
                if (Cursor.currentTexture != null) sb.Append("cursor ").Append(Cursor.currentTexture.name).Append('\n');
                foreach (var label in GUI.Labels) sb.Append("label \"").Append(label.text).Append("\"\n");
                Drawing(sb);
            }
            return sb.ToString();
        }

        // What the renderer is asked to draw this frame: each camera buffer's draws (grouped runs: what, how many,
        // where), the frame's instanced draws by material, and the shader globals.
        static void Drawing(StringBuilder sb)
        {
            foreach (Camera cam in Camera.allCameras)
                foreach (var (evt, buffer) in cam.AllCommandBuffers)
                {
                    sb.Append("buffer ").Append(cam.name).Append(' ').Append(evt).Append(" \"").Append(buffer.name).Append("\":");
                    var draws = buffer.Entries.Where(e => e.kind.StartsWith("Draw") || e.kind.StartsWith("Blit")).ToList();
                    if (draws.Count == 0) sb.Append(" nothing");
                    for (int i = 0, j; i < draws.Count; i = j)
                    {
                        for (j = i + 1; j < draws.Count && What(draws[j]) == What(draws[i]) && draws[j].material == draws[i].material; j++) { }
                        var run = draws.GetRange(i, j - i);
                        sb.Append(i > 0 ? ";" : "").Append(' ').Append(What(run[0])).Append(" x").Append(run.Sum(e => System.Math.Max(1, e.count)));
                        if (run[0].material != null) sb.Append(" with ").Append(M(run[0].material));
                        if (run[0].pass >= 0) sb.Append(" pass ").Append(string.Join(",", run.Select(e => e.pass).Distinct()));
                        if (run[0].kind.StartsWith("Blit")) sb.Append(" to ").Append(run[^1].target);
                        else
                        {
                            Matrix4x4 m = run[0].matrices != null ? run[0].matrices[0] : run[0].matrix;
                            sb.Append(" at ").Append(V(m.GetPosition()));
                            if (run.Count == 1 && Mathf.Abs(Mathf.DeltaAngle(0f, m.rotation.eulerAngles.z)) > 0.5f) sb.Append(" rot ").Append(Mathf.RoundToInt(m.rotation.eulerAngles.z));
                        }
                    }
                    sb.Append('\n');
                }
            foreach (var group in Graphics.FrameDraws.GroupBy(d => (d.material, props: d.properties?.ToString() ?? "")))
                sb.Append("draw ").Append(M(group.Key.material)).Append(group.Key.props.Length > 0 ? " {" + group.Key.props + "}" : "").Append(": ")
                    .Append(string.Join(", ", group.Select(d => N(d.mesh) + " x" + d.count))).Append(" first at ").Append(V(group.First().positions[0])).Append('\n');
            string globals = Shader.DescribeGlobals();
            if (globals.Length > 0) sb.Append("globals ").Append(globals).Append('\n');
        }

        static string M(Material m) => !m ? "none" : m.name.Length > 0 ? m.name : m.shader ? m.shader.name : "material";
        // A draw's subject: its mesh, else the renderer, else the material's texture; blits are "blit".
        static string What(UnityEngine.Rendering.CommandBuffer.Entry e) => e.kind.StartsWith("Blit") ? "blit" : e.renderer != null ? e.renderer.name
            : !string.IsNullOrEmpty(e.mesh?.name) ? e.mesh.name : e.material?.mainTexture != null ? e.material.mainTexture.name : "mesh";

        static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z);
        static string C(Color c) => c == Color.white ? "" : string.Format(CultureInfo.InvariantCulture, " colour({0:0.##},{1:0.##},{2:0.##},{3:0.##})", c.r, c.g, c.b, c.a);
        static string N(Object o) => o == null ? "none" : o.name;

        static void Write(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(go.name).Append(' ').Append(V(go.transform.position));
            Vector3 e = go.transform.eulerAngles;
            if (e.sqrMagnitude > 0.01f) sb.Append(" rot").Append(V(e));
            foreach (Component c in go.GetComponents<Component>()) sb.Append(Describe(c));
            sb.Append('\n');
            foreach (Transform child in go.transform) Write(child.gameObject, depth + 1, sb);
        }

        static string Describe(Component c)
        {
            switch (c)
            {
                case SpriteRenderer sr when sr.enabled: return $" [sprite {N(sr.sprite)}{C(sr.color)}]";
                case LineRenderer l when l.enabled: return l.positionCount == 0 ? " [line]" : $" [line {l.positionCount} points {V(l.GetPosition(0))}..{V(l.GetPosition(l.positionCount - 1))}]";
                case Renderer r when r.enabled: return $" [material {string.Join(", ", r.sharedMaterials.Select(N))}]";
                case Image img when img.enabled: return $" [image {N(img.sprite)}{C(img.color)}]";
                case Text t when t.enabled: return $" [text \"{t.text}\"]";
                case TMPro.TMP_Text t when t.enabled: return $" [text \"{t.text}\"]";
                case Button b: return b.interactable ? " [button]" : " [button disabled]";
                case Toggle t: return $" [toggle {(t.isOn ? "on" : "off")}]";
                case Slider s: return string.Format(CultureInfo.InvariantCulture, " [slider {0:0.##}]", s.value);
                case Dropdown d: return $" [dropdown {d.value}: {(d.value < d.options.Count ? d.options[d.value].text : "")}]";
                case InputField f: return $" [input \"{f.text}\"]";
                case TMPro.TMP_InputField f: return $" [input \"{f.text}\"]";
                case CanvasGroup g when g.enabled && g.alpha < 1f: return string.Format(CultureInfo.InvariantCulture, " [group alpha {0:0.##}]", g.alpha);
                case AudioSource a: return string.Format(CultureInfo.InvariantCulture, " [audio {0} volume {1:0.##}{2}{3}]", N(a.clip), a.volume, a.isPlaying ? " playing" : "",
                    a.lastOneShotClip == null ? "" : string.Format(CultureInfo.InvariantCulture, ", last one-shot {0} at {1:0.##}", a.lastOneShotClip.name, a.lastOneShotVolume));
                case Camera cam when cam.enabled: return cam.orthographic ? string.Format(CultureInfo.InvariantCulture, " [camera ortho size {0:0.##}]", cam.orthographicSize) : string.Format(CultureInfo.InvariantCulture, " [camera fov {0:0.##}]", cam.fieldOfView);
                case MonoBehaviour m when !(m is UnityEngine.EventSystems.UIBehaviour) && m.GetType().Assembly == typeof(Main).Assembly: return $" <{m.GetType().Name}>";
                default: return "";
            }
        }
    }
}
