using System;
using System.IO;
using UnityEngine;

namespace Evrerel.Cache {
    /// <summary>Downloaded files kept under the temporary cache, each fresh for a given age.</summary>
    public static class FileCache {
        public static string PathFor(string group, string name) {
            return Path.Combine(Path.Combine(Application.temporaryCachePath, group), name);
        }

        public static bool IsFresh(string path, TimeSpan maxAge) {
            return File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) < maxAge;
        }
    }
}
