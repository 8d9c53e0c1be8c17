/*
 * Shows a prominence effect from a loaded prefab whose ProManager component carries the color and
 * material. After loading, the prefab is parented under this surface, given its layer and set to
 * an item scale of 0.1. Before each render of the main surface, its vertical screen size sets a
 * distance fade and decides whether the effect should be active. Update then applies that flag and
 * pushes the color scaled by an alpha that Show and Hide animate over animationTime.
 */
using Evrerel.MathLib;
using Evrerel.Pro;
using UnityEngine;

namespace Evrerel.Sky
{
    public class ProminencesSurface : BaseSurface
    {
        private ProManager pro;
        private readonly AnimatedFloat alphaAnim = new AnimatedFloat();
        float animationTime = 0.30f;
        public int RenderQueueOffset;
        public PrefabResourceLoaderObject prefabLoader;
        bool prominenceShouldBeActive;

        protected override void ConfigureLoader()
        {
            // Plain assignment, not +=, so it replaces any handler already set on the loader.
            prefabLoader.LoadingComplete = LoadingComplete;
        }
        protected void LoadingComplete(int lod)
        {
            prefabLoader.lodGameObject.transform.parent = transform;
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            pro = prefabLoader.lodGameObject.GetComponent<ProManager>();
            pro.ItemsScale = 0.1f;
            UpdateTransformation();
            UpdateMaterial();
        }

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            // Alpha starts at 1 immediately, with zero animation time.
            alphaAnim.StartAnimation(1.0f, 1.0f, Curve.NonLinear, 0.0f);
        }

        void OnEnable()
        {
            // Subscription happens only if baseBody is already set when the component is enabled.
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

        void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            if (!prefabLoader.IsReady)
            {
                return;
            }
            float max = 0.45f;
            float min = 0.10f;

            // InverseLerp clamps to the range 0 to 1. A screen size of 0.10 or less gives 0, which
            // deactivates the effect; 0.275 gives 0.5; 0.45 or more gives 1.
            float a = Mathf.InverseLerp(min, max, obj.verticalScreenSize);
            prominenceShouldBeActive = !Helper.Zero(a);
            
            prominenceShouldBeActive = !Helper.Zero(a);
            pro.material.SetFloat("_DistanceFade", a);

        }

        protected override void Update()
        {
            base.Update();
            if (prefabLoader.IsReady)
            {
                // Applies the flag from the latest will-render callback and calls SetActive only
                // when the state actually changes.
                if (pro.gameObject.activeSelf != prominenceShouldBeActive)
                {
                    pro.gameObject.SetActive(prominenceShouldBeActive);
                }
                UpdateMaterial();
            }
        }


        public override void LoadResources()
        {
            prefabLoader.LoadResources();
        }

        public override void UnloadResources()
        {
            prefabLoader.UnloadResources();
        }

        protected override void UpdateTransformation()
        {
        }
        public override void UpdateFadeColor(Color color)
        {
            pro.material.SetColor("_FadeColor", color);
        }

        protected override void UpdateMaterial()
        {
            Color color = mainColor;
            // Multiplies all four channels, so a half-finished fade halves RGB as well as alpha.
            // The fade advances only while Update runs with the prefab ready.
            color *= alphaAnim.Update(Time.deltaTime);
            pro.color = color;
            Helper.SetKeywords(pro.material, keywordsOn, keywordsOff);
        }

        private void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            if (pro != null)
            {
                // Sort positions are ten queue slots apart. For example, an offset of 3 at order 5
                // gives 2053.
                int order = 2000 + RenderQueueOffset + (info.order * 10);
                pro.material.renderQueue = order;
            }
        }

       
        public override bool IsReady { get { return prefabLoader.IsReady; } }
        
        
        protected override void Show()
        {
            if (gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnShowDone();
                return;
            }

            gameObject.SetActive(true);
            alphaAnim.StartAnimation(1.0f, alphaAnim.Current, Curve.NonLinear, animationTime);
            alphaAnim.OnFinish = () =>
            {
                OnShowDone();
            };

            
        }
        protected override void Hide()
        {
            if (!gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnHideDone();
                return;
            }
            // Hide does not deactivate the GameObject itself; it fades alpha to 0 and then calls
            // OnHideDone.
            alphaAnim.StartAnimation(0.0f, alphaAnim.Current, Curve.NonLinear, animationTime);
            alphaAnim.OnFinish = OnHideDone;
        }



    }
}
