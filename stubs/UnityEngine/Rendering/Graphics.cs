// Stand-in for the Unity engine (not the engine): Graphics (blits copy pixels; instanced draws are recorded for the
// current frame, not drawn), SystemInfo, Cursor (remembered), and the camera enums.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Graphics adds draws to a per-frame list, which BeginFrame clears, and copies pixels for
    /// blits. SystemInfo returns fixed values and Cursor only remembers what was set.
    /// </summary>
    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public static class Graphics
    {
        // One draw call of the current frame (Graphics.DrawMesh / DrawMeshInstanced): what, with what, how many, where.
        public sealed class DrawCall
        {
            internal DrawCall(Mesh mesh, int submesh, Material material, Matrix4x4[] matrices, MaterialPropertyBlock properties)
            {
                this.mesh = mesh; this.submesh = submesh; this.material = material;
                count = matrices.Length;
                positions = matrices.Select(m => m.GetPosition()).ToArray();
                this.properties = properties == null ? null : new MaterialPropertyBlock(properties);
            }
            public Mesh mesh { get; }
            public int submesh { get; }
            public Material material { get; }
            public int count { get; }
            public IReadOnlyList<Vector3> positions { get; }
            public MaterialPropertyBlock properties { get; }
            public override string ToString() => $"{(mesh ? mesh.name : "null")} x{count} with {(material ? material.name : "null")}" + (count > 0 ? $" first at {positions[0]}" : "");
        }

        static readonly List<DrawCall> frameDraws = new List<DrawCall>();
        // The draws made this frame (cleared at the start of each frame).
        public static IReadOnlyList<DrawCall> FrameDraws => frameDraws;
        internal static void BeginFrame() => frameDraws.Clear();

        const int MaxInstances = 1023;

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices) => DrawMeshInstanced(mesh, submeshIndex, material, matrices, null);
        /// <summary>
        /// The shadow, layer and camera arguments are ignored, unlike Unity, where a camera limits
        /// the draw to that one camera.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null)
        {
            if (matrices == null) throw new ArgumentNullException(nameof(matrices));
            Record(mesh, submeshIndex, material, matrices.ToArray(), matrices.Count, properties);
        }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) => DrawMeshInstanced(mesh, submeshIndex, material, matrices, matrices?.Length ?? 0, null);
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count) => DrawMeshInstanced(mesh, submeshIndex, material, matrices, count, null);
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null)
        {
            if (matrices == null) throw new ArgumentNullException(nameof(matrices));
            Record(mesh, submeshIndex, material, matrices, count, properties);
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) => DrawMesh(mesh, matrix, material, layer, null, 0, null);
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) => DrawMesh(mesh, matrix, material, layer, camera, 0, null);
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties)
            => Record(mesh, submeshIndex, material, new[] { matrix }, 1, properties);
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
            => DrawMesh(mesh, Matrix4x4.TRS(position, rotation, Vector3.one), material, layer);

        // The engine's checks: a mesh and material are needed, at most 1023 instances; an empty draw draws nothing.
        static void Record(Mesh mesh, int submesh, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
            if (submesh < 0 || submesh >= mesh.subMeshCount) throw new ArgumentOutOfRangeException("submeshIndex", "submeshIndex out of range.");
            if (count < 0 || count > Math.Min(MaxInstances, matrices.Length)) throw new ArgumentOutOfRangeException(nameof(count), "Count must be in the range of 0 to 1023.");
            if (count == 0) return;
            var used = new Matrix4x4[count];
            Array.Copy(matrices, used, count);
            frameDraws.Add(new DrawCall(mesh, submesh, material, used, properties));
        }

        // Copies (stretching) the source's pixels into dest, then dest is the active render target, as in the engine.
        // A material can't run here, so with one it is the same copy. A null dest is the screen: nothing is kept.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source != null && dest != null && (source is Texture2D || source is RenderTexture)) dest.StretchFrom(source);
            RenderTexture.active = dest;
        }
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, mat, -1);
        /// <summary>
        /// The pass number is ignored as well as the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (mat == null) throw new ArgumentNullException(nameof(mat));
            Blit(source, dest);
        }
        public static void Blit(Texture source, Material mat) => Blit(source, null, mat, -1);
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height) throw new ArgumentException("Graphics.CopyTexture called with mismatching texture sizes");
            Array.Copy(src.pixels, dst.pixels, dst.pixels.Length);
        }
    }

    /// <summary>
    /// Every value here is fixed, unlike Unity, which reports the device and system it runs on.
    /// </summary>
    public static class SystemInfo
    {
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
        public static bool SupportsTextureFormat(TextureFormat format) => true;
        public static bool usesReversedZBuffer => true;
        public static bool supportsInstancing => true;
        public static bool supportsComputeShaders => false;
        public static int maxTextureSize => 16384;
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static int systemMemorySize => 8192;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string deviceModel => "Stand-in";
        public static string deviceUniqueIdentifier => "0";
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        // Stand-in only: the cursor last set, for the host's dump.
        public static Texture2D currentTexture { get; private set; }
        public static Vector2 currentHotspot { get; private set; }
        public static CursorMode currentMode { get; private set; }

        /// <summary>
        /// This only remembers the cursor, whereas Unity also changes the cursor shown.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            currentTexture = texture; currentHotspot = hotspot; currentMode = cursorMode;
        }

        internal static void ResetState() { currentTexture = null; currentHotspot = Vector2.zero; currentMode = CursorMode.Auto; visible = true; lockState = CursorLockMode.None; }
    }
}
