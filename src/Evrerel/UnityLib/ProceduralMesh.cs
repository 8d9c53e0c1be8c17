using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.UnityLib {
    // Builds meshes from quads pushed one vertex attribute at a time (four vertices a quad, in the
    // order top-left, top-right, bottom-left, bottom-right). SplitQuads turns what was pushed into
    // meshes of at most MaxVertices vertices; Pop takes them one by one.
    public static class ProceduralMesh {
        private const int MaxVertices = 65000 / 4 * 4;

        private static readonly List<Vector3> positions = new List<Vector3>();
        private static readonly List<Vector3> normals = new List<Vector3>();
        private static readonly List<Vector2> coords1 = new List<Vector2>();
        private static readonly List<Color> colors = new List<Color>();
        private static readonly Queue<Mesh> meshes = new Queue<Mesh>();

        // Meshes made by SplitQuads and not popped yet.
        public static int Count {
            get { return meshes.Count; }
        }

        public static void Clear() {
            positions.Clear();
            normals.Clear();
            coords1.Clear();
            colors.Clear();
        }

        public static void PushPosition(Vector3 p) {
            positions.Add(p);
        }

        public static void PushPosition(float x, float y, float z, int count) {
            for (int i = 0; i < count; i++)
                positions.Add(new Vector3(x, y, z));
        }

        public static void PushNormal(Vector3 n) {
            normals.Add(n);
        }

        public static void PushNormal(float x, float y, float z) {
            normals.Add(new Vector3(x, y, z));
        }

        public static void PushCoord1(Vector2 uv) {
            coords1.Add(uv);
        }

        public static void PushCoord1(float u, float v) {
            coords1.Add(new Vector2(u, v));
        }

        public static void PushColor(Color c, int count) {
            for (int i = 0; i < count; i++)
                colors.Add(c);
        }

        public static void SplitQuads(HideFlags flags) {
            for (int start = 0; start < positions.Count; start += MaxVertices) {
                int count = Mathf.Min(MaxVertices, positions.Count - start);
                Mesh mesh = new Mesh();
                mesh.hideFlags = flags;
                mesh.vertices = positions.GetRange(start, count).ToArray();
                if (normals.Count >= start + count)
                    mesh.normals = normals.GetRange(start, count).ToArray();
                if (coords1.Count >= start + count)
                    mesh.uv = coords1.GetRange(start, count).ToArray();
                if (colors.Count >= start + count)
                    mesh.colors = colors.GetRange(start, count).ToArray();
                int[] triangles = new int[count / 4 * 6];
                for (int q = 0, t = 0; q + 3 < count; q += 4) {
                    triangles[t++] = q;
                    triangles[t++] = q + 1;
                    triangles[t++] = q + 2;
                    triangles[t++] = q + 3;
                    triangles[t++] = q + 2;
                    triangles[t++] = q + 1;
                }
                mesh.triangles = triangles;
                mesh.RecalculateBounds();
                meshes.Enqueue(mesh);
            }
            Clear();
        }

        public static Mesh Pop() {
            return meshes.Dequeue();
        }

        // Drops what is left: pushed attributes and meshes not popped (destroyed when destroy).
        public static void Discard(bool destroy = false) {
            while (meshes.Count > 0) {
                Mesh mesh = meshes.Dequeue();
                if (destroy)
                    Object.Destroy(mesh);
            }
            Clear();
        }
    }

    // Marks an int field as a random seed (the editor offers a button for a new one).
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SeedAttribute : System.Attribute {
    }
}
