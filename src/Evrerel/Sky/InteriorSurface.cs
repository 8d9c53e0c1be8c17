/*
 * Opens an object's interior by turning one part (o2) about its local Y axis and switching the
 * stencil test on the body's shared materials. LoadResources asynchronously fetches two meshes and
 * one texture named after the solar object's tag; each arrival increments countLoaded, and IsReady
 * turns true at three. UnloadResources resets the count and bumps a generation number, so
 * callbacks that arrive late are dropped. Show and Hide animate o2 toward angle or back to zero,
 * Update applies the rotation every frame, and while shown each material update sets stencil Equal
 * plus opacity; closing completes by setting NotEqual.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.SolarWalk;

namespace Evrerel.Sky
{
    public class InteriorSurface : BaseSurface
    {
        public GameObject o1;
        public GameObject o2;
        /// <summary>
        /// Degrees about local Y that o2 turns to when shown.
        /// </summary>
        public float angle = 100f;
        public float animationTime = 2;

        protected LodResource<Mesh> mesh1;
        protected LodResource<Mesh> mesh2;
        protected LodResource<Texture> tex1;
        protected LodResource<Texture> tex2;
        bool shown;

        Renderer o1Renderer;
        Renderer o2Renderer;

        AnimatedQuaternion rotAnim = new AnimatedQuaternion();
        /// <summary>
        /// -1 means no load is running; 0 to 3 counts the assets received, and 3 makes IsReady
        /// true.
        /// </summary>
        private int countLoaded = -1;
        /// <summary>
        /// Captured by each load's callbacks and incremented by UnloadResources, so a callback from
        /// an older load sees a different value and returns.
        /// </summary>
        private int loadGeneration;
        static Action<Material> atu = null;


        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            o1Renderer = o1.GetComponent<Renderer>();
            o2Renderer = o2.GetComponent<Renderer>();
        }

        public Vector2 LocalPointToScreenCentered(Vector3 w)
        {
            // Maps the local point into world space from the body's position, this transform's
            // rotation and lossy scale, then into centered screen coordinates relative to the
            // viewer's position, rotation and Tan.
            var wd = MathEx.TransformPoint(w, baseBody.bodyObject.Position, transform.rotation, transform.lossyScale);
            var p = MathEx.WorldToScreenCenteredPoint(wd - SkyCoreBase.Viewer.Position, SkyCoreBase.Viewer.Rotation, SkyCoreBase.Viewer.Tan);
            return (Vector3)p;
        }

        public Vector3D TransformPoint(Vector3 w)
        {
            return MathEx.TransformPoint(w, baseBody.bodyObject.Position, transform.rotation, transform.lossyScale);
        }

        public Vector3D InverseTransformPoint(Vector3 w)
        {
            return MathEx.InverseTransformPoint(w, baseBody.bodyObject.Position, transform.rotation, transform.lossyScale);
        }


        protected override void Show()
        {
            // Already open and not animating, so completion is reported at once.
            if (gameObject.activeSelf && !rotAnim.Processing)
			{
                OnShowDone();
                return;
			}

            gameObject.SetActive(true);

            // Set before UpdateMaterial below, so the Equal stencil test and opacity apply on the
            // first frame of opening.
            shown = true;

            // The animation starts from o2's current rotation, so reversing a half-closed door
            // continues from where it is.
            rotAnim.StartAnimation(Quaternion.Euler(0, angle, 0), o2.transform.localRotation, Curve.NonLinear, animationTime);
            rotAnim.OnFinish = () => { OnShowDone(); };

            UpdateTransformation();
            UpdateMaterial();
        }

        protected override void Hide()
        {
            if (!gameObject.activeSelf && !rotAnim.Processing)
            {
                FinishHide();
                return;
            }

            // With shown false, UpdateMaterial stops writing; the stencil stays Equal during the
            // closing animation and switches to NotEqual only in FinishHide.
            shown = false;

            rotAnim.StartAnimation(Quaternion.Euler(0, 0, 0), o2.transform.localRotation, Curve.NonLinear, animationTime);
            rotAnim.OnFinish = () => { FinishHide(); };
        }

        void FinishHide()
        {
            OnHideDone();
            // Runs after OnHideDone and covers every material reached under the body's transform,
            // not just this surface's.
            baseBody.transform.UpdateSharedMaterialRecursively(x => x.SetInt("_StencilInteriorComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual));
        }

        protected override void UpdateMaterial()
        {
            if (shown)
            {
                baseBody.transform.UpdateSharedMaterialRecursively(x => 
                {
                    x.SetInt("_StencilInteriorComp", (int)UnityEngine.Rendering.CompareFunction.Equal);
                    x.SetFloat("_Opacity", opacity);
                });
            }
        }

        protected override void Update()
        {
            base.Update();

            // o2 gets the animated rotation every frame, whether or not an animation is running.
            o2.transform.localRotation = rotAnim.Update(Time.deltaTime);

            UpdateMaterial();
        }

        public override bool IsReady { get { return countLoaded == 3; } }

        public override void LoadResources()
        {
            // Only the first call after construction or UnloadResources starts loading; later
            // calls do nothing until unload resets the count to -1.
            if (countLoaded < 0)
			{
                countLoaded = 0;
                var generation = loadGeneration;

                var pathPrefix = PathManager.InteriorSurfacePathPrefix();

                var souceType = PathManager.UseStreamingAssets ? ResourceSourceType.StreamingAssetsResources : ResourceSourceType.PersistentResources;

                Action<LodResource<Mesh>> callback = (meshRes) =>
				{
                    // A callback arriving after UnloadResources sees a changed generation and is
                    // ignored, so late loads cannot raise the count.
                    if (countLoaded < 0 || generation != loadGeneration || meshRes == null) return;

                    mesh1 = meshRes;
                    o1.GetComponent<MeshFilter>().mesh = meshRes.Asset;
                    ++countLoaded;
				};
                // Loads Interiors/<tag>0 under the prefix; if the request is already completed
                // when returned, the callback is run here directly.
                var w1 = LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(System.IO.Path.Combine(pathPrefix, System.IO.Path.Combine("Interiors", solarObject.tag + "0")), null, callback, souceType);
                if (w1.IsCompleted)
                    callback(w1.LoadedResource);

                // A new lambda for the second mesh; the first one was already handed to the first
                // request.
                callback = (meshRes) =>
				{
                    if (countLoaded < 0 || generation != loadGeneration || meshRes == null) return;

                    mesh2 = meshRes;
                    o2.GetComponent<MeshFilter>().mesh = meshRes.Asset;
                    ++countLoaded;
				};
                var w2 = LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(System.IO.Path.Combine(pathPrefix, System.IO.Path.Combine("Interiors", solarObject.tag + "1")), null, callback, souceType);
                if (w2.IsCompleted)
                    callback(w2.LoadedResource);

                Action<LodResource<Texture>> textCallback = (textureRes) =>
                {
                    if (countLoaded < 0 || generation != loadGeneration || textureRes == null) return;

                    tex1 = textureRes;
                    // The texture goes into material slot 1 of both renderers and into slot 2 of
                    // o1 when that slot exists, and counts as one of the three loads.
                    o1Renderer.materials[1].mainTexture = textureRes.Asset;
                    o2Renderer.materials[1].mainTexture = textureRes.Asset;
                    if (o1Renderer.materials.Length > 2)
                    {
                        o1Renderer.materials[2].mainTexture = textureRes.Asset;
                    }
                    ++countLoaded;
                };
                var w3 = LodResourceLoader.MainLoader.LoadTextureAsync(System.IO.Path.Combine(pathPrefix, System.IO.Path.Combine("Interiors/Textures", solarObject.tag)), null, textCallback, souceType);
                if (w3.IsCompleted)
                    textCallback(w3.LoadedResource);
			}
        }

        public override void UnloadResources()
        {
            // Resetting to -1 both marks the surface not ready and lets the next LoadResources
            // start over.
            countLoaded = -1;
            ++loadGeneration;
            mesh1 = null;
            mesh2 = null;
            tex1 = null;
            tex2 = null;
        }

        public override void UpdateTransformation(Matrix4x4 mvp)
        {
        }

        protected override void UpdateTransformation()
        {
        }
    }
}
