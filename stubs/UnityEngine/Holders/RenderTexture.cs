// Stand-in for UnityEngine.RenderTexture and RenderTextureFormat (headless): a sized texture nothing draws into; active is just kept.
namespace UnityEngine {
    public class RenderTexture : Texture {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
        }

        public bool Create() {
            return true;
        }

        public void MarkRestoreExpected() {
        }

        public void Release() {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) {
            return new RenderTexture(width, height, depthBuffer);
        }

        /// <summary>
        /// The format is ignored and a new texture is made on every call, whereas Unity honors the
        /// format and may hand back a pooled one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp) {
        }
    }

    public enum RenderTextureFormat {
        ARGBHalf = 2,
        Default = 7
    }
}
