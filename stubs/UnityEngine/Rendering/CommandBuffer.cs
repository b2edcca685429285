// Stand-in for the Unity engine (not the engine): UnityEngine.Rendering. A CommandBuffer records its calls (kept until
// Clear, never executed); RenderState is the engine's per-frame rendering step, which here only clears camera targets
// and runs post-processing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering.PostProcessing;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Each call on a CommandBuffer appends one Entry, and arrays and property blocks are copied
    /// when recorded. A RenderTargetIdentifier names the target or source of a call. RenderState
    /// walks the active cameras in depth order: it first fills target textures, then runs
    /// post-processing layers.
    /// </summary>
    public enum CameraEvent
    {
        BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeDepthNormalsTexture = 2, AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4, AfterGBuffer = 5, BeforeLighting = 6, AfterLighting = 7, BeforeFinalPass = 8, AfterFinalPass = 9,
        BeforeForwardOpaque = 10, AfterForwardOpaque = 11, BeforeImageEffectsOpaque = 12, AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14, AfterSkybox = 15, BeforeForwardAlpha = 16, AfterForwardAlpha = 17, BeforeImageEffects = 18,
        AfterImageEffects = 19, AfterEverything = 20, BeforeReflections = 21, AfterReflections = 22,
        BeforeHaloAndLensFlares = 23, AfterHaloAndLensFlares = 24,
    }

    public enum BuiltinRenderTextureType
    {
        PropertyName = -4, BufferPtr = -3, RenderTexture = -2, BindableTexture = -1, None = 0, CurrentActive = 1,
        CameraTarget = 2, Depth = 3, DepthNormals = 4, ResolvedDepth = 5, PrepassNormalsSpec = 7, PrepassLight = 8,
        PrepassLightSpec = 9, GBuffer0 = 10, GBuffer1 = 11, GBuffer2 = 12, GBuffer3 = 13, Reflections = 14,
        MotionVectors = 15, GBuffer4 = 16, GBuffer5 = 17, GBuffer6 = 18, GBuffer7 = 19,
    }

    public enum RenderBufferLoadAction { Load = 0, Clear = 1, DontCare = 2 }
    public enum RenderBufferStoreAction { Store = 0, Resolve = 1, StoreAndResolve = 2, DontCare = 3 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, PlayStation3 = 3, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }

    public struct RenderTargetIdentifier : IEquatable<RenderTargetIdentifier>
    {
        readonly BuiltinRenderTextureType m_Type;
        readonly int m_NameID;
        readonly Texture m_Texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { m_Type = type; m_NameID = -1; m_Texture = null; }
        public RenderTargetIdentifier(int nameID) { m_Type = BuiltinRenderTextureType.PropertyName; m_NameID = nameID; m_Texture = null; }
        public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }
        public RenderTargetIdentifier(Texture tex)
        {
            m_Type = tex == null ? BuiltinRenderTextureType.None : tex is RenderTexture ? BuiltinRenderTextureType.RenderTexture : BuiltinRenderTextureType.BindableTexture;
            m_NameID = -1; m_Texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(string name) => new RenderTargetIdentifier(name);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
        public static implicit operator RenderTargetIdentifier(RenderTexture tex) => new RenderTargetIdentifier(tex);

        // Stand-in only: what the identifier names.
        public BuiltinRenderTextureType type => m_Type;
        public int nameID => m_NameID;
        public Texture texture => m_Texture;

        public static bool operator ==(RenderTargetIdentifier lhs, RenderTargetIdentifier rhs) => lhs.Equals(rhs);
        public static bool operator !=(RenderTargetIdentifier lhs, RenderTargetIdentifier rhs) => !lhs.Equals(rhs);
        public bool Equals(RenderTargetIdentifier rhs) => m_Type == rhs.m_Type && m_NameID == rhs.m_NameID && ReferenceEquals(m_Texture, rhs.m_Texture);
        public override bool Equals(object obj) => obj is RenderTargetIdentifier r && Equals(r);
        public override int GetHashCode() => ((int)m_Type * 397) ^ m_NameID ^ (m_Texture?.GetHashCode() ?? 0);
        public override string ToString() => m_Type switch
        {
            BuiltinRenderTextureType.PropertyName => Shader.NameOfID(m_NameID),
            BuiltinRenderTextureType.RenderTexture or BuiltinRenderTextureType.BindableTexture => $"{m_Texture.GetType().Name} '{(m_Texture ? m_Texture.name : "destroyed")}'",
            _ => m_Type.ToString(),
        };
    }

    public class CommandBuffer : IDisposable
    {
        // One recorded call. kind is the method's name (DrawMesh, DrawMeshInstanced, DrawRenderer, GetTemporaryRT,
        // ReleaseTemporaryRT, SetGlobalTexture, SetGlobalFloat, SetGlobalVector, SetGlobalColor, SetRenderTarget,
        // ClearRenderTarget, Blit, BlitFullscreenTriangle); the other members are set where the call has them.
        public sealed class Entry
        {
            public string kind { get; internal set; }
            public Mesh mesh { get; internal set; }
            public Material material { get; internal set; }
            public Renderer renderer { get; internal set; }
            public Matrix4x4 matrix { get; internal set; } = Matrix4x4.identity;
            public Matrix4x4[] matrices { get; internal set; }
            public int count { get; internal set; }
            public int submesh { get; internal set; }
            public int pass { get; internal set; } = -1;
            public MaterialPropertyBlock properties { get; internal set; }
            public RenderTargetIdentifier source { get; internal set; }
            public RenderTargetIdentifier target { get; internal set; }
            public int nameID { get; internal set; }
            public int width { get; internal set; }
            public int height { get; internal set; }
            public int depth { get; internal set; }
            public FilterMode filter { get; internal set; }
            public RenderTextureFormat format { get; internal set; }
            public RenderBufferLoadAction loadAction { get; internal set; }
            public RenderBufferStoreAction storeAction { get; internal set; }
            public object value { get; internal set; }
            public bool clear { get; internal set; }
            public Rect? viewport { get; internal set; }

            public override string ToString()
            {
                string M(Material m) => m == null ? "null" : m ? "'" + m.name + "'" + (m.shader ? " (" + m.shader.name + ")" : "") : "destroyed";
                string N(Object o) => o == null ? "null" : o ? "'" + o.name + "'" : "destroyed";
                switch (kind)
                {
                    case "DrawMesh": return $"DrawMesh {N(mesh)} at {matrix.GetPosition()} with {M(material)} pass {pass}";
                    case "DrawMeshInstanced": return $"DrawMeshInstanced {N(mesh)} x{count} with {M(material)} pass {pass}" + (count > 0 ? $" first at {matrices[0].GetPosition()}" : "");
                    case "DrawRenderer": return $"DrawRenderer {N(renderer)} with {M(material)}";
                    case "GetTemporaryRT": return $"GetTemporaryRT {Shader.NameOfID(nameID)} {width}x{height} depth {depth} {filter} {format}";
                    case "ReleaseTemporaryRT": return $"ReleaseTemporaryRT {Shader.NameOfID(nameID)}";
                    case "SetGlobalTexture": return $"SetGlobalTexture {Shader.NameOfID(nameID)} = {source}";
                    case "SetGlobalFloat": case "SetGlobalVector": case "SetGlobalColor": return $"{kind} {Shader.NameOfID(nameID)} = {value}";
                    case "SetRenderTarget": return $"SetRenderTarget {target} {loadAction}/{storeAction}";
                    case "ClearRenderTarget": return $"ClearRenderTarget {value}";
                    default: return $"{kind} {source} -> {target}" + (material != null ? $" with {M(material)} pass {pass}" : "");
                }
            }
        }

        readonly List<Entry> entries = new List<Entry>();

        public CommandBuffer() { }
        public string name { get; set; } = "";
        /// <summary>
        /// This is a fixed 64 bytes per recorded call, unlike Unity, whose sizeInBytes is the real
        /// size of the buffer.
        /// </summary>
        public int sizeInBytes => entries.Count * 64;
        // The calls recorded since the last Clear, in order.
        public IReadOnlyList<Entry> Entries => entries;
        public override string ToString() => $"CommandBuffer '{name}' ({entries.Count} commands)";

        public void Clear() => entries.Clear();
        /// <summary>
        /// Release and Dispose only drop the recorded entries here, while in Unity they free the
        /// native buffer.
        /// </summary>
        public void Release() => entries.Clear();
        public void Dispose() => entries.Clear();
        internal void Add(Entry e) => entries.Add(e);

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) => DrawMesh(mesh, matrix, material, 0, -1, null);
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) => DrawMesh(mesh, matrix, material, submeshIndex, -1, null);
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) => DrawMesh(mesh, matrix, material, submeshIndex, shaderPass, null);
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
            entries.Add(new Entry { kind = "DrawMesh", mesh = mesh, matrix = matrix, material = material, submesh = submeshIndex, pass = shaderPass, count = 1, properties = Copy(properties) });
        }

        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices) => DrawMeshInstanced(mesh, submeshIndex, material, shaderPass, matrices, matrices?.Length ?? 0, null);
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count) => DrawMeshInstanced(mesh, submeshIndex, material, shaderPass, matrices, count, null);
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
            if (matrices == null) throw new ArgumentNullException(nameof(matrices));
            if (count < 0 || count > Math.Min(1023, matrices.Length)) throw new ArgumentOutOfRangeException(nameof(count), "Count must be in the range of 0 to 1023.");
            var copy = new Matrix4x4[count];
            Array.Copy(matrices, copy, count);
            entries.Add(new Entry { kind = "DrawMeshInstanced", mesh = mesh, material = material, submesh = submeshIndex, pass = shaderPass, matrices = copy, count = count, properties = Copy(properties) });
        }

        public void DrawRenderer(Renderer renderer, Material material) => DrawRenderer(renderer, material, 0, -1);
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) => DrawRenderer(renderer, material, submeshIndex, -1);
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass)
        {
            if (renderer == null) throw new ArgumentNullException(nameof(renderer));
            if (material == null) throw new ArgumentNullException(nameof(material));
            entries.Add(new Entry { kind = "DrawRenderer", renderer = renderer, material = material, submesh = submeshIndex, pass = shaderPass, matrix = renderer.transform.localToWorldMatrix, count = 1 });
        }

        public void GetTemporaryRT(int nameID, int width, int height) => GetTemporaryRT(nameID, width, height, 0, FilterMode.Point, RenderTextureFormat.Default);
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer) => GetTemporaryRT(nameID, width, height, depthBuffer, FilterMode.Point, RenderTextureFormat.Default);
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) => GetTemporaryRT(nameID, width, height, depthBuffer, filter, RenderTextureFormat.Default);
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format)
            => entries.Add(new Entry { kind = "GetTemporaryRT", nameID = nameID, width = width, height = height, depth = depthBuffer, filter = filter, format = format, target = nameID });
        public void ReleaseTemporaryRT(int nameID) => entries.Add(new Entry { kind = "ReleaseTemporaryRT", nameID = nameID, target = nameID });

        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => entries.Add(new Entry { kind = "SetGlobalTexture", nameID = nameID, source = value });
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) => SetGlobalTexture(Shader.PropertyToID(name), value);
        public void SetGlobalFloat(int nameID, float value) => entries.Add(new Entry { kind = "SetGlobalFloat", nameID = nameID, value = value });
        public void SetGlobalFloat(string name, float value) => SetGlobalFloat(Shader.PropertyToID(name), value);
        public void SetGlobalVector(int nameID, Vector4 value) => entries.Add(new Entry { kind = "SetGlobalVector", nameID = nameID, value = value });
        public void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(Shader.PropertyToID(name), value);
        public void SetGlobalColor(int nameID, Color value) => entries.Add(new Entry { kind = "SetGlobalColor", nameID = nameID, value = value });
        public void SetGlobalColor(string name, Color value) => SetGlobalColor(Shader.PropertyToID(name), value);

        public void SetRenderTarget(RenderTargetIdentifier rt) => SetRenderTarget(rt, RenderBufferLoadAction.Load, RenderBufferStoreAction.Store);
        public void SetRenderTarget(RenderTargetIdentifier rt, RenderBufferLoadAction loadAction, RenderBufferStoreAction storeAction)
            => entries.Add(new Entry { kind = "SetRenderTarget", target = rt, loadAction = loadAction, storeAction = storeAction });
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) => ClearRenderTarget(clearDepth, clearColor, backgroundColor, 1f);
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
            => entries.Add(new Entry { kind = "ClearRenderTarget", value = (clearDepth, clearColor, backgroundColor, depth) });

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => entries.Add(new Entry { kind = "Blit", source = source, target = dest });
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => Blit(source, dest, mat, -1);
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass)
            => entries.Add(new Entry { kind = "Blit", source = source, target = dest, material = mat, pass = pass });

        static MaterialPropertyBlock Copy(MaterialPropertyBlock p) => p == null ? null : new MaterialPropertyBlock(p);
    }

    // The engine's rendering step of each frame. The core Engine calls BeginFrame at the start of a frame and Render
    // after LateUpdate. Render: every enabled camera that clears with a colour (SolidColor, or Skybox, as there is no
    // sky here) fills its target texture with its background colour; then each enabled PostProcessLayer on an active,
    // enabled camera runs its effects (see PostProcessLayer).
    internal static class RenderState
    {
        internal static void BeginFrame() => Graphics.BeginFrame();

        internal static void Render()
        {
            Camera[] cameras = Camera.allCameras.Where(c => c && c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray();
            foreach (Camera cam in cameras)
            {
                RenderTexture target = cam.targetTexture;
                // Cameras that draw to the screen (those with no targetTexture) and those that
                // clear with Depth or Nothing get nothing here. No mesh, draw call or recorded
                // CommandBuffer is ever rendered into a texture, unlike Unity, which draws the
                // scene for every camera.
                if (target != null && (cam.clearFlags == CameraClearFlags.SolidColor || cam.clearFlags == CameraClearFlags.Skybox))
                    target.Fill(cam.backgroundColor);
            }
            PostProcessLayer.ReleaseDeadLayers();
            foreach (Camera cam in cameras)
                foreach (PostProcessLayer layer in cam.GetComponents<PostProcessLayer>())
                    if (layer && layer.isActiveAndEnabled) layer.RenderEffects(cam);
        }

        // Forgets the rendering state kept between frames (for Engine.Reset).
        internal static void ResetState()
        {
            Graphics.BeginFrame();
            GUI.BeginFrame();
            Shader.ResetGlobals();
            Cursor.ResetState();
            RenderTexture.ResetState();
            PostProcessLayer.ReleaseAll();
        }
    }
}
