// Stand-in for the Unity engine (not the engine): Mesh (its arrays kept, bounds and normals computed) and MeshFilter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        Vector2[] uv1 = new Vector2[0];
        Color[] cols = new Color[0];
        List<int[]> submeshes = new List<int[]> { new int[0] };
        Bounds meshBounds;

        public Mesh() { }

        public int vertexCount => verts.Length;
        public bool isReadable => true;
        public Bounds bounds { get => meshBounds; set => meshBounds = value; }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Vector2[] uv2 { get => (Vector2[])uv1.Clone(); set => uv1 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = value == null ? new Color[0] : (Color[])value.Clone(); }
        public Color32[] colors32 { get => cols.Select(c => (Color32)c).ToArray(); set => cols = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray(); }

        // All submeshes' indices, one after another.
        public int[] triangles { get => submeshes.SelectMany(t => t).ToArray(); set { subMeshCount = 1; SetTriangles(value, 0); } }

        public int subMeshCount
        {
            get => submeshes.Count;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                while (submeshes.Count > value) submeshes.RemoveAt(submeshes.Count - 1);
                while (submeshes.Count < value) submeshes.Add(new int[0]);
            }
        }

        public int[] GetTriangles(int submesh) => (int[])Sub(submesh).Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public uint GetIndexCount(int submesh) => (uint)Sub(submesh).Length;
        int[] Sub(int submesh)
        {
            if (submesh < 0 || submesh >= submeshes.Count) throw new IndexOutOfRangeException($"Specified submesh ({submesh}) is out of range. Must be greater or equal to 0 and less than subMeshCount ({submeshes.Count}).");
            return submeshes[submesh];
        }

        // As in the engine: indices past the vertex array are refused, and setting triangles recalculates the bounds.
        public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            Sub(submesh);
            triangles = triangles ?? new int[0];
            if (triangles.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            if (triangles.Any(i => i < 0 || i >= verts.Length)) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
            submeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        /// <summary>
        /// The topology is ignored here, so every index list must pass the triangle checks (a
        /// multiple of 3); in Unity, line and point topologies accept other counts.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetTriangles(indices, submesh);
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else if (channel == 1) uv2 = uvs.ToArray(); }
        public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs; else if (channel == 1) uv2 = uvs; }
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void GetVertices(List<Vector3> into) { into.Clear(); into.AddRange(verts); }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { meshBounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            meshBounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted face normals summed per vertex; a clockwise triangle faces the viewer, as in the engine.
        public void RecalculateNormals()
        {
            var sum = new Vector3[verts.Length];
            foreach (int[] tris in submeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    sum[tris[i]] += n; sum[tris[i + 1]] += n; sum[tris[i + 2]] += n;
                }
            norms = sum.Select(n => n.normalized).ToArray();
        }
        /// <summary>
        /// Does nothing here, and the mesh keeps no tangents; in Unity this fills the tangents from
        /// the normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        /// <summary>
        /// Does nothing here, so the arrays stay readable and isReadable stays true; in Unity, true
        /// frees the CPU-side data and makes the mesh non-readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uv0 = new Vector2[0]; uv1 = new Vector2[0]; cols = new Color[0];
            submeshes = new List<int[]> { new int[0] };
            meshBounds = default;
        }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class MeshFilter : Component
    {
        // The mesh getter hands back the shared mesh itself (the engine would copy an asset mesh first).
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}
