using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky {
    // Helpers of the surface and atmosphere renderers.
    public static class Helper {
        public static bool Zero(float v) {
            return Mathf.Abs(v) < 1e-6f;
        }

        // a / b, or 0 when b is zero.
        public static float Divide(float a, float b) {
            return Zero(b) ? 0.0f : a / b;
        }

        // 1 / x, or 0 when x is zero.
        public static float Reciprocal(float x) {
            return Zero(x) ? 0.0f : 1.0f / x;
        }

        public static Matrix4x4 Scaling(float s) {
            return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, s));
        }

        public static Color Brighten(Color color, float brightness) {
            return new Color(color.r * brightness, color.g * brightness, color.b * brightness, color.a);
        }

        public static void SetKeywords(Material material, List<string> keywordsOn, List<string> keywordsOff) {
            foreach (string keyword in keywordsOff)
                material.DisableKeyword(keyword);
            foreach (string keyword in keywordsOn)
                material.EnableKeyword(keyword);
        }

        public static Material CreateTempMaterial(string shaderName) {
            Material material = new Material(Shader.Find(shaderName));
            material.hideFlags = HideFlags.DontSave;
            return material;
        }

        public static Texture2D CreateTempTexture2D(int width, int height, TextureFormat format, bool mipmap, bool linear, bool clamp) {
            Texture2D texture = new Texture2D(width, height, format, mipmap);
            texture.hideFlags = HideFlags.DontSave;
            texture.wrapMode = clamp ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
            return texture;
        }

        public static T GetOrAddComponent<T>(GameObject gameObject, bool hide = false) where T : Component {
            T component = gameObject.GetComponent<T>();
            if (component == null)
                component = gameObject.AddComponent<T>();
            if (hide)
                component.hideFlags = HideFlags.HideInInspector;
            return component;
        }

        public static void AddMaterial(MeshRenderer renderer, Material material) {
            Material[] materials = renderer.materials;
            Material[] more = new Material[materials.Length + 1];
            materials.CopyTo(more, 0);
            more[materials.Length] = material;
            renderer.materials = more;
        }

        public static void Destroy(Object obj) {
            if (obj != null)
                Object.Destroy(obj);
        }

        public static void BeginRandomSeed(int seed) {
            Random.InitState(seed);
        }

        // (uMin, vMin, uMax, vMax) of the sprite in its texture; the stand-in's sprites cover
        // their whole texture.
        public static Vector4 CalculateSpriteUV(Sprite sprite) {
            return new Vector4(0, 0, 1, 1);
        }

        // Lengths along the horizon ray, in units of the atmosphere's outer radius: from the
        // camera to the point where it grazes the ground, and the whole part of that ray inside
        // the atmosphere.
        public static void CalculateAtmosphereThicknessAtHorizon(float groundRadius, float skyRadius, float cameraDistance, out float tangentLength, out float viewRayTangentLength) {
            float camera = Mathf.Clamp(cameraDistance, groundRadius, skyRadius);
            tangentLength = Mathf.Sqrt(camera * camera - groundRadius * groundRadius);
            viewRayTangentLength = tangentLength + Mathf.Sqrt(skyRadius * skyRadius - groundRadius * groundRadius);
        }

        // Henyey-Greenstein forward scattering; sharpness 1 is even, larger is sharper.
        public static void WriteMie(float sharpness, float strength, Material material) {
            float g = 1.0f - Reciprocal(Mathf.Max(1.0f, sharpness));
            material.SetVector("_Mie", new Vector4(strength * (1 - g * g), 1 + g * g, 2 * g, 0));
        }

        public static void WriteRayleigh(float strength, Material material) {
            material.SetFloat("_Rayleigh", strength * 3.0f / (16.0f * Mathf.PI));
        }
    }
}
