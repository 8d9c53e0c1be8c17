// Stand-in for UnityEngine.Material (headless): keeps its shader, color, textures, render queue, keywords and every value set.
using System.Collections.Generic;

namespace UnityEngine {
    public class Material : Object {
        // What the code set, by property name (internal: the tests and the start may look).
        internal Dictionary<string, float> floats = new Dictionary<string, float>();
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        internal Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();
        internal Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        internal Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        internal HashSet<string> keywords = new HashSet<string>();

        /// <summary>
        /// renderQueue is fixed at 2000 whatever the shader, whereas Unity reports the shader's own
        /// queue until one is set on the material.
        /// </summary>
        public Material(Shader shader) {
            this.shader = shader;
            renderQueue = 2000;
        }

        public Material(Material source) {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            matrices = new Dictionary<string, Matrix4x4>(source.matrices);
            textures = new Dictionary<string, Texture>(source.textures);
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
            textureScales = new Dictionary<string, Vector2>(source.textureScales);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }

        // Unity's color is "_Color" (white until set) and mainTexture is "_MainTex".
        public Color color {
            get { Color c; return colors.TryGetValue("_Color", out c) ? c : new Color(1, 1, 1, 1); }
            set { colors["_Color"] = value; }
        }

        public Texture mainTexture {
            get { Texture t; return textures.TryGetValue("_MainTex", out t) ? t : null; }
            set { textures["_MainTex"] = value; }
        }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetInt(string name, int value) { floats[name] = value; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public void SetMatrix(string name, Matrix4x4 value) { matrices[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { textureOffsets[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { textureScales[name] = value; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

        /// <summary>
        /// Always returns true and activates nothing, whereas Unity returns false when the pass
        /// should not be rendered.
        /// </summary>
        public bool SetPass(int pass) {
            return true;
        }

        // Instantiate gets its own copy of the values, not the same dictionaries.
        protected internal override Object CloneObject() {
            return new Material(this);
        }
    }
}
