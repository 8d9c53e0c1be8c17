// Stand-in for UnityEngine.Mesh and CombineInstance (headless): keeps the arrays that are set; bounds, Clear and CombineMeshes computed for real.
using System.Collections.Generic;

namespace UnityEngine {
    public class Mesh : Object {
        // Arrays are never changed in place, only replaced, so copies may share them.
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector4[] _tangents = new Vector4[0];
        Vector2[] _uv = new Vector2[0];
        Vector2[] _uv2 = new Vector2[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];

        public Mesh() {
        }

        // Like Unity, the getters hand out copies: editing a returned array changes nothing until it is set back.
        public Vector3[] vertices { get { return Copy(_vertices); } set { _vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(_tangents); } set { _tangents = Copy(value); } }
        public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(_uv2); } set { _uv2 = Copy(value); } }
        public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }
        /// <summary>
        /// Unlike Unity, assigning triangles neither checks the indices against the vertex count
        /// nor recalculates bounds, so RecalculateBounds has to be called afterward.
        /// </summary>
        public int[] triangles { get { return Copy(_triangles); } set { _triangles = Copy(value); } }
        public Bounds bounds { get; set; }

        public void Clear() {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _tangents = new Vector4[0];
            _uv = new Vector2[0];
            _uv2 = new Vector2[0];
            _colors = new Color[0];
            _triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds() {
            if (_vertices.Length == 0) {
                bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
                return;
            }
            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            foreach (Vector3 v in _vertices) {
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Concatenates the meshes (merged into one submesh), vertices and normals moved by each transform.
        public void CombineMeshes(CombineInstance[] combine) {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var tangents = new List<Vector4>();
            var uv = new List<Vector2>();
            var uv2 = new List<Vector2>();
            var colors = new List<Color>();
            var triangles = new List<int>();
            bool hasNormals = false, hasTangents = false, hasUv = false, hasUv2 = false, hasColors = false;
            foreach (CombineInstance ci in combine) {
                Mesh m = ci.mesh;
                if (m == null) continue;
                Matrix4x4 t = ci.transform;
                int n = m._vertices.Length;
                int first = vertices.Count;
                for (int i = 0; i < n; i++) {
                    vertices.Add(MultiplyPoint(t, m._vertices[i]));
                    normals.Add(i < m._normals.Length ? MultiplyVector(t, m._normals[i]).normalized : new Vector3(0, 0, 0));
                    // Tangents are copied unchanged, whereas Unity's CombineMeshes also rotates
                    // them by the instance transform.
                    tangents.Add(i < m._tangents.Length ? m._tangents[i] : new Vector4(0, 0, 0, 0));
                    uv.Add(i < m._uv.Length ? m._uv[i] : new Vector2(0, 0));
                    uv2.Add(i < m._uv2.Length ? m._uv2[i] : new Vector2(0, 0));
                    colors.Add(i < m._colors.Length ? m._colors[i] : new Color(1, 1, 1, 1));
                }
                hasNormals |= m._normals.Length > 0;
                hasTangents |= m._tangents.Length > 0;
                hasUv |= m._uv.Length > 0;
                hasUv2 |= m._uv2.Length > 0;
                hasColors |= m._colors.Length > 0;
                foreach (int index in m._triangles) {
                    triangles.Add(first + index);
                }
            }
            Clear();
            _vertices = vertices.ToArray();
            if (hasNormals) _normals = normals.ToArray();
            if (hasTangents) _tangents = tangents.ToArray();
            if (hasUv) _uv = uv.ToArray();
            if (hasUv2) _uv2 = uv2.ToArray();
            if (hasColors) _colors = colors.ToArray();
            _triangles = triangles.ToArray();
            RecalculateBounds();
        }

        // A copy with the same data, for MeshFilter.mesh on a shared mesh.
        internal Mesh Duplicate() {
            Mesh m = new Mesh();
            m.name = name + " Instance";
            m._vertices = _vertices;
            m._normals = _normals;
            m._tangents = _tangents;
            m._uv = _uv;
            m._uv2 = _uv2;
            m._colors = _colors;
            m._triangles = _triangles;
            m.bounds = bounds;
            return m;
        }

        static Vector3 MultiplyPoint(Matrix4x4 m, Vector3 v) {
            return new Vector3(m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z + m[0, 3],
                               m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z + m[1, 3],
                               m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z + m[2, 3]);
        }

        static Vector3 MultiplyVector(Matrix4x4 m, Vector3 v) {
            return new Vector3(m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z,
                               m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z,
                               m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z);
        }

        static T[] Copy<T>(T[] a) {
            return a == null ? new T[0] : (T[])a.Clone();
        }
    }

    public struct CombineInstance {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }
}
