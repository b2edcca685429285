// Stand-in for the Unity engine (not the engine): Shader (named, never compiled; global shader values kept),
// Material and MaterialPropertyBlock (properties kept, nothing drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Property values by property id: float, Vector4 (colours and vectors), Texture, Vector4[] or float[].
    internal sealed class PropertyStore
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal PropertyStore() { }
        internal PropertyStore(PropertyStore other) { if (other != null) CopyFrom(other); }
        internal void CopyFrom(PropertyStore other) { values.Clear(); foreach (var p in other.values) values[p.Key] = p.Value is Array a ? a.Clone() : p.Value; }
        internal void Set(int id, object value) => values[id] = value;
        internal bool Has(int id) => values.ContainsKey(id);
        internal void Clear() => values.Clear();
        internal int Count => values.Count;
        internal T Get<T>(int id, T fallback) => values.TryGetValue(id, out object v) && v is T t ? t : fallback;
        internal float GetFloat(int id) => values.TryGetValue(id, out object v) ? v is float f ? f : v is Vector4 x ? x.x : 0f : 0f;
        internal Vector4 GetVector(int id, Vector4 fallback) => values.TryGetValue(id, out object v) ? v is Vector4 x ? x : v is float f ? new Vector4(f, f, f, f) : fallback : fallback;
        internal IEnumerable<KeyValuePair<int, object>> All => values;
        public override string ToString() => string.Join(", ", values.OrderBy(p => Shader.NameOfID(p.Key)).Select(p => Shader.NameOfID(p.Key) + "=" + Describe(p.Value)));
        static string Describe(object v) => v switch
        {
            Texture t => t ? "'" + t.name + "'" : "null",
            Vector4[] a => $"Vector4[{a.Length}] ({a.Count(x => x != Vector4.zero)} set)",
            float[] a => $"float[{a.Length}]",
            null => "null",
            _ => v.ToString(),
        };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly PropertyStore globals = new PropertyStore();
        static readonly HashSet<string> globalKeywords = new HashSet<string>();

        Shader(string name) { this.name = name; }

        // The shaders are not here, so every name gives a shader of that name (the same object each time).
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!byName.TryGetValue(name, out Shader s) || !s) byName[name] = s = new Shader(name);
            return s;
        }

        /// <summary>
        /// These are fixed values. In Unity, isSupported depends on the graphics hardware,
        /// renderQueue comes from the shader's Queue tag, and passCount comes from the shader's
        /// passes. Here every shader answers true, 2000 and 1.
        /// </summary>
        public bool isSupported => true;
        public int renderQueue => 2000;
        /// <summary>
        /// maximumLOD is only stored. No shader here has LOD levels, and nothing in this stub reads
        /// the value.
        /// </summary>
        public int maximumLOD { get; set; } = -1;
        public int passCount => 1;

        public static int PropertyToID(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (!ids.TryGetValue(name, out int id)) { id = 100 + ids.Count; ids[name] = id; names[id] = name; }
            return id;
        }
        // Stand-in only: the property name behind an id (for dumps).
        public static string NameOfID(int id) => names.TryGetValue(id, out string n) ? n : "#" + id;
        // Stand-in only: the global properties set, for dumps.
        public static string DescribeGlobals() => globals.ToString();

        public static void SetGlobalFloat(int nameID, float value) => globals.Set(nameID, value);
        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalInt(int nameID, int value) => globals.Set(nameID, (float)value);
        public static void SetGlobalInt(string name, int value) => SetGlobalInt(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => globals.Set(nameID, value);
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => globals.Set(nameID, (Vector4)value);
        public static void SetGlobalColor(string name, Color value) => SetGlobalColor(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => globals.Set(nameID, value);
        public static void SetGlobalTexture(string name, Texture value) => SetGlobalTexture(PropertyToID(name), value);
        // As in the engine, the array's size is fixed by the first call; later arrays are cut or padded to it.
        public static void SetGlobalVectorArray(int nameID, Vector4[] values)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            int size = globals.Get<Vector4[]>(nameID, null)?.Length ?? values.Length;
            var copy = new Vector4[size];
            Array.Copy(values, copy, Math.Min(size, values.Length));
            globals.Set(nameID, copy);
        }
        public static void SetGlobalVectorArray(string name, Vector4[] values) => SetGlobalVectorArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int nameID, List<Vector4> values) => SetGlobalVectorArray(nameID, values.ToArray());
        public static void SetGlobalFloatArray(int nameID, float[] values)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            int size = globals.Get<float[]>(nameID, null)?.Length ?? values.Length;
            var copy = new float[size];
            Array.Copy(values, copy, Math.Min(size, values.Length));
            globals.Set(nameID, copy);
        }

        public static float GetGlobalFloat(int nameID) => globals.GetFloat(nameID);
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static int GetGlobalInt(int nameID) => (int)globals.GetFloat(nameID);
        public static int GetGlobalInt(string name) => GetGlobalInt(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => globals.GetVector(nameID, Vector4.zero);
        public static Vector4 GetGlobalVector(string name) => GetGlobalVector(PropertyToID(name));
        public static Color GetGlobalColor(int nameID) => globals.GetVector(nameID, Vector4.zero);
        public static Color GetGlobalColor(string name) => GetGlobalColor(PropertyToID(name));
        public static Texture GetGlobalTexture(int nameID) => globals.Get<Texture>(nameID, null);
        public static Texture GetGlobalTexture(string name) => GetGlobalTexture(PropertyToID(name));
        public static Vector4[] GetGlobalVectorArray(int nameID) => (Vector4[])globals.Get<Vector4[]>(nameID, null)?.Clone();
        public static Vector4[] GetGlobalVectorArray(string name) => GetGlobalVectorArray(PropertyToID(name));
        public static float[] GetGlobalFloatArray(int nameID) => (float[])globals.Get<float[]>(nameID, null)?.Clone();

        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);

        internal static void ResetGlobals() { globals.Clear(); globalKeywords.Clear(); }
    }

    public class Material : Object
    {
        static readonly int colorID = Shader.PropertyToID("_Color");
        static readonly int mainTexID = Shader.PropertyToID("_MainTex");
        readonly PropertyStore props = new PropertyStore();
        readonly HashSet<string> keywords = new HashSet<string>();
        internal Object instanceOwner;   // the renderer whose .material getter made this copy

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader; name = source.name; hideFlags = source.hideFlags;
            renderQueue = source.renderQueue; enableInstancing = source.enableInstancing;
            props.CopyFrom(source.props);
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public bool enableInstancing { get; set; }
        /// <summary>
        /// This is always 1 here. In Unity a material's passCount is that of its shader.
        /// </summary>
        public int passCount => 1;
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); if (value != null) keywords.UnionWith(value); } }

        // An unset _Color reads as white, the default of the shaders that have one.
        public Color color { get => GetColor(colorID); set => SetColor(colorID, value); }
        public Texture mainTexture { get => GetTexture(mainTexID); set => SetTexture(mainTexID, value); }

        // Kept simple: a material has a property once it has been set.
        public bool HasProperty(int nameID) => props.Has(nameID);
        /// <summary>
        /// In Unity, HasProperty answers whether the material's shader declares the property,
        /// whether or not it has been set. Here a property that is declared but never set gives
        /// false, and any name that has been set gives true whatever the shader is.
        /// </summary>
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => props.Set(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => props.Set(nameID, (float)value);
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetInteger(int nameID, int value) => SetInt(nameID, value);
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetColor(int nameID, Color value) => props.Set(nameID, (Vector4)value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => props.Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => props.Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetVectorArray(int nameID, Vector4[] values) => props.Set(nameID, (Vector4[])values.Clone());
        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);
        public void SetFloatArray(int nameID, float[] values) => props.Set(nameID, (float[])values.Clone());
        public void SetFloatArray(string name, float[] values) => SetFloatArray(Shader.PropertyToID(name), values);

        public float GetFloat(int nameID) => props.GetFloat(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)props.GetFloat(nameID);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));
        public int GetInteger(int nameID) => GetInt(nameID);
        public int GetInteger(string name) => GetInt(name);
        public Color GetColor(int nameID) => props.GetVector(nameID, nameID == colorID ? new Vector4(1f, 1f, 1f, 1f) : Vector4.zero);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => props.GetVector(nameID, Vector4.zero);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => props.Get<Texture>(nameID, null);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Vector4[] GetVectorArray(int nameID) => (Vector4[])props.Get<Vector4[]>(nameID, null)?.Clone();
        public Vector4[] GetVectorArray(string name) => GetVectorArray(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void CopyPropertiesFromMaterial(Material mat) { props.CopyFrom(mat.props); keywords.Clear(); keywords.UnionWith(mat.keywords); }

        // Stand-in only: the properties set, for dumps.
        public string DescribeProperties() => props.ToString();
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore props = new PropertyStore();
        public MaterialPropertyBlock() { }
        internal MaterialPropertyBlock(MaterialPropertyBlock other) { if (other != null) props.CopyFrom(other.props); }

        public bool isEmpty => props.Count == 0;
        public void Clear() => props.Clear();
        public bool HasProperty(int nameID) => props.Has(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => props.Set(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => props.Set(nameID, (float)value);
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => props.Set(nameID, (Vector4)value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => props.Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => props.Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetVectorArray(int nameID, Vector4[] values) => props.Set(nameID, (Vector4[])values.Clone());
        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);

        public float GetFloat(int nameID) => props.GetFloat(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)props.GetFloat(nameID);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => props.GetVector(nameID, Vector4.zero);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => props.GetVector(nameID, Vector4.zero);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => props.Get<Texture>(nameID, null);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public override string ToString() => props.ToString();
    }
}
