// Stand-in for the Unity engine (not the engine): Renderer and its kinds (MeshRenderer, SpriteRenderer, LineRenderer)
// keeping their materials, sorting and shapes; world bounds computed from them. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] MaterialPropertyBlock propertyBlock;

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int rendererPriority { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        /// <summary>
        /// Here isVisible only checks that the renderer is enabled and active in the hierarchy. In
        /// Unity it is true only while some camera, including the scene view, actually sees the
        /// renderer. So in this stub every enabled, active renderer reads as visible.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Matrix4x4 worldToLocalMatrix => transform.worldToLocalMatrix;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { var a = shared.Length > 0 ? (Material[])shared.Clone() : new Material[1]; a[0] = value; shared = a; }
        }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = value == null ? new Material[0] : (Material[])value.Clone(); }

        // As in the engine: reading material(s) gives this renderer its own copies of the shared materials, made once.
        public Material material
        {
            get { if (shared.Length == 0 || shared[0] == null) return null; Instance(0); return shared[0]; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) if (shared[i] != null) Instance(i); return (Material[])shared.Clone(); }
            set => sharedMaterials = value;
        }
        void Instance(int i)
        {
            Material m = shared[i];
            if (ReferenceEquals(m.instanceOwner, this)) return;
            var copy = new Material(m) { name = m.name + " (Instance)", instanceOwner = this };
            var a = (Material[])shared.Clone(); a[i] = copy; shared = a;
        }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(shared); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        public bool HasPropertyBlock() => propertyBlock != null && !propertyBlock.isEmpty;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => propertyBlock = properties == null ? null : new MaterialPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (propertyBlock != null) dest.props.CopyFrom(propertyBlock.props); }

        // The shape in the object's own space; false when there is none (then bounds is a point at the position).
        internal virtual bool TryGetLocalBounds(out Bounds b) { b = default; return false; }
        public Bounds localBounds { get => TryGetLocalBounds(out Bounds b) ? b : default; }

        // World-space axis-aligned box around the local bounds.
        public virtual Bounds bounds
        {
            get
            {
                if (!TryGetLocalBounds(out Bounds local)) return new Bounds(transform.position, Vector3.zero);
                return Transformed(local, transform.localToWorldMatrix);
            }
        }
        internal static Bounds Transformed(Bounds local, Matrix4x4 m)
        {
            Vector3 c = local.center, e = local.extents;
            Bounds result = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
                result.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return result;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds b)
        {
            Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
            b = m != null ? m.bounds : default;
            return m != null;
        }
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum SpriteSortPoint { Center = 0, Pivot = 1 }

    public sealed class SpriteRenderer : Renderer
    {
        static Material defaultMaterial;
        public SpriteRenderer()
        {
            if (!defaultMaterial) defaultMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = defaultMaterial;
        }
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }
        Vector2 sizeValue;
        public Vector2 size { get => drawMode == SpriteDrawMode.Simple && sprite != null ? (Vector2)sprite.bounds.size : sizeValue; set => sizeValue = value; }

        internal override bool TryGetLocalBounds(out Bounds b)
        {
            b = default;
            if (sprite == null) return false;
            b = sprite.bounds;
            if (drawMode != SpriteDrawMode.Simple) b.size = new Vector3(sizeValue.x, sizeValue.y, b.size.z);
            Vector3 c = b.center;
            if (flipX) c.x = -c.x;
            if (flipY) c.y = -c.y;
            b.center = c;
            return true;
        }
    }

    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }
    public enum LineAlignment { View = 0, TransformZ = 1 }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        AnimationCurve width = new AnimationCurve(new Keyframe(0f, 1f));

        public int positionCount
        {
            get => points.Length;
            set { if (value < 0) value = 0; var a = new Vector3[value]; Array.Copy(points, a, Math.Min(value, points.Length)); points = a; }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError($"LineRenderer.SetPosition index out of bounds! ({index} of {points.Length})"); return; }
            points[index] = position;
        }
        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError($"LineRenderer.GetPosition index out of bounds! ({index} of {points.Length})"); return Vector3.zero; }
            return points[index];
        }
        public void SetPositions(Vector3[] positions) { positions = positions ?? new Vector3[0]; points = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, points.Length); Array.Copy(points, positions, n); return n; }

        // The width along the line is the curve times widthMultiplier; startWidth/endWidth read and set its ends.
        public AnimationCurve widthCurve { get => new AnimationCurve(width.keys); set => width = value == null ? new AnimationCurve(new Keyframe(0f, 1f)) : new AnimationCurve(value.keys); }
        public float widthMultiplier { get; set; } = 1f;
        public float startWidth { get => widthMultiplier * width.Evaluate(0f); set => SetEnd(0, value); }
        public float endWidth { get => widthMultiplier * width.Evaluate(1f); set => SetEnd(1, value); }
        void SetEnd(int end, float value)
        {
            float s = widthMultiplier == 0 ? 0 : value / widthMultiplier;
            float other = width.Evaluate(end == 0 ? 1f : 0f);
            Keyframe[] keys = width.keys;
            if (keys.Length < 2) width = end == 0 ? new AnimationCurve(new Keyframe(0f, s), new Keyframe(1f, other)) : new AnimationCurve(new Keyframe(0f, other), new Keyframe(1f, s));
            else { int i = end == 0 ? 0 : keys.Length - 1; keys[i].value = s; width = new AnimationCurve(keys); }
        }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }

        internal override bool TryGetLocalBounds(out Bounds b)
        {
            b = default;
            if (points.Length == 0) return false;
            b = new Bounds(points[0], Vector3.zero);
            foreach (Vector3 p in points) b.Encapsulate(p);
            b.Expand(Mathf.Max(startWidth, endWidth));
            return true;
        }
        public override Bounds bounds
        {
            get
            {
                if (!TryGetLocalBounds(out Bounds b)) return new Bounds(transform.position, Vector3.zero);
                return useWorldSpace ? b : Transformed(b, transform.localToWorldMatrix);
            }
        }
    }

    // Sorting layers: "Default" has id 0; any other name gets the next id when first named.
    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };
        int m_Id;
        public int id => m_Id;
        public string name => IDToName(m_Id);
        public int value => GetLayerValueFromID(m_Id);
        public static SortingLayer[] layers => Enumerable.Range(0, names.Count).Select(i => new SortingLayer { m_Id = i }).ToArray();
        /// <summary>
        /// In Unity, sorting layers exist only as defined in the project settings. Here any unknown
        /// non-empty name adds a new layer to a static list that lasts for the whole process. For
        /// example, "Front" on a fresh list gets id 1, and a later "Back" gets id 2.
        /// </summary>
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }
        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
        public static bool IsValid(int id) => id >= 0 && id < names.Count;
        /// <summary>
        /// This stub returns the id itself. In Unity the value is the layer's place in the sorting
        /// order, which need not match its id.
        /// </summary>
        public static int GetLayerValueFromID(int id) => id;
        public static int GetLayerValueFromName(string name) => NameToID(name);
    }
}
