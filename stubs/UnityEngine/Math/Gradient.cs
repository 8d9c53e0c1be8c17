// Stand-in for UnityEngine (headless): Gradient, GradientColorKey, GradientAlphaKey
namespace UnityEngine {
    public struct GradientColorKey {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) {
            this.color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // Blend mode only. A new Gradient is opaque white, as in Unity; the keys are what a scene or
    // prefab would have set (the prefab loader can set colorKeys/alphaKeys).
    public class Gradient {
        public GradientColorKey[] colorKeys { get; set; } = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// Between keys each channel lerps, and before the first or after the last key it holds
        /// that key's value; there is no fixed mode here, unlike Unity's Gradient.mode.
        /// </summary>
        public Color Evaluate(float time) {
            Color c = Color.white;
            if (colorKeys != null && colorKeys.Length > 0) {
                int i = 0;
                while (i < colorKeys.Length && colorKeys[i].time < time)
                    i++;
                if (i == 0)
                    c = colorKeys[0].color;
                else if (i == colorKeys.Length)
                    c = colorKeys[i - 1].color;
                else {
                    GradientColorKey k0 = colorKeys[i - 1], k1 = colorKeys[i];
                    c = Color.Lerp(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
                }
            }
            c.a = 1f;
            if (alphaKeys != null && alphaKeys.Length > 0) {
                int i = 0;
                while (i < alphaKeys.Length && alphaKeys[i].time < time)
                    i++;
                if (i == 0)
                    c.a = alphaKeys[0].alpha;
                else if (i == alphaKeys.Length)
                    c.a = alphaKeys[i - 1].alpha;
                else {
                    GradientAlphaKey k0 = alphaKeys[i - 1], k1 = alphaKeys[i];
                    c.a = Mathf.Lerp(k0.alpha, k1.alpha, (time - k0.time) / (k1.time - k0.time));
                }
            }
            return c;
        }
    }
}
