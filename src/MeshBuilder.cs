/*
 * Accumulates hard-edged polygon geometry in parallel vertex, normal and UV lists plus a triangle
 * list tagged with one material id per triangle. AddBox and AddCylinder generate faces around the
 * origin and pass each through Poly, which orients it outward and hands it to Push for fan
 * triangulation and planar UVs. Apply and its Translate, Rotate and Scale wrappers transform every
 * vertex already in the builder, so parts are usually built alone, transformed, then merged into a
 * larger builder. Build sorts triangles into one submesh per material id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace M16A4
{
    /// <summary>
    /// Vertex/triangle buffer with material tagging. Faces are added with
    /// per-face outward normals, so every panel keeps hard edges: each face
    /// emits its own four vertices instead of sharing them.
    /// </summary>
    internal sealed class MeshBuilder
    {
        /// <summary>
        /// _v, _n and _uv are parallel, one entry per vertex; faces never share vertices.
        /// </summary>
        private readonly List<Vector3> _v = new List<Vector3>();
        private readonly List<Vector3> _n = new List<Vector3>();
        private readonly List<Vector2> _uv = new List<Vector2>();
        /// <summary>
        /// Three indices per triangle; _m holds one material id per triangle, so _m.Count always
        /// equals _t.Count / 3.
        /// </summary>
        private readonly List<int> _t = new List<int>();
        private readonly List<int> _m = new List<int>();

        public int VertexCount => _v.Count;
        public int TriangleCount => _t.Count / 3;

        private void Push(Vector3[] pts, Vector3 n, int mat)
        {
            int baseIdx = _v.Count;
            for (int i = 0; i < pts.Length; i++)
            {
                _v.Add(pts[i]);
                _n.Add(n);
                Vector2 p;
                // A planar projection picked by the dominant normal: mostly vertical normals use
                // XZ, X-facing sides ZY, others XY. Doubling and a 0.5 shift turn top-face point
                // (0.1, 0, 0.2) into UV (0.7, 0.9). UVs are fixed here; later transforms leave
                // them unchanged.
                if (Mathf.Abs(n.y) >= 0.7f) p = new Vector2(pts[i].x, pts[i].z);
                else if (Mathf.Abs(n.x) >= Mathf.Abs(n.z)) p = new Vector2(pts[i].z, pts[i].y);
                else p = new Vector2(pts[i].x, pts[i].y);
                _uv.Add(p * 2f + new Vector2(0.5f, 0.5f));
            }
            // Fan triangulation from the first point: n points give n - 2 triangles, so a quad
            // yields (0,1,2) and (0,2,3); this suits the convex faces built here.
            for (int i = 1; i + 1 < pts.Length; i++)
            {
                _t.Add(baseIdx);
                _t.Add(baseIdx + i);
                _t.Add(baseIdx + i + 1);
                _m.Add(mat);
            }
        }

        // orients the face away from the origin; drops degenerate zero-area faces
        private void Poly(Vector3[] pts, int mat)
        {
            int n = pts.Length;
            Vector3 centroid = Vector3.zero;
            for (int i = 0; i < n; i++) centroid += pts[i];
            centroid /= n;

            // The normal comes from the first three points only; when its dot product with the
            // centroid is negative, the point order is reversed so the face points away from the
            // origin, which is outward for the origin-centred convex shapes built here.
            Vector3 cross = Vector3.Cross(pts[1] - pts[0], pts[2] - pts[0]);
            if (Vector3.Dot(cross, centroid) < 0f)
            {
                Vector3[] flip = new Vector3[n];
                for (int i = 0; i < n; i++) flip[i] = pts[n - 1 - i];
                pts = flip;
                cross = Vector3.Cross(pts[1] - pts[0], pts[2] - pts[0]);
            }
            // Faces whose first three points coincide or lie on a line (cross length under 1e-7)
            // are skipped, such as chamfer strips and corners when c is 0.
            if (cross.sqrMagnitude < 1e-14f) return;
            Push(pts, cross.normalized, mat);
        }

        /// <summary>
        /// Chamfered box centred at origin with per-face outward normals. The
        /// small edge chamfers are emitted as thin plane strips.
        /// </summary>
        public void AddBox(Vector3 size, float chamfer, int mat)
        {
            float hx = size.x * 0.5f, hy = size.y * 0.5f, hz = size.z * 0.5f;
            // Capped at 45 percent of the smallest half-extent so the strips on opposite sides
            // never overlap; a 0.004 x 0.022 x 0.054 box asking for 0.001 gets 0.0009.
            float c = Mathf.Min(chamfer, Mathf.Min(hx, Mathf.Min(hy, hz)) * 0.45f);
            if (c < 0) c = 0;
            float[] h = { hx, hy, hz };

            // six big faces, inset on both in-face axes
            for (int axis = 0; axis < 3; axis++)
            {
                // u and w are the other two axes in cyclic order, so each face lies in the u-w
                // plane at ±h[axis].
                int u = (axis + 1) % 3, w = (axis + 2) % 3;
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    int[][] qs = { new[] { -1, -1 }, new[] { 1, -1 }, new[] { 1, 1 }, new[] { -1, 1 } };
                    var poly = new Vector3[4];
                    for (int k = 0; k < 4; k++)
                    {
                        Vector3 p = Vector3.zero;
                        p[axis] = sign * h[axis];
                        p[u] = qs[k][0] * (h[u] - c);
                        p[w] = qs[k][1] * (h[w] - c);
                        poly[k] = p;
                    }
                    Poly(poly, mat);
                }
            }

            // twelve edge chamfer strips
            for (int axis = 0; axis < 3; axis++)
            {
                int u = (axis + 1) % 3, w = (axis + 2) % 3;
                for (int su = -1; su <= 1; su += 2)
                for (int sw = -1; sw <= 1; sw += 2)
                {
                    Vector3 c00 = Vector3.zero, c10 = Vector3.zero, c11 = Vector3.zero, c01 = Vector3.zero;
                    c00[axis] = -h[axis]; c10[axis] = h[axis]; c11[axis] = h[axis]; c01[axis] = -h[axis];
                    // Each strip runs the full length of axis, joining one face's inset edge (full
                    // u, inset w) to the neighbouring face's (inset u, full w).
                    c00[u] = c10[u] = su * h[u]; c11[u] = c01[u] = su * (h[u] - c);
                    c00[w] = c10[w] = sw * (h[w] - c); c11[w] = c01[w] = sw * h[w];
                    Poly(new[] { c00, c10, c11, c01 }, mat);
                }
            }

            // eight corners
            for (int sx = -1; sx <= 1; sx += 2)
            for (int sy = -1; sy <= 1; sy += 2)
            for (int sz = -1; sz <= 1; sz += 2)
            {
                int[] s = { sx, sy, sz };
                var poly = new Vector3[3];
                for (int a = 0; a < 3; a++)
                {
                    Vector3 p = Vector3.zero;
                    // Each corner triangle starts from the inset corner and pushes one coordinate
                    // out to full extent, closing the gap between three strips. Six faces, twelve
                    // strips and eight corners make 96 vertices and 44 triangles per box.
                    for (int b = 0; b < 3; b++) p[b] = s[b] * (h[b] - c);
                    p[a] = s[a] * h[a];
                    poly[a] = p;
                }
                Poly(poly, mat);
            }
        }

        /// <summary>Cylinder on the given axis ('x', 'y' or 'z').</summary>
        public void AddCylinder(float r0, float r1, float length, int seg, int mat, int capMat = -1, char axis = 'z')
        {
            // A negative capMat makes the caps reuse the side material.
            if (capMat < 0) capMat = mat;
            float half = length * 0.5f;
            var c0 = new Vector3[seg];
            var c1 = new Vector3[seg];
            for (int i = 0; i < seg; i++)
            {
                float ang = 2f * Mathf.PI * i / seg;
                float cos = Mathf.Cos(ang), sin = Mathf.Sin(ang);
                // Rings are built along Z with r0 at -half and r1 at +half; orientation to the
                // requested axis comes afterwards.
                c0[i] = new Vector3(r0 * cos, r0 * sin, -half);
                c1[i] = new Vector3(r1 * cos, r1 * sin, half);
            }
            for (int i = 0; i < seg; i++)
            {
                int n = (i + 1) % seg;
                // A cone's tip ring (radius 0) must not lead, or the first two points coincide.
                Poly(r0 == 0f ? new[] { c1[n], c1[i], c0[i], c0[n] } : new[] { c0[i], c0[n], c1[n], c1[i] }, mat);
            }
            for (int side = 0; side < 2; side++)
            {
                Vector3 center = side == 0 ? new Vector3(0, 0, -half) : new Vector3(0, 0, half);
                Vector3[] ring = side == 0 ? c0 : c1;
                for (int i = 0; i < seg; i++)
                {
                    int n = (i + 1) % seg;
                    // Caps fan from the centre; a ring of radius 0 yields zero-area triangles that
                    // Poly drops.
                    Poly(new[] { center, ring[i], ring[n] }, capMat);
                }
            }
            // Rotates every vertex in the builder, not only the new cylinder. Euler(-90,0,0) maps
            // +Z to +Y and Euler(0,90,0) maps +Z to +X, putting the r1 end at the top or right;
            // any other axis character leaves it along Z.
            if (axis == 'y') Apply(Matrix4x4.Rotate(Quaternion.Euler(-90f, 0f, 0f)));
            else if (axis == 'x') Apply(Matrix4x4.Rotate(Quaternion.Euler(0f, 90f, 0f)));
        }

        public void Translate(Vector3 t) => Apply(Matrix4x4.Translate(t));
        public void Rotate(float degrees, Vector3 axis) => Apply(Matrix4x4.Rotate(Quaternion.AngleAxis(degrees, axis)));
        public void Scale(Vector3 s) => Apply(Matrix4x4.Scale(s));

        public void Apply(Matrix4x4 m)
        {
            // Normals use the inverse-transpose so they stay perpendicular to surfaces under
            // non-uniform scale, then are renormalised.
            Matrix4x4 nm = m.inverse.transpose;
            for (int i = 0; i < _v.Count; i++) _v[i] = m.MultiplyPoint3x4(_v[i]);
            for (int i = 0; i < _n.Count; i++) _n[i] = nm.MultiplyVector(_n[i]).normalized;
        }

        public void Merge(MeshBuilder other)
        {
            // The other builder's indices are shifted by the vertex count here beforehand: with 96
            // vertices already present, its index 0 becomes 96. The other builder is left
            // unchanged.
            int offset = _v.Count;
            _v.AddRange(other._v);
            _n.AddRange(other._n);
            _uv.AddRange(other._uv);
            for (int i = 0; i < other._t.Count; i++) _t.Add(other._t[i] + offset);
            _m.AddRange(other._m);
        }

        public Mesh Build(string name, int materialCount)
        {
            var mesh = new Mesh { name = name };
            // Above 65000 vertices the default 16-bit indices could no longer address them all, so
            // 32-bit indices are used.
            if (_v.Count > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(_v);
            mesh.SetNormals(_n);
            mesh.SetUVs(0, _uv);
            mesh.subMeshCount = materialCount;

            var buckets = new List<int>[materialCount];
            for (int i = 0; i < materialCount; i++) buckets[i] = new List<int>();
            for (int f = 0; f < _m.Count; f++)
            {
                // Out-of-range ids are clamped: with 7 materials, 9 lands in submesh 6 and -1 in
                // submesh 0.
                int m = Mathf.Clamp(_m[f], 0, materialCount - 1);
                buckets[m].Add(_t[f * 3]);
                buckets[m].Add(_t[f * 3 + 1]);
                buckets[m].Add(_t[f * 3 + 2]);
            }
            for (int i = 0; i < materialCount; i++) mesh.SetTriangles(buckets[i], i);

            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
