/*
 * Preloads the resources listed in a streaming-assets JSON config through the shared
 * LodResourceLoader and records which ones have reported back. Awake reads CachedObjects.json,
 * parses its meshes, textures and prefabs arrays into CacheItem keys, resets each entry to not
 * reported while dropping unused persistent cache resources, then queues one priority async load
 * per pending entry. Each load callback stores a result for its item and recomputes IsComplete.
 */
using System;
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Services.Cache;
using System.IO;
using Evrerel.Sky;
using System.Linq;

// Скрипт загружает положенные в кеш модели для избежания фризов

namespace Evrerel.SolarWalk
{
    public class ResourceCacheLoader : MonoBehaviour
    {
        public bool IsComplete { get; private set; }
        public float Progress { get; private set; }

        public event Action LoadingCompleted;

        class CacheItem
        {
            public int? lod;
            public ResourceSourceType type;
            public string path;
            public ResourceType resourceType;
            public string prefix;

            public enum ResourceType
            {
                Mesh,
                Texture,
                Prefab
            }

            public override string ToString()
            {
                return string.Format("path: {0} lod: {1} type: {2} resType: {3}", path, lod, type, resourceType);
            }
        }

        /// <summary>
        /// A null value means no callback has arrived yet. CacheItem does not override Equals, so
        /// keys compare by reference and duplicate config entries become separate keys.
        /// </summary>
        Dictionary<CacheItem, bool?> resources = new Dictionary<CacheItem, bool?>();

        void LoadConfig(string path)
        {
            var text = Utils.LoadTextFromStreamingAssets(path);
            if (text == null)
                return;
            
            var dict = Json.Deserialize(text) as Dictionary<string, object>;
            if (dict == null)
                return;

            ParseItems(dict, "meshes", CacheItem.ResourceType.Mesh);
            ParseItems(dict, "textures", CacheItem.ResourceType.Texture);
            ParseItems(dict, "prefabs", CacheItem.ResourceType.Prefab);
        }        
            
        void ParseItems(Dictionary<string, object> data, string name, CacheItem.ResourceType type)
        {
            // A value that is missing as a list, or is empty, adds nothing; non-object elements
            // are skipped.
            var meshes = data[name] as List<object>;

            if (meshes == null || meshes.Count == 0)
                return;

            foreach (var obj in meshes)
            {
                var dict = obj as Dictionary<string, object>;
                if (dict == null)
                    continue;

                var item = ParseItem(dict, type);
                if (item != null)
                {
                    resources[item] = null;
                }
            }
        }

        CacheItem ParseItem(Dictionary<string, object> obj, CacheItem.ResourceType resourceType)
        {
            try
            {
                // A negative lod maps to null. A missing key or an unconvertible value throws,
                // which is logged, and the item is skipped.
                int lod = Convert.ToInt32(obj["lod"]);
                string path = obj["path"] as string;
                int type = Convert.ToInt32(obj["type"]);
                string prefix = null;
                if (obj.ContainsKey("prefix"))
                {
                    prefix = obj["prefix"] as string;
                }
                return new CacheItem() { lod = lod < 0 ? (int?)null : lod, path = path, type = (ResourceSourceType)type, resourceType = resourceType, prefix = prefix };

            }
            catch
            {
                Debug.Log("SelectionPanelCache: can't parse item: " + obj);
            }
            return null;
        }

        void PrepareResources()
        {
            foreach (var r in resources)
            {
                if (!r.Value.HasValue) // только те, которые не загружены
                {
                    // Each lambda captures its own copy, so every callback reports the entry it
                    // was queued for.
                    var r1 = r; 
                    switch (r.Key.resourceType)
                    {
                        case CacheItem.ResourceType.Mesh:
                        LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(r.Key.path, r.Key.lod, x => { ResourceLoaded(r1.Key, x == null); }, 
                            r.Key.type, priority: true);
                        break;
                        case CacheItem.ResourceType.Texture:
                        LodResourceLoader.MainLoader.EnqueueLoadTextureAsync(r.Key.path, r.Key.lod, x => { ResourceLoaded(r1.Key, x == null); }, 
                            r.Key.type, priority: true);
                        break;
                        case CacheItem.ResourceType.Prefab:
                        var path = r.Key.path;
                        // Prefabs with the satellite prefix are looked up under the satellite
                        // model path; other prefabs use their path as written.
                        if (r.Key.prefix == "satellite")
                        {
                            path = Path.Combine(PathManager.SatelliteModelPathPrefix(), path);
                        }
                        LodResourceLoader.MainLoader.EnqueueLoadGameObjectAsync(path, r.Key.lod, x => { ResourceLoaded(r1.Key, x == null); }, 
                            r.Key.type, priority: true);
                        break;
                    }
                }
            }
        }
        
        void ResourceLoaded(CacheItem item, bool success)
        {
            resources[item] = success;
            // Becomes true once every entry holds a value, whether true or false.
            IsComplete = !resources.Any(x => !x.Value.HasValue);

        }

        void Clear()
        {
            bool? notLoaded = null;
            // Keeps the same keys but makes a new dictionary with every value null, so all items
            // count as pending again.
            resources = resources.ToDictionary(x => x.Key, x => notLoaded);

            LodResourceCache.RemoveAndDisposeUnusedPersistentResources();

            Progress = 0;
            IsComplete = false;
        }

        void Awake()
        {
            // The config must load before Clear and PrepareResources, which work only on entries
            // already present.
            LoadConfig(Path.Combine(Application.streamingAssetsPath, "CachedObjects.json"));
            Clear();
            PrepareResources();
        }
    }
}
