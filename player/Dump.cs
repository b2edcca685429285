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
            }
            return sb.ToString();
        }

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
                case AudioSource a: return string.Format(CultureInfo.InvariantCulture, " [audio {0} volume {1:0.##}{2}]", N(a.clip), a.volume, a.isPlaying ? " playing" : "");
                case Camera cam when cam.enabled: return cam.orthographic ? string.Format(CultureInfo.InvariantCulture, " [camera ortho size {0:0.##}]", cam.orthographicSize) : string.Format(CultureInfo.InvariantCulture, " [camera fov {0:0.##}]", cam.fieldOfView);
                case MonoBehaviour m when !(m is UnityEngine.EventSystems.UIBehaviour) && m.GetType().Assembly == typeof(Main).Assembly: return $" <{m.GetType().Name}>";
                default: return "";
            }
        }
    }
}
