using UnityEngine;

namespace Evrerel.Sky.Atlas {
    // Builds text meshes for labels: the atlas names on a body and the cells of a text drum.
    // Characters are laid out in fixed cells (CharAdvance font sizes wide, one font size tall),
    // each quad mapped to its character's cell in a 16x16 character grid of the font texture.
    public class POIMeshBuilder {
        private static POIMeshBuilder instance;

        private const float CharAdvance = 0.6f;
        private const int GridCells = 16;
        // Label height in feature sizes, and how far labels float above the unit sphere.
        private const float LabelHeight = 0.25f;
        private const float Lift = 1.002f;

        public static POIMeshBuilder Instance {
            get {
                if (instance == null)
                    instance = new POIMeshBuilder();
                return instance;
            }
        }

        // Text in the XY plane, in pixels of fontSize, centred on the origin.
        public Mesh BuildPlainTextMesh(string text, Font font, int fontSize) {
            Mesh mesh = new Mesh();
            mesh.vertices = TextVertices(text, fontSize);
            mesh.uv = TextUV(text);
            mesh.triangles = TextTriangles(text.Length);
            mesh.RecalculateBounds();
            return mesh;
        }

        // Label of a feature lying on the body's surface at its location, read upright from
        // outside with north up; its height follows the feature size.
        public Mesh MakeMesh(FeatureData d, Font font, int fontSize) {
            Mesh mesh = BuildPlainTextMesh(d.name, font, fontSize);

            Vector3 normal = d.loc.normalized;
            Vector3 right = Vector3.Cross(normal, Vector3.up);
            // At the poles north is undefined; +z is used as the label's right.
            if (right.sqrMagnitude < 1e-6f)
                right = Vector3.forward;
            right = right.normalized;
            Vector3 up = Vector3.Cross(-normal, right);
            float scale = d.drawSize * LabelHeight / fontSize;

            Vector3[] vertices = mesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
                vertices[i] = normal * Lift + (right * vertices[i].x + up * vertices[i].y) * scale;
            mesh.vertices = vertices;
            mesh.RecalculateBounds();
            return mesh;
        }

        // Bends a flat text mesh onto a drum of the given radius turning about the x axis: the
        // text's centre goes to angleDeg, in front of the drum (-z) at 0, and its height runs
        // along the drum's surface.
        public void MakeCylindricalMesh(float angleDeg, float radius, ref Mesh mesh) {
            Vector3[] vertices = mesh.vertices;
            for (int i = 0; i < vertices.Length; i++) {
                float angle = angleDeg + vertices[i].y / radius * Mathf.Rad2Deg;
                vertices[i] = Quaternion.AngleAxis(angle, Vector3.right) * new Vector3(vertices[i].x, 0f, -radius);
            }
            mesh.vertices = vertices;
            mesh.RecalculateBounds();
        }

        public void UpdateTextMeshUV(ref Mesh mesh, string text, Font font, int fontSize) {
            mesh.uv = TextUV(text);
        }

        // Four vertices a character: top-left, top-right, bottom-left, bottom-right.
        private Vector3[] TextVertices(string text, int fontSize) {
            Vector3[] vertices = new Vector3[text.Length * 4];
            float width = CharAdvance * fontSize;
            float x = -0.5f * width * text.Length;
            float top = 0.5f * fontSize;
            float bottom = -0.5f * fontSize;
            for (int i = 0; i < text.Length; i++) {
                vertices[i * 4] = new Vector3(x, top, 0f);
                vertices[i * 4 + 1] = new Vector3(x + width, top, 0f);
                vertices[i * 4 + 2] = new Vector3(x, bottom, 0f);
                vertices[i * 4 + 3] = new Vector3(x + width, bottom, 0f);
                x += width;
            }
            return vertices;
        }

        private Vector2[] TextUV(string text) {
            Vector2[] uv = new Vector2[text.Length * 4];
            float cell = 1f / GridCells;
            for (int i = 0; i < text.Length; i++) {
                int code = text[i] % (GridCells * GridCells);
                float u = (code % GridCells) * cell;
                // Row 0 of the grid is at the top of the texture.
                float v = 1f - (code / GridCells) * cell;
                uv[i * 4] = new Vector2(u, v);
                uv[i * 4 + 1] = new Vector2(u + cell, v);
                uv[i * 4 + 2] = new Vector2(u, v - cell);
                uv[i * 4 + 3] = new Vector2(u + cell, v - cell);
            }
            return uv;
        }

        private int[] TextTriangles(int count) {
            int[] triangles = new int[count * 6];
            for (int i = 0; i < count; i++) {
                int q = i * 4;
                triangles[i * 6] = q;
                triangles[i * 6 + 1] = q + 1;
                triangles[i * 6 + 2] = q + 2;
                triangles[i * 6 + 3] = q + 3;
                triangles[i * 6 + 4] = q + 2;
                triangles[i * 6 + 5] = q + 1;
            }
            return triangles;
        }
    }
}
