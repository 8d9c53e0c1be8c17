/*
 * Renders a star surface whose mesh and material come from the base loading class. While enabled
 * it listens to the body's will-render event, which sets the fake-distance keyword, and to its
 * sort event, which sets the render queue. After loading it writes the fixed power and colors;
 * each UpdateMaterial writes density scaled by opacity and a time-based animation phase. Its own
 * OnWillRenderObject measures the star's apparent size and raises the will-render event it listens
 * to.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.UnityLib;

namespace Evrerel.Sky
{
    public class NewStarSurface : BaseLoadingSurface
    {
        public float Power = 3;
        public float Density = 10;
        public float AnimationSpeed = 10f;
        public Vector3 detailColor;
        public Vector3 detail2Color;
        public Vector3 activityColor;
        /// <summary>
        /// Added to the render queue; with 0 the star uses 2000 + order × 10.
        /// </summary>
        public int RenderQueueOffset;
        private BaseBody.WillRenderInfo info = new BaseBody.WillRenderInfo();


        private void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            if (baseBody.bodyObject != null && baseBody.bodyObject.UseFakeDistance)
            {
                var maxAngle = 0.015f;
                // Writes go to the shared material, so every renderer using it sees them.
                var m = meshRenderer.sharedMaterial;
                if (obj.verticalScreenSize < maxAngle)
                {
                    EnableKeyword("FAKE_DISTANCE");
                    m.SetFloat("_FakeDistance", maxAngle / obj.verticalScreenSize);
                }
                else
                {
                    DisableKeyword("FAKE_DISTANCE");
                }
                Helper.SetKeywords(m, keywordsOn, keywordsOff);
            }
        }

        void OnEnable()
        {
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;
            }

            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }
        }
        void OnDisable()
        {
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender -= OnMainSurfaceWillRender;
            }

            if (baseBody != null)
            {
                baseBody.eventTransparentSort -= OnTransparentSorted;
            }
        }
        protected LodResourceLoaderObject lodLoader
        {
            get
            {
                // Null when the loader is not a LodResourceLoaderObject.
                return loader as LodResourceLoaderObject;
            }
        }


        protected override void LoadingComplete(int lod)
        {
            base.LoadingComplete(lod);
            UpdateColors();
        }

        public void UpdateColors()
        {
            // Skipped when no material is assigned yet; LoadingComplete calls this again after a
            // load.
            if (meshRenderer != null && meshRenderer.sharedMaterial != null)
            {
                var m = meshRenderer.sharedMaterial;
                m.SetFloat("_Power", Power);
                m.SetVector("_DetailColor", detailColor);
                m.SetVector("_Detail2Color", detail2Color);
                m.SetVector("_ActivityColor", activityColor);
            }
        }

        protected override void UpdateMaterial()
        {
            var m = meshRenderer.sharedMaterial;
            // Scaling density by opacity makes the star fade with the surface.
            m.SetFloat("_Density", Density  * opacity);
            // A sawtooth in [0, 0.5) that repeats every 0.5 × AnimationSpeed seconds, so 5 s with
            // the default 10.
            var animPhase = Mathf.Repeat(Time.time / AnimationSpeed, 0.5f);
            // Components are phase, phase + 0.5, and PingPong(2·phase + 1, 1) = 1 - 2·phase; phase
            // 0.25 gives (0.25, 0.75, 0.5).
            Vector3 animPhase3 = new Vector3(animPhase, animPhase + 0.5f, Mathf.PingPong((animPhase + 0.5f) * 2f, 1));
            m.SetVector("_AnimPhase", animPhase3);
            Helper.SetKeywords(m, keywordsOn, keywordsOff);
        }
        private void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            var m = meshRenderer.sharedMaterial;
            // E.g. order 3 with offset 0 gives 2030.
            int queue = 2000 + RenderQueueOffset + info.order * 10;
            m.renderQueue = queue;
        }

        protected virtual void OnWillRenderObject()
        {
            if (Camera.current == null)
            {
                return;
            }

            var c = Camera.current;
            var cameraPos = transform.InverseTransformPoint(c.transform.position);
            var dist = cameraPos.magnitude;
            float cameraTan = Mathf.Tan(c.fieldOfView / 2f * Mathf.Deg2Rad);
            var armaSize = 1 / dist;
            // Same apparent-size measure as the solid surface: 1/dist over tan(fov/2).
            var screenSize = armaSize / cameraTan;
            info.cameraId = c.GetInstanceID();
            info.localCameraPosition = cameraPos;
            info.worldCameraPosition = c.transform.position;
            info.localDistance = dist;
            info.cameraTan = cameraTan;
            info.verticalScreenSize = screenSize;
            baseBody.RaiseMainSurfaceWillRender(info);
        }
    }
}
