// Stand-in for UnityEngine (headless): Resources.Load from the folder Resources.root (default <repo>/src/Resources).
// A GameObject comes from "<path>.prefab.json" (PrefabLoader.cs). Art (textures, materials, sounds, meshes...)
// is a blank placeholder named after the path's last part: for Load<T> / Load(path, type) always (missing art);
// for the untyped Load(path) when a file of that name exists (kind by extension) or the path starts with
// Textures/, Materials/ or Sounds/. A TextAsset is the text of the file of that name (any extension). A PNG file gives the placeholder texture its size. Each path loads once.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public static class Resources {
        static string rootFolder;
        static Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static string root {
            get { return rootFolder ?? (rootFolder = Path.Combine(Application.SourceFolder(), "Resources")); }
            set { rootFolder = value; }
        }

        public static Object Load(string path) {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance) {
            if (path == null) {
                return null;
            }
            string key = systemTypeInstance.FullName + ":" + path;
            Object asset;
            if (!loaded.TryGetValue(key, out asset)) {
                asset = LoadNew(path, systemTypeInstance);
                loaded[key] = asset;
            }
            return asset;
        }

        static Object LoadNew(string path, Type type) {
            string file = Path.Combine(root, path);
            if (type == typeof(GameObject) || type == typeof(Object)) {
                if (File.Exists(file + ".prefab.json")) {
                    GameObject prefab;
                    if (!prefabs.TryGetValue(file, out prefab)) {
                        prefab = PrefabLoader.Load(file + ".prefab.json");
                        prefabs[file] = prefab;
                    }
                    return prefab;
                }
                if (type == typeof(GameObject)) {
                    return null;
                }
            }
            string found = FindFile(file);
            if (type == typeof(Object)) {
                type = found != null ? KindByExtension(Path.GetExtension(found).ToLowerInvariant()) : KindByFolder(path);
                if (type == null) {
                    return null;
                }
            }
            Object asset;
            if (type == typeof(TextAsset)) {
                if (found == null) {
                    return null;
                }
                asset = new TextAsset(File.ReadAllText(found));
            } else if (type.IsAssignableFrom(typeof(Texture2D))) {
                int width = 1, height = 1;
                PngSize(found, ref width, ref height);
                asset = new Texture2D(width, height);
            } else if (type == typeof(Material)) {
                asset = new Material(Shader.Find("Standard"));
            } else {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            asset.name = Path.GetFileName(path);
            return asset;
        }

        static string FindFile(string file) {
            string dir = Path.GetDirectoryName(file);
            if (!Directory.Exists(dir)) {
                return null;
            }
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(file) + ".*")) {
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(file) && !f.EndsWith(".meta")) {
                    return f;
                }
            }
            return null;
        }

        static Type KindByExtension(string ext) {
            switch (ext) {
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".bmp": case ".gif": case ".exr":
                    return typeof(Texture2D);
                case ".mat":
                    return typeof(Material);
                case ".wav": case ".mp3": case ".ogg": case ".aif":
                    return typeof(AudioClip);
            }
            return null;
        }

        static Type KindByFolder(string path) {
            if (path.StartsWith("Textures/")) {
                return typeof(Texture2D);
            }
            if (path.StartsWith("Materials/")) {
                return typeof(Material);
            }
            if (path.StartsWith("Sounds/")) {
                return typeof(AudioClip);
            }
            return null;
        }

        static void PngSize(string file, ref int width, ref int height) {
            if (file == null || !file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) {
                return;
            }
            byte[] head = new byte[24];
            using (FileStream s = File.OpenRead(file)) {
                if (s.Read(head, 0, 24) < 24 || head[1] != 'P' || head[2] != 'N' || head[3] != 'G') {
                    return;
                }
            }
            width = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
            height = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
        }

        /// <summary>
        /// Nothing is unloaded in this stub, unlike Unity, which frees assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() {
            return new AsyncOperation();
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) {
        }
    }
}
