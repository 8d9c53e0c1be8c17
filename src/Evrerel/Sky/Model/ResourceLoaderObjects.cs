/*
 * Loads level-of-detail assets for a surface's GameObject through LodResourceLoader.MainLoader and
 * passes the applied level to LoadingComplete. LodResourceLoaderObject takes the wanted level from
 * the sibling BaseSurface's body and queues a mesh, a main texture and any extra material
 * textures. It counts the pending callbacks, so it assigns the mesh and main texture only after
 * the last one returns. PrefabResourceLoaderObject takes its level from NeededLOD and swaps in a
 * fresh child instance of the loaded prefab. LoadResources returns early while a load runs or when
 * the wanted level is already held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky {
    // A component beside a surface that loads the surface's resources; LoadingComplete is told
    // the level of detail once they are in place.
    public abstract class BaseResourceLoaderObject : MonoBehaviour {
        /// <summary>
        /// Raised only from Complete, which both subclasses reach only once their IsReady holds.
        /// </summary>
        public Action<int> LoadingComplete;

        public virtual bool IsReady {
            get { return false; }
        }

        public abstract void LoadResources();
        public abstract void UnloadResources();

        // The level of detail the body wants now (0 without a body).
        protected int BodyLOD() {
            BaseSurface surface = GetComponent<BaseSurface>();
            return surface != null && surface.baseBody != null ? surface.baseBody.LODNumber() : 0;
        }

        protected void Complete(int lod) {
            if (LoadingComplete != null)
                LoadingComplete(lod);
        }
    }

    // Loads a mesh (meshPath + lod) into the MeshFilter and a texture (texturesPath + lod) into
    // the renderer's material; materialTextureNameParams adds textures to other shader slots.
    public class LodResourceLoaderObject : BaseResourceLoaderObject {
        public string meshPath;
        public ResourceSourceType meshType;
        public string texturesPath;
        public ResourceSourceType texturesType;
        public Func<int, Dictionary<string, LodMaterialTextureLoadParams>> materialTextureNameParams;

        private LodResource<Mesh> mesh;
        private LodResource<Texture> texture;
        /// <summary>
        /// Stays -1 until something is loaded, and goes back to -1 in UnloadResources, so the first
        /// call loads even when the wanted level is 0.
        /// </summary>
        private int lod = -1;
        private int loading;

        public override bool IsReady {
            get { return mesh != null && texture != null && loading == 0; }
        }

        public override void LoadResources() {
            int wanted = BodyLOD();
            // A call during a load is ignored, not queued, so a level change waits for the next
            // LoadResources.
            if (wanted == lod || loading > 0)
                return;
            lod = wanted;
            // One each for the mesh and the main texture; every extra slot adds one below, and
            // each callback takes one off in Loaded.
            loading = 2;
            LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(meshPath, lod, m => { mesh = m; Loaded(); }, meshType);
            LodResourceLoader.MainLoader.EnqueueLoadTextureAsync(texturesPath, lod, t => { texture = t; Loaded(); }, texturesType);
            if (materialTextureNameParams != null) {
                foreach (KeyValuePair<string, LodMaterialTextureLoadParams> slot in materialTextureNameParams(lod)) {
                    string name = slot.Key;
                    loading++;
                    // Slot textures are named by CustomFullName alone, not by texturesPath plus
                    // level; a null result still calls Loaded so the count reaches zero.
                    LodResourceLoader.MainLoader.EnqueueLoadTextureAsyncWithParams(texturesType, new LodTextureLoadParams { CustomFullName = slot.Value.CustomFullName }, t => {
                        MeshRenderer renderer = GetComponent<MeshRenderer>();
                        if (t != null && renderer != null && renderer.sharedMaterial != null)
                            renderer.sharedMaterial.SetTexture("_" + name, t.Asset);
                        Loaded();
                    });
                }
            }
        }

        private void Loaded() {
            // With one extra slot, loading starts at 3: the first two callbacks leave 2 and 1 and
            // return, and only the third assigns the assets.
            if (--loading > 0)
                return;
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && mesh != null)
                filter.mesh = mesh.Asset;
            MeshRenderer renderer = GetComponent<MeshRenderer>();
            if (renderer != null && renderer.sharedMaterial != null && texture != null)
                renderer.sharedMaterial.mainTexture = texture.Asset;
            // If the mesh or main texture came back null, whatever did load is assigned, but
            // IsReady stays false and LoadingComplete is not raised.
            if (IsReady)
                Complete(lod);
        }

        public override void UnloadResources() {
            mesh = null;
            texture = null;
            lod = -1;
        }
    }

    // Loads the prefab sourcePath (+ the level of detail NeededLOD gives, when set) and puts an
    // instance of it under this object as lodGameObject.
    public class PrefabResourceLoaderObject : BaseResourceLoaderObject {
        public string sourcePath;
        public ResourceSourceType sourceType;
        public Func<int> NeededLOD;
        public GameObject lodGameObject;

        private int lod = -1;
        private bool loading;

        public override bool IsReady {
            get { return lodGameObject != null && !loading; }
        }

        public override void LoadResources() {
            int wanted = NeededLOD != null ? NeededLOD() : 0;
            if ((wanted == lod && lodGameObject != null) || loading)
                return;
            loading = true;
            int? pathLod = NeededLOD != null ? (int?)wanted : null;
            LodResourceLoader.MainLoader.EnqueueLoadGameObjectAsync(sourcePath, pathLod, prefab => {
                // Cleared before the null check so the next call can retry a failed load; lod
                // keeps its old value.
                loading = false;
                if (prefab == null)
                    return;
                if (lodGameObject != null)
                    Destroy(lodGameObject);
                lod = wanted;
                lodGameObject = (GameObject)Instantiate(prefab.Asset);
                lodGameObject.transform.SetParent(transform, false);
                Complete(lod);
            }, sourceType);
        }

        public override void UnloadResources() {
            if (lodGameObject != null)
                Destroy(lodGameObject);
            lodGameObject = null;
            lod = -1;
        }
    }
}
