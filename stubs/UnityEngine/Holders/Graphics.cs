// Stand-in for UnityEngine.GL and Graphics (headless): nothing is drawn, every call is a no-op.
namespace UnityEngine {
    public static class GL {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) {
        }

        public static void LoadIdentity() {
        }

        public static void LoadOrtho() {
        }

        public static void PushMatrix() {
        }

        public static void PopMatrix() {
        }
    }

    public static class Graphics {
        /// <summary>
        /// Unlike Unity, where dest becomes the active render target after a Blit,
        /// RenderTexture.active is left as it was.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) {
        }

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) {
        }

        public static void SetRenderTarget(RenderTexture rt) {
        }
    }
}
