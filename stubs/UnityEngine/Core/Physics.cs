// Stand-in for the Unity engine (not the engine): colliders and Physics.Raycast against boxes and spheres.
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // Distance along the world ray to the first hit, or null.
        internal virtual float? Intersect(Ray ray, out Vector3 normal) { normal = Vector3.zero; return null; }
        /// <summary>
        /// Always a zero-size box at the transform's position in this stub, while Unity gives the
        /// world-space box that encloses the collider's shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override float? Intersect(Ray ray, out Vector3 normal)
        {
            normal = Vector3.zero;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return null; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return null;
            }
            float t = tMin >= 0 ? tMin : tMax;
            if (t < 0) return null;
            Vector3 localHit = o + d * t;
            Vector3 n = Vector3.zero; if (axis >= 0) n[axis] = sign;
            normal = transform.TransformDirection(n).normalized;
            return Vector3.Distance(ray.origin, transform.localToWorldMatrix.MultiplyPoint3x4(localHit));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        internal override float? Intersect(Ray ray, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 c = transform.TransformPoint(center);
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = Vector3.Dot(oc, oc) - r * r, disc = b * b - q;
            if (disc < 0) return null;
            float sq = Mathf.Sqrt(disc), t = -b - sq;
            if (t < 0) t = -b + sq;
            if (t < 0) return null;
            normal = (ray.GetPoint(t) - c).normalized;
            return t;
        }
    }

    /// <summary>
    /// The mesh is ignored in this stub: hits are tested against a box with the default center and
    /// size, while Unity tests against the mesh itself.
    /// </summary>
    public class MeshCollider : BoxCollider { }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.GetComponent<Rigidbody>() : null;
    }

    /// <summary>
    /// Nothing simulates this body in this stub, so it never moves by itself, while Unity moves
    /// non-kinematic rigidbodies under gravity and forces.
    /// </summary>
    public class Rigidbody : Component { public bool isKinematic { get; set; } }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = maxDistance; bool found = false;
            foreach (Collider c in Engine.SceneObjects<Collider>(false).Where(c => c.enabled))
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float? t = c.Intersect(ray, out Vector3 normal);
                if (t == null || t.Value > best) continue;
                best = t.Value; found = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(t.Value), normal = normal, distance = t.Value, collider = c };
            }
            return found;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance);
    }
}
