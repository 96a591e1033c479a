// Stand-in for the Unity engine's Mesh, written from how the project calls it (not copied from anyone).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set => m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public int vertexCount => m_Vertices.Length;

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
        }

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Unity's SetUVs takes channels 0 to 7, but this stub throws for any channel other
            // than 0.
            if (channel != 0) throw new ArgumentOutOfRangeException(nameof(channel), "only UV channel 0 is supported");
            m_UV = uvs.ToArray();
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            CheckSubMesh(submesh);
            foreach (int i in triangles)
                if (i < 0 || i >= m_Vertices.Length)
                    throw new ArgumentException("triangle index " + i + " is out of bounds (vertex count " + m_Vertices.Length + ")", nameof(triangles));
            m_SubMeshes[submesh] = triangles.ToArray();
            RecalculateBounds(); // Unity's SetTriangles recalculates bounds by default
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            bounds = b;
        }

        void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new ArgumentOutOfRangeException(nameof(submesh), "submesh " + submesh + " is out of range (subMeshCount " + m_SubMeshes.Count + ")");
        }
    }
}
