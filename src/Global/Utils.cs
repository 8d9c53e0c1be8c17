using System;
using System.IO;
using System.Text;
using UnityEngine;

// Small helpers of the app: pixel density, text files (streaming assets included) and recursive
// walks of a transform tree.
public static class Utils {
    // Screen pixels per layout point (a 160 dpi screen is 1), times x.
    public static float NotRoundedPixelScale(int x) {
        float scale = Screen.dpi > 0 ? Screen.dpi / 160.0f : 1.0f;
        return Mathf.Max(1.0f, scale) * x;
    }

    // The same rounded to a whole number, which picks the @2x art from 2 on.
    public static float PixelScale(int x = 1) {
        return Mathf.Round(NotRoundedPixelScale(1)) * x;
    }

    // Text of a file given by its full path (under streamingAssetsPath or elsewhere); null when
    // there is no such file.
    public static string LoadTextFromStreamingAssets(string path) {
        if (!File.Exists(path))
            return null;
        return File.ReadAllText(path);
    }

    public static string ReadAllText(string path) {
        return File.ReadAllText(path);
    }

    public static string ReadAllText(string path, Encoding encoding) {
        return File.ReadAllText(path, encoding);
    }

    public static void WriteAllText(string path, string text) {
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        File.WriteAllText(path, text);
    }

    // Applies action to every material of the renderers under transform.
    public static void UpdateMaterialRecursively(this Transform transform, Action<Material> action) {
        Renderer renderer = transform.GetComponent<Renderer>();
        if (renderer != null) {
            foreach (Material material in renderer.materials) {
                if (material != null)
                    action(material);
            }
        }
        for (int i = 0; i < transform.childCount; i++)
            UpdateMaterialRecursively(transform.GetChild(i), action);
    }

    // Applies action to the shared material of every renderer under transform.
    public static void UpdateSharedMaterialRecursively(this Transform transform, Action<Material> action) {
        Renderer renderer = transform.GetComponent<Renderer>();
        if (renderer != null && renderer.sharedMaterial != null)
            action(renderer.sharedMaterial);
        for (int i = 0; i < transform.childCount; i++)
            UpdateSharedMaterialRecursively(transform.GetChild(i), action);
    }

    // The first descendant of root with the given name, depth first; null when none.
    public static Transform FindChildRecursively(Transform root, string name) {
        for (int i = 0; i < root.childCount; i++) {
            Transform child = root.GetChild(i);
            if (child.name == name)
                return child;
            Transform found = FindChildRecursively(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer) {
        gameObject.layer = layer;
        Transform transform = gameObject.transform;
        for (int i = 0; i < transform.childCount; i++)
            SetLayerRecursively(transform.GetChild(i).gameObject, layer);
    }
}
