// Stand-in for the Unity engine (not the engine): the post-processing package (UnityEngine.Rendering.PostProcessing).
// Profiles, volumes and effect settings keep their values; a PostProcessLayer runs each enabled effect's renderer
// every frame, which records into a CommandBuffer (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;
        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer; this.eventType = eventType; this.menuItem = menuItem; this.allowInSceneView = allowInSceneView;
        }
    }

    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
        internal abstract ParameterOverride Clone();
        internal abstract object GetValue();
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
        public ParameterOverride() : this(default, false) { }
        public ParameterOverride(T value) : this(value, false) { }
        public ParameterOverride(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
        public virtual void Interp(T from, T to, float t) => value = t > 0f ? to : from;
        internal override ParameterOverride Clone() { var c = (ParameterOverride<T>)MemberwiseClone(); return c; }
        internal override object GetValue() => value;
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
        public override string ToString() => value?.ToString() ?? "null";
    }

    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { public override void Interp(int from, int to, float t) => value = (int)(from + (to - from) * t); }
    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { public override void Interp(float from, float to, float t) => value = from + (to - from) * t; }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { public override void Interp(Color from, Color to, float t) => value = Color.LerpUnclamped(from, to, t); }
    /// <summary>
    /// The Vector2, Vector3 and Vector4 parameters keep the base Interp here, which steps to `to`
    /// once t is above 0, whereas the package interpolates them component by component.
    /// </summary>
    [Serializable] public sealed class Vector2Parameter : ParameterOverride<Vector2> { }
    [Serializable] public sealed class Vector3Parameter : ParameterOverride<Vector3> { }
    [Serializable] public sealed class Vector4Parameter : ParameterOverride<Vector4> { }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        // The effect's own switch (off until the profile adds the effect, as in the package); active is the inspector toggle.
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { overrideState = true, value = false };

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value;
        public void SetAllOverridesTo(bool state, bool excludeEnabled = true)
        {
            foreach (ParameterOverride p in Parameters())
                if (!(excludeEnabled && ReferenceEquals(p, enabled))) p.overrideState = state;
        }
        internal IEnumerable<ParameterOverride> Parameters()
            => GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => typeof(ParameterOverride).IsAssignableFrom(f.FieldType))
                .Select(f => (ParameterOverride)f.GetValue(this)).Where(p => p != null);

        // A copy with copies of its parameters (for PostProcessVolume.profile).
        internal PostProcessEffectSettings Copy()
        {
            var copy = (PostProcessEffectSettings)CreateInstance(GetType());
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    object v = f.GetValue(this);
                    f.SetValue(copy, v is ParameterOverride p ? p.Clone() : v);
                }
            copy.name = name;
            return copy;
        }
    }

    public sealed class PostProcessResources : ScriptableObject { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        [NonSerialized] public bool isDirty = true;

        public T AddSettings<T>() where T : PostProcessEffectSettings => (T)AddSettings(typeof(T));
        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (HasSettings(type)) throw new InvalidOperationException("Effect already exists in the stack");
            var effect = (PostProcessEffectSettings)CreateInstance(type);
            effect.hideFlags = HideFlags.HideInInspector | HideFlags.HideInHierarchy;
            effect.name = type.Name;
            effect.enabled.value = true;
            settings.Add(effect);
            isDirty = true;
            return effect;
        }
        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (HasSettings(effect.GetType())) throw new InvalidOperationException("Effect already exists in the stack");
            settings.Add(effect);
            isDirty = true;
            return effect;
        }
        public void RemoveSettings<T>() where T : PostProcessEffectSettings => RemoveSettings(typeof(T));
        public void RemoveSettings(Type type)
        {
            int i = settings.FindIndex(s => s != null && s.GetType() == type);
            if (i < 0) throw new InvalidOperationException("Effect doesn't exist in the profile");
            settings.RemoveAt(i);
            isDirty = true;
        }
        public bool HasSettings<T>() where T : PostProcessEffectSettings => HasSettings(typeof(T));
        public bool HasSettings(Type type) => settings.Any(s => s != null && s.GetType() == type);
        public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault(s => s.GetType() == typeof(T));
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault(s => s.GetType() == typeof(T));
            return outSetting != null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float blendDistance;
        [Range(0f, 1f)] public float weight = 1f;
        public float priority;
        [NonSerialized] PostProcessProfile instanceProfile;

        // As in the package: reading profile gives this volume its own copy of the shared profile, made once.
        public PostProcessProfile profile
        {
            get
            {
                if (instanceProfile == null && sharedProfile != null)
                {
                    instanceProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    instanceProfile.name = sharedProfile.name;
                    foreach (PostProcessEffectSettings s in sharedProfile.settings) if (s != null) instanceProfile.settings.Add(s.Copy());
                }
                return instanceProfile;
            }
            set => instanceProfile = value;
        }
        public bool HasInstantiatedProfile() => instanceProfile != null;
        internal PostProcessProfile profileRef => instanceProfile != null ? instanceProfile : sharedProfile;
    }

    public sealed class PostProcessRenderContext
    {
        public Camera camera { get; set; }
        public CommandBuffer command { get; set; }
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public RenderTextureFormat sourceFormat { get; set; }
        public bool flip { get; set; }
        public PostProcessResources resources { get; internal set; }
        public PropertySheetFactory propertySheets { get; internal set; }
        public int width { get; internal set; }
        public int height { get; internal set; }
        public int screenWidth { get; internal set; }
        public int screenHeight { get; internal set; }
        /// <summary>
        /// Always false here; in the package it is true when the context's camera is a scene view
        /// camera.
        /// </summary>
        public bool isSceneView => false;
        public PostProcessLayer.Antialiasing antialiasing { get; internal set; }
        public Dictionary<string, object> userData { get; } = new Dictionary<string, object>();
    }

    public sealed class PropertySheet
    {
        internal PropertySheet(Material material) { this.material = material; properties = new MaterialPropertyBlock(); }
        public MaterialPropertyBlock properties { get; }
        public Material material { get; }
        public void ClearKeywords() => material.shaderKeywords = new string[0];
        public void EnableKeyword(string keyword) => material.EnableKeyword(keyword);
        public void DisableKeyword(string keyword) => material.DisableKeyword(keyword);
        internal void Release() { RuntimeUtilities.Destroy(material); }
    }

    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();

        public PropertySheet Get(string shaderName)
        {
            Shader shader = Shader.Find(shaderName);
            if (shader == null) throw new ArgumentException($"Invalid shader ({shaderName})");
            return Get(shader);
        }
        public PropertySheet Get(Shader shader)
        {
            if (shader == null) throw new ArgumentException($"Invalid shader ({shader})");
            if (sheets.TryGetValue(shader, out PropertySheet sheet)) return sheet;
            var material = new Material(shader) { name = $"PostProcess - {shader.name.Substring(shader.name.LastIndexOf('/') + 1)}", hideFlags = HideFlags.DontSave };
            return sheets[shader] = new PropertySheet(material);
        }
        public void Release() { foreach (PropertySheet s in sheets.Values) s.Release(); sheets.Clear(); }
    }

    public abstract class PostProcessEffectRenderer
    {
        protected bool m_ResetHistory = true;
        public virtual void Init() { }
        public virtual DepthTextureMode GetCameraFlags() => DepthTextureMode.None;
        public virtual void ResetHistory() => m_ResetHistory = true;
        public virtual void Release() => ResetHistory();
        public abstract void Render(PostProcessRenderContext context);
        internal abstract void SetSettings(PostProcessEffectSettings settings);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }
        internal override void SetSettings(PostProcessEffectSettings settings) => this.settings = (T)settings;
    }

    // Which effects a layer runs (the stand-in's rule): the layer's own `profile` if the host set one; otherwise the
    // profiles of the active, enabled, global PostProcessVolumes (weight > 0) whose GameObject's layer is in
    // volumeLayer, lowest priority first, a later volume's settings replacing an earlier one's of the same type (no
    // blending; local volumes are not used). Of those, each settings object that is active, whose type has
    // [PostProcess] and that IsEnabledAndSupported (its `enabled` parameter on) runs, in event order (BeforeTransparent,
    // BeforeStack, AfterStack) then profile order. One renderer per layer and effect type is made (Init called once);
    // each frame it gets a fresh context whose command is that effect's own CommandBuffer, named after the effect's
    // settings type, cleared first. The buffers are added to the camera (BeforeImageEffectsOpaque for BeforeTransparent
    // effects, BeforeImageEffects for the others), as the package adds its own, and removed when the layer is disabled.
    // Each effect reads the previous one's output: the first reads CameraTarget, the last writes the camera's target
    // texture (or CameraTarget); in between, _PostProcessTemp0/1.
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntialiasing = 2, TemporalAntialiasing = 3 }

        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        /// <summary>
        /// stopNaNPropagation, finalBlitToCameraTarget and breakBeforeColorGrading are only stored
        /// here and change nothing in RenderEffects, whereas the package acts on each of them when
        /// it builds its frame.
        /// </summary>
        public bool stopNaNPropagation = true;
        public bool finalBlitToCameraTarget;
        public Antialiasing antialiasingMode = Antialiasing.None;
        public bool breakBeforeColorGrading;
        // Stand-in only: a profile the host may set directly; when set, the volumes are not looked at.
        public PostProcessProfile profile;
        [SerializeField] PostProcessResources m_Resources;

        sealed class Bundle
        {
            internal PostProcessEffectRenderer renderer;
            internal CommandBuffer command;
            internal Camera camera;
            internal CameraEvent cameraEvent;
        }

        static readonly Dictionary<PostProcessLayer, Dictionary<Type, Bundle>> bundlesByLayer = new Dictionary<PostProcessLayer, Dictionary<Type, Bundle>>();
        static readonly Dictionary<PostProcessLayer, PropertySheetFactory> sheetsByLayer = new Dictionary<PostProcessLayer, PropertySheetFactory>();
        static readonly int temp0 = Shader.PropertyToID("_PostProcessTemp0"), temp1 = Shader.PropertyToID("_PostProcessTemp1");

        public void Init(PostProcessResources resources) { if (resources != null) m_Resources = resources; }
        public void ResetHistory() { if (bundlesByLayer.TryGetValue(this, out var b)) foreach (Bundle x in b.Values) x.renderer.ResetHistory(); }

        void OnDisable() => Release(this);

        internal List<PostProcessEffectSettings> EffectSettings()
        {
            var byType = new Dictionary<Type, PostProcessEffectSettings>();
            var order = new List<Type>();
            void Take(PostProcessProfile p)
            {
                if (p == null || p.settings == null) return;
                foreach (PostProcessEffectSettings s in p.settings)
                {
                    if (s == null) continue;
                    if (!byType.ContainsKey(s.GetType())) order.Add(s.GetType());
                    byType[s.GetType()] = s;
                }
            }
            if (profile != null) Take(profile);
            else
                foreach (PostProcessVolume v in FindObjectsOfType<PostProcessVolume>().Where(v => v.isActiveAndEnabled && v.isGlobal && v.weight > 0f && (volumeLayer.value & (1 << v.gameObject.layer)) != 0).OrderBy(v => v.priority))
                    Take(v.profileRef);
            return order.Select(t => byType[t]).ToList();
        }

        internal void RenderEffects(Camera cam)
        {
            if (!bundlesByLayer.TryGetValue(this, out var bundles)) bundlesByLayer[this] = bundles = new Dictionary<Type, Bundle>();
            if (!sheetsByLayer.TryGetValue(this, out var sheets)) sheetsByLayer[this] = sheets = new PropertySheetFactory();
            foreach (Bundle b in bundles.Values) b.command.Clear();

            var effects = new List<(PostProcessEffectSettings settings, PostProcessAttribute attr)>();
            foreach (PostProcessEffectSettings s in EffectSettings())
            {
                var attr = s.GetType().GetCustomAttribute<PostProcessAttribute>();
                if (attr == null || !s.active || attr.renderer == null) continue;
                effects.Add((s, attr));
            }
            effects = effects.Select((e, i) => (e, i)).OrderBy(p => (int)p.e.attr.eventType).ThenBy(p => p.i).Select(p => p.e).ToList();

            var contexts = new List<(PostProcessRenderContext context, Bundle bundle)>();
            foreach (var (settings, attr) in effects)
            {
                var context = NewContext(cam, sheets);
                if (!settings.IsEnabledAndSupported(context)) continue;
                Type key = settings.GetType();
                if (!bundles.TryGetValue(key, out Bundle bundle))
                {
                    var renderer = (PostProcessEffectRenderer)Activator.CreateInstance(attr.renderer, true);
                    renderer.SetSettings(settings);
                    bundle = new Bundle
                    {
                        renderer = renderer, command = new CommandBuffer { name = key.Name }, camera = cam,
                        cameraEvent = attr.eventType == PostProcessEvent.BeforeTransparent ? CameraEvent.BeforeImageEffectsOpaque : CameraEvent.BeforeImageEffects,
                    };
                    bundles[key] = bundle;
                    cam.AddCommandBuffer(bundle.cameraEvent, bundle.command);
                    try { renderer.Init(); } catch (Exception e) { Debug.LogException(e); }
                }
                else if (bundle.camera != cam)
                {
                    if (bundle.camera) bundle.camera.RemoveCommandBuffer(bundle.cameraEvent, bundle.command);
                    bundle.camera = cam;
                    cam.AddCommandBuffer(bundle.cameraEvent, bundle.command);
                }
                bundle.renderer.SetSettings(settings);
                context.command = bundle.command;
                contexts.Add((context, bundle));
            }

            RenderTargetIdentifier final = cam.targetTexture != null ? new RenderTargetIdentifier(cam.targetTexture) : new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget);
            for (int i = 0; i < contexts.Count; i++)
            {
                var (context, bundle) = contexts[i];
                context.source = i == 0 ? new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget) : (i - 1) % 2 == 0 ? temp0 : temp1;
                context.destination = i == contexts.Count - 1 ? final : i % 2 == 0 ? temp0 : temp1;
                // A renderer that throws is logged here and the next effect still runs; in the
                // package the exception is not caught.
                try { bundle.renderer.Render(context); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        PostProcessRenderContext NewContext(Camera cam, PropertySheetFactory sheets) => new PostProcessRenderContext
        {
            camera = cam, width = cam.pixelWidth, height = cam.pixelHeight, screenWidth = Screen.width, screenHeight = Screen.height,
            sourceFormat = cam.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default,
            propertySheets = sheets, resources = m_Resources, antialiasing = antialiasingMode,
        };

        static void Release(PostProcessLayer layer)
        {
            if (bundlesByLayer.TryGetValue(layer, out var bundles))
            {
                foreach (Bundle b in bundles.Values)
                {
                    if (b.camera) b.camera.RemoveCommandBuffer(b.cameraEvent, b.command);
                    try { b.renderer.Release(); } catch (Exception e) { Debug.LogException(e); }
                }
                bundlesByLayer.Remove(layer);
            }
            if (sheetsByLayer.TryGetValue(layer, out var sheets)) { sheets.Release(); sheetsByLayer.Remove(layer); }
        }
        internal static void ReleaseDeadLayers() { foreach (var layer in bundlesByLayer.Keys.Concat(sheetsByLayer.Keys).Where(l => !l).ToList()) Release(layer); }
        internal static void ReleaseAll() { foreach (var layer in bundlesByLayer.Keys.Concat(sheetsByLayer.Keys).Distinct().ToList()) Release(layer); }
    }

    public static class RuntimeUtilities
    {
        static Mesh s_FullscreenTriangle;

        // A single triangle covering the screen in clip space.
        public static Mesh fullscreenTriangle
        {
            get
            {
                if (s_FullscreenTriangle != null) return s_FullscreenTriangle;
                s_FullscreenTriangle = new Mesh { name = "Fullscreen Triangle" };
                s_FullscreenTriangle.vertices = new[] { new Vector3(-1f, -1f, 0f), new Vector3(-1f, 3f, 0f), new Vector3(3f, -1f, 0f) };
                s_FullscreenTriangle.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0);
                s_FullscreenTriangle.UploadMeshData(false);
                return s_FullscreenTriangle;
            }
        }

        // Recorded as one BlitFullscreenTriangle entry (source, target, the sheet's material and a copy of its properties, pass).
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, bool clear = false, Rect? viewport = null)
            => cmd.Add(new CommandBuffer.Entry { kind = "BlitFullscreenTriangle", source = source, target = destination, mesh = fullscreenTriangle, pass = 0, clear = clear, viewport = viewport });
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false, Rect? viewport = null)
        {
            if (propertySheet == null) throw new ArgumentNullException(nameof(propertySheet));
            cmd.Add(new CommandBuffer.Entry
            {
                kind = "BlitFullscreenTriangle", source = source, target = destination, mesh = fullscreenTriangle, material = propertySheet.material,
                properties = new MaterialPropertyBlock(propertySheet.properties), pass = pass, clear = clear, viewport = viewport,
            });
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (Application.isPlaying) Object.Destroy(obj); else Object.DestroyImmediate(obj);
        }

        /// <summary>
        /// Both values are fixed at false here; in the package, scriptableRenderPipelineActive
        /// reports whether a render pipeline asset is set, and single-pass stereo follows the XR
        /// settings.
        /// </summary>
        public static bool isSinglePassStereoEnabled => false;
        public static bool scriptableRenderPipelineActive => false;
    }
}
