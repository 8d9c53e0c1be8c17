// Stand-in for UnityEngine.Texture, Texture2D and their enums (headless): real width/height, pixels kept as set, LoadImage reads the PNG/JPEG size.
namespace UnityEngine {
    public class Texture : Object {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        protected Texture() {
            filterMode = FilterMode.Bilinear;
        }

        public int GetNativeTextureID() {
            return 0;
        }
    }

    public class Texture2D : Texture {
        Color[][] pixels;   // per mip level, made when first written or read

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            Resize(width, height, mipmap);
        }

        public void SetPixel(int x, int y, Color color) {
            Color[] level = Level(0);
            if (x >= 0 && y >= 0 && x < width && y < height) {
                level[y * width + x] = color;
            }
        }

        public void SetPixels(Color[] colors, int miplevel) {
            // Stores the array as given, with no check of its length against the level's size,
            // whereas Unity rejects an array of the wrong size.
            pixels[miplevel] = (Color[])colors.Clone();
        }

        public Color[] GetPixels(int miplevel) {
            return (Color[])Level(miplevel).Clone();
        }

        /// <summary>
        /// Neither Apply overload rebuilds mip levels from level 0, as Unity does when
        /// updateMipmaps is true (the default), so lower levels keep whatever was last set or stay
        /// blank.
        /// </summary>
        public void Apply() {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) {
        }

        // Takes the size from a PNG or JPEG header; the pixels themselves are not decoded.
        public bool LoadImage(byte[] data) {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            Resize(w, h, pixels.Length > 1);
            return true;
        }

        protected internal override Object CloneObject() {
            Texture2D copy = (Texture2D)base.CloneObject();
            copy.pixels = new Color[pixels.Length][];
            for (int i = 0; i < pixels.Length; i++) {
                copy.pixels[i] = pixels[i] == null ? null : (Color[])pixels[i].Clone();
            }
            return copy;
        }

        void Resize(int w, int h, bool mipmap) {
            width = w;
            height = h;
            int levels = 1;
            if (mipmap) {
                for (int size = System.Math.Max(w, h); size > 1; size /= 2) levels++;
            }
            pixels = new Color[levels][];
        }

        Color[] Level(int miplevel) {
            if (pixels[miplevel] == null) {
                int w = System.Math.Max(1, width >> miplevel);
                int h = System.Math.Max(1, height >> miplevel);
                pixels[miplevel] = new Color[w * h];
            }
            return pixels[miplevel];
        }

        static bool ImageSize(byte[] d, out int w, out int h) {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8) {
                int i = 2;
                while (i + 9 < d.Length) {
                    if (d[i] != 0xFF) return false;
                    int marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD9)) { i += 2; continue; }
                    int length = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    public enum TextureFormat {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode {
        Bilinear = 1,
        Trilinear = 2
    }
}
