// Stand-in for the Unity engine (not the engine): Camera projection on the fixed screen, and the command
// buffers added to it (kept, not drawn).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        readonly Dictionary<CameraEvent, List<CommandBuffer>> buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public DepthTextureMode depthTextureMode { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        Rect? pixelRectValue;
        public Rect pixelRect { get => pixelRectValue ?? new Rect(0, 0, targetTexture != null ? targetTexture.width : Screen.width, targetTexture != null ? targetTexture.height : Screen.height); set => pixelRectValue = value; }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect => pixelRect.height == 0 ? 1f : pixelRect.width / pixelRect.height;

        public static Camera main => Engine.SceneObjects<Camera>(false).FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
        /// <summary>
        /// Always returns the main camera here; in Unity, current is the camera that is rendering
        /// at that moment and is null outside rendering.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras => Engine.SceneObjects<Camera>(false).Where(c => c.enabled).ToArray();
        public static int allCamerasCount => allCameras.Length;

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!buffers.TryGetValue(evt, out var list)) buffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { if (buffers.TryGetValue(evt, out var list)) list.Remove(buffer); }
        public void RemoveAllCommandBuffers() => buffers.Clear();
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => buffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];
        /// <summary>
        /// Not part of Unity's Camera: lists each kept buffer paired with its event.
        /// </summary>
        public IEnumerable<(CameraEvent evt, CommandBuffer buffer)> AllCommandBuffers => buffers.SelectMany(p => p.Value.Select(b => (p.Key, b)));
        /// <summary>
        /// Renders nothing here; in Unity it renders the camera once on demand.
        /// </summary>
        public void Render() { }

        // Camera space: x right, y up, z forward (the transform's own axes, without its scale).
        Vector3 ToView(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 FromView(Vector3 view) => transform.position + transform.rotation * view;
        float HalfHeightAt(float z) => orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float hh = HalfHeightAt(v.z), hw = hh * aspect;
            Rect r = pixelRect;
            return new Vector3(r.x + (v.x / hw * 0.5f + 0.5f) * r.width, r.y + (v.y / hh * 0.5f + 0.5f) * r.height, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position); Rect r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float hh = HalfHeightAt(position.z), hw = hh * aspect;
            float vx = ((position.x - r.x) / r.width - 0.5f) * 2f * hw, vy = ((position.y - r.y) / r.height - 0.5f) * 2f * hh;
            return FromView(new Vector3(vx, vy, position.z));
        }
        public Vector3 ViewportToWorldPoint(Vector3 p) { Rect r = pixelRect; return ScreenToWorldPoint(new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z)); }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(pos.x, pos.y, orthographic ? farClipPlane : 1f));
            return new Ray(near, orthographic ? transform.forward : far - transform.position);
        }
        public Ray ViewportPointToRay(Vector3 p) { Rect r = pixelRect; return ScreenPointToRay(new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, 0)); }
    }
}
