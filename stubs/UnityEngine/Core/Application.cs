// Stand-in for UnityEngine (headless): Application paths (settable by the start), platform and names.
// Defaults: streamingAssetsPath = <repo>/src/StreamingAssets, <repo> found by walking up
// from the program's folder to one holding src/StreamingAssets or src/Resources; persistentDataPath and
// temporaryCachePath = folders under the system temp folder. Setting a path creates the folder.
using System;
using System.IO;

namespace UnityEngine {
    public enum RuntimePlatform {
        OSXEditor = 0,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application {
        static string streamingAssets;
        static string persistentData;
        static string temporaryCache;

        internal static string SourceFolder() {
            for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir)) {
                string src = Path.Combine(dir, "src");
                if (Directory.Exists(Path.Combine(src, "StreamingAssets")) || Directory.Exists(Path.Combine(src, "Resources"))) {
                    return src;
                }
            }
            return AppContext.BaseDirectory;
        }

        static string Folder(string path) {
            Directory.CreateDirectory(path);
            return path;
        }

        public static string streamingAssetsPath {
            get { return streamingAssets ?? (streamingAssets = Path.Combine(SourceFolder(), "StreamingAssets")); }
            set { streamingAssets = value; }
        }

        public static string persistentDataPath {
            get { return persistentData ?? (persistentData = Folder(Path.Combine(Path.GetTempPath(), "unity-headless", "persistent"))); }
            set { persistentData = Folder(value); }
        }

        public static string temporaryCachePath {
            get { return temporaryCache ?? (temporaryCache = Folder(Path.Combine(Path.GetTempPath(), "unity-headless", "cache"))); }
            set { temporaryCache = Folder(value); }
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static string productName { get; set; } = "Solar System Explorer";

        public static string bundleIdentifier { get; set; } = "com.example.explorer";

        public static void OpenURL(string url) {
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}
