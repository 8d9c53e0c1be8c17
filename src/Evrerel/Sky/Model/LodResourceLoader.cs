/*
 * Turns load requests into closures held in a per-loader queue; a scene-persistent runner object,
 * created on the first request, calls RunQueued each frame, which loads each resource
 * synchronously and then calls its callback. Every loaded asset, and every miss, is cached under
 * its type, source and name, so repeated requests return the same LodResource instance.
 * Mesh-and-material requests combine these loads into a fresh Material copy that receives the
 * requested textures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Evrerel.Sky {
    // Where an asset is loaded from. The numbers are stored in StreamingAssets/CachedObjects.json.
    public enum ResourceSourceType {
        /// <summary>
        /// Only StreamingAssetsFile and LocalFile change how Load reads; every other value goes to
        /// Resources.Load, though the source still separates cache entries.
        /// </summary>
        Asset = 0,
        LocalAssetBundle = 1,
        StreamingAssetsAssetBundle = 2,
        StreamingAssetBundle = 3,
        ResourceAssetBundle = 4,
        OuterAssetBundle = 5,
        LocalFile = 6,
        StreamingAssetsFile = 7,
        StreamingAssetsResources = 8,
        PersistentResources = 9
    }

    // A loaded asset and the level of detail it was loaded for.
    public class LodResource<T> {
        public T Asset;
        /// <summary>
        /// The lod passed to Load, or 0 when the request gave none, as with custom full names.
        /// </summary>
        public int Lod;
    }

    // Handle of a load: completes on a later frame, when the loader's callback is run.
    public class LodResourceLoadWork<T> {
        /// <summary>
        /// Set just before the callback runs, so code polling the handle sees the same state as the
        /// callback; LoadedResource may be null when nothing was found.
        /// </summary>
        public bool IsCompleted;
        public T LoadedResource;
    }

    public class LodLoadParams {
        // Full asset name, used instead of the path and level of detail.
        public string CustomFullName;
    }

    public class LodMeshLoadParams : LodLoadParams {
    }

    public class LodTextureLoadParams : LodLoadParams {
    }

    public class LodMaterialTextureLoadParams : LodLoadParams {
    }

    public class LodMaterialLoadParams {
        // Textures of the material by shader slot name ("Main", "DetailL"...).
        public Dictionary<string, LodMaterialTextureLoadParams> MaterialTextureNameToParams;
    }

    public class LodMeshAndMaterial {
        public LodResource<Mesh> LodMesh;
        public LodResource<Material> LodMaterial;
    }

    public class LodResourceLoaderHelper {
        // Name of an asset in the streaming-assets bundles.
        public string GetAssetBundleStreamingAssetsPath(string name, Type assetType) {
            // Returns the name unchanged; assetType plays no part.
            return name;
        }
    }

    // Loads meshes, textures, materials and prefabs by name and level of detail. Loads are queued
    // and done one frame later, when the callback gets the resource (null when there is none).
    // Asset bundles of the stand-in hold nothing, so every bundle source reads the same name from
    // Resources; files (StreamingAssetsFile, LocalFile) are read from streamingAssetsPath or
    // persistentDataPath. Loaded resources are kept and handed out again.
    public class LodResourceLoader {
        /// <summary>
        /// The shared default loader; other instances can exist, and each creates its own runner on
        /// its first request.
        /// </summary>
        public static LodResourceLoader MainLoader = new LodResourceLoader();

        public LodResourceLoaderHelper Helper = new LodResourceLoaderHelper();

        /// <summary>
        /// Pending loads in run order; priority requests go to the front.
        /// </summary>
        private readonly List<Action> queue = new List<Action>();
        /// <summary>
        /// This cache is never cleared, so a cached miss stays null for the life of the loader.
        /// </summary>
        private readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        private LodResourceLoaderRunner runner;

        public LodResourceLoadWork<LodResource<Mesh>> EnqueueLoadMeshAsync(string path, int? lod, Action<LodResource<Mesh>> onLoaded, ResourceSourceType source, bool priority = false) {
            // The name is path with lod appended, so "Earth" with lod 2 loads "Earth2".
            return Enqueue(() => Load<Mesh>(FullName(path, lod, null), lod, source), onLoaded, priority);
        }

        public LodResourceLoadWork<LodResource<Mesh>> EnqueueLoadMeshAsyncWithParams(ResourceSourceType source, LodMeshLoadParams p, Action<LodResource<Mesh>> onLoaded) {
            // The custom name is used as it is, and the result's Lod is 0.
            return Enqueue(() => Load<Mesh>(p.CustomFullName, null, source), onLoaded, false);
        }

        public LodResourceLoadWork<LodResource<Texture>> EnqueueLoadTextureAsync(string path, int? lod, Action<LodResource<Texture>> onLoaded, ResourceSourceType source, bool priority = false) {
            return Enqueue(() => Load<Texture>(FullName(path, lod, null), lod, source), onLoaded, priority);
        }

        public LodResourceLoadWork<LodResource<Texture>> LoadTextureAsync(string path, int? lod, Action<LodResource<Texture>> onLoaded, ResourceSourceType source) {
            return EnqueueLoadTextureAsync(path, lod, onLoaded, source);
        }

        public LodResourceLoadWork<LodResource<Texture>> EnqueueLoadTextureAsyncWithParams(ResourceSourceType source, LodTextureLoadParams p, Action<LodResource<Texture>> onLoaded) {
            return Enqueue(() => Load<Texture>(p.CustomFullName, null, source), onLoaded, false);
        }

        public LodResourceLoadWork<LodResource<GameObject>> EnqueueLoadGameObjectAsync(string path, int? lod, Action<LodResource<GameObject>> onLoaded, ResourceSourceType source, bool priority = false) {
            return Enqueue(() => Load<GameObject>(FullName(path, lod, null), lod, source), onLoaded, priority);
        }

        // The mesh meshName and the material assetLodPath with the texture assetTextureName, both
        // at compulsoryLodForSubload.
        public LodResourceLoadWork<LodMeshAndMaterial> EnqueueLoadMeshAndMaterialAsync(string assetLodPath, string assetTextureName, string meshName, int compulsoryLodForSubload, Action<LodMeshAndMaterial> onLoadingCompleted, ResourceSourceType loadSecondaryFromSource, ResourceSourceType loadFullFromSource, LodMaterialLoadParams loadParams = null) {
            // The mesh comes from loadSecondaryFromSource, and the material and main texture from
            // loadFullFromSource. The lod suffix is added to meshName and assetTextureName but not
            // to assetLodPath, so the material name must already be complete.
            int lod = compulsoryLodForSubload;
            return Enqueue(() => MeshAndMaterial(
                Load<Mesh>(FullName(meshName, lod, null), lod, loadSecondaryFromSource),
                assetLodPath, FullName(assetTextureName, lod, null), lod, loadFullFromSource, loadParams), onLoadingCompleted, false);
        }

        public LodResourceLoadWork<LodMeshAndMaterial> EnqueueLoadMeshAndMaterialAsyncWithParams(string materialName, ResourceSourceType source, LodMeshLoadParams meshParams, LodMaterialLoadParams materialParams, Action<LodMeshAndMaterial> onLoaded) {
            // No main texture is passed, so textures come only from the materialParams slots, all
            // at lod 0.
            return Enqueue(() => MeshAndMaterial(Load<Mesh>(meshParams.CustomFullName, null, source), materialName, null, 0, source, materialParams), onLoaded, false);
        }

        private LodMeshAndMaterial MeshAndMaterial(LodResource<Mesh> mesh, string materialName, string mainTexture, int lod, ResourceSourceType source, LodMaterialLoadParams p) {
            LodResource<Material> material = Load<Material>(materialName, lod, source);
            // If either part is missing the whole result is null, so the callback must handle
            // null.
            if (mesh == null || material == null)
                return null;
            // The copy keeps texture changes on this result and leaves the cached shared material
            // that other requests receive unchanged.
            Material copy = new Material(material.Asset);
            if (mainTexture != null) {
                LodResource<Texture> texture = Load<Texture>(mainTexture, lod, source);
                // A missing main texture leaves the material's own texture in place.
                if (texture != null)
                    copy.mainTexture = texture.Asset;
            }
            if (p != null && p.MaterialTextureNameToParams != null) {
                // Slot keys get an underscore prefix to form the shader property name, so "Main"
                // sets "_Main".
                foreach (KeyValuePair<string, LodMaterialTextureLoadParams> slot in p.MaterialTextureNameToParams) {
                    LodResource<Texture> texture = Load<Texture>(slot.Value.CustomFullName, lod, source);
                    if (texture != null)
                        copy.SetTexture("_" + slot.Key, texture.Asset);
                }
            }
            return new LodMeshAndMaterial { LodMesh = mesh, LodMaterial = new LodResource<Material> { Asset = copy, Lod = lod } };
        }

        private static string FullName(string path, int? lod, string customFullName) {
            if (customFullName != null)
                return customFullName;
            return lod.HasValue ? path + lod.Value : path;
        }

        private LodResourceLoadWork<R> Enqueue<R>(Func<R> load, Action<R> onLoaded, bool priority) where R : class {
            LodResourceLoadWork<R> work = new LodResourceLoadWork<R>();
            // The closure fills in the handle before calling back, and it runs only from
            // RunQueued.
            Action run = () => {
                work.LoadedResource = load();
                work.IsCompleted = true;
                if (onLoaded != null)
                    onLoaded(work.LoadedResource);
            };
            // Insert(0) puts the newest priority request ahead of earlier ones, including earlier
            // priority requests.
            if (priority)
                queue.Insert(0, run);
            else
                queue.Add(run);
            // The runner is created on the first request; DontDestroyOnLoad keeps it across scene
            // loads, and DontSave keeps it out of saved scenes.
            if (runner == null) {
                GameObject go = new GameObject("LodResourceLoader");
                go.hideFlags = HideFlags.DontSave;
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<LodResourceLoaderRunner>();
                runner.loader = this;
            }
            return work;
        }

        // Runs what was queued before this frame.
        public void RunQueued() {
            // Taking a snapshot first means loads enqueued by callbacks during this run wait for
            // the next frame instead of extending this loop; a callback that throws stops the rest
            // of the snapshot, which is already gone from the queue.
            Action[] works = queue.ToArray();
            queue.Clear();
            foreach (Action work in works)
                work();
        }

        private LodResource<T> Load<T>(string name, int? lod, ResourceSourceType source) where T : UnityEngine.Object {
            // The key leaves out lod because the name normally carries it already, for example
            // "Mesh:Asset:Earth2".
            string key = typeof(T).Name + ":" + source + ":" + name;
            object cached;
            if (cache.TryGetValue(key, out cached))
                return (LodResource<T>)cached;
            T asset = null;
            if (source == ResourceSourceType.StreamingAssetsFile || source == ResourceSourceType.LocalFile) {
                string folder = source == ResourceSourceType.StreamingAssetsFile ? Application.streamingAssetsPath : Application.persistentDataPath;
                // The as cast yields null when LoadFile returns null or an object of another type.
                asset = LoadFile(Path.Combine(folder, name), typeof(T)) as T;
            } else {
                asset = Resources.Load(name, typeof(T)) as T;
            }
            // Misses are cached as null too, so a name is looked up at most once for each type and
            // source.
            LodResource<T> resource = asset != null ? new LodResource<T> { Asset = asset, Lod = lod.HasValue ? lod.Value : 0 } : null;
            cache[key] = resource;
            return resource;
        }

        // A texture from an image file (path with or without its extension).
        private static UnityEngine.Object LoadFile(string path, Type type) {
            // Only textures can come from files; other types give null, and Load caches that null.
            if (!typeof(Texture).IsAssignableFrom(type))
                return null;
            // Tried in this order, so an exact name wins over an added .png, and .png over .jpg.
            foreach (string file in new[] { path, path + ".png", path + ".jpg" }) {
                if (File.Exists(file)) {
                    // The 2x2 size is a placeholder; LoadImage replaces it with the image's own
                    // size.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(File.ReadAllBytes(file));
                    texture.name = Path.GetFileNameWithoutExtension(file);
                    return texture;
                }
            }
            return null;
        }
    }

    // Runs the main loader's queue each frame.
    public class LodResourceLoaderRunner : MonoBehaviour {
        /// <summary>
        /// Set by the loader that creates this runner.
        /// </summary>
        public LodResourceLoader loader;

        void Update() {
            loader.RunQueued();
        }
    }
}
