// Stand-in for Unity (not Unity): Mesh and MeshFilter, with real bounds and normals.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public struct SubMeshDescriptor
    {
        public int indexCount { get; set; }
    }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        Color[] col = new Color[0];
        Matrix4x4[] bp = new Matrix4x4[0];
        BoneWeight[] bw = new BoneWeight[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        int[] unidos;   // todos los índices seguidos, hechos al pedirlos
        Bounds b;

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Matrix4x4[] bindposes => (Matrix4x4[])bp.Clone();
        public BoneWeight[] boneWeights => (BoneWeight[])bw.Clone();
        public int[] triangles
        {
            get => (int[])Indices().Clone();
            set { subs = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; unidos = null; RecalculateBounds(); }
        }
        public Bounds bounds => b;
        public bool isReadable => true;
        public int subMeshCount => subs.Count;
        public int vertexCount => v.Length;

        internal Vector3[] V => v;
        internal int[] Indices()
        {
            if (unidos != null) return unidos;
            var all = new List<int>();
            foreach (var s in subs) all.AddRange(s);
            return unidos = all.ToArray();
        }

        public Rendering.SubMeshDescriptor GetSubMesh(int index) => new Rendering.SubMeshDescriptor { indexCount = subs[index].Length };

        public void Clear()
        {
            v = new Vector3[0]; n = new Vector3[0]; uv0 = new Vector2[0]; col = new Color[0];
            bp = new Matrix4x4[0]; bw = new BoneWeight[0]; subs = new List<int[]> { new int[0] }; unidos = null; b = default;
        }

        public void MarkDynamic() { }
        public void RecalculateTangents() { }

        public void RecalculateBounds()
        {
            if (v.Length == 0) { b = default; return; }
            Vector3 lo = v[0], hi = v[0];
            foreach (var p in v) { lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
            b = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        public void RecalculateNormals()
        {
            var acc = new Vector3[v.Length];
            var t = Indices();
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                // el producto sin normalizar pesa cada cara por su área
                Vector3 f = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                acc[t[i]] += f; acc[t[i + 1]] += f; acc[t[i + 2]] += f;
            }
            for (int i = 0; i < acc.Length; i++) acc[i] = acc[i].normalized;
            n = acc;
        }

        public void SetVertices(List<Vector3> inVertices) => v = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => n = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => col = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv0 = uvs.ToArray(); }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            while (subs.Count <= submesh) subs.Add(new int[0]);
            subs[submesh] = triangles.ToArray();
            unidos = null;
            RecalculateBounds();
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
