using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Services.Cache {
    /// <summary>
    /// Loaded LOD resources by key (path and lod), shared by their users. Persistent ones (the
    /// preloaded set) stay while nobody uses them, until RemoveAndDisposeUnusedPersistentResources;
    /// the others are destroyed when their last user releases them.
    /// </summary>
    public static class LodResourceCache {
        class Entry {
            public Object resource;
            public bool persistent;
            public int users;
        }

        static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        public static void Put(string key, Object resource, bool persistent) {
            Entry e;
            if (entries.TryGetValue(key, out e)) {
                e.persistent |= persistent;
                return;
            }
            entries[key] = new Entry { resource = resource, persistent = persistent };
        }

        /// <summary>The resource under key with one more user, or null when there is none.</summary>
        public static Object Retain(string key) {
            Entry e;
            if (!entries.TryGetValue(key, out e) || e.resource == null)
                return null;
            e.users++;
            return e.resource;
        }

        public static void Release(string key) {
            Entry e;
            if (!entries.TryGetValue(key, out e))
                return;
            if (e.users > 0)
                e.users--;
            if (e.users == 0 && !e.persistent)
                Remove(key, e);
        }

        public static void RemoveAndDisposeUnusedPersistentResources() {
            foreach (var pair in entries.Where(x => x.Value.persistent && x.Value.users == 0).ToList())
                Remove(pair.Key, pair.Value);
        }

        static void Remove(string key, Entry e) {
            entries.Remove(key);
            // GameObject prefabs and assets alike are engine objects; destroying frees them.
            if (e.resource != null)
                Object.Destroy(e.resource);
        }
    }
}
