/*
 * Drives a loaded aurora prefab. When the loader completes, the prefab object is parented under
 * this one and given its layer. After that, every material in the prefab receives an opacity built
 * from the base colour's alpha, a screen-size fade and a show/hide animation value. The body's
 * will-render callback computes the fade and whether the prefab object should be active, and
 * Update applies that state and advances the animation.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class AuroraSurface : BaseSurface
	{
		public PrefabResourceLoaderObject prefabLoader;

		private bool lodGameObjectShouldBeActive;
		private AnimatedFloat alphaAnim = new AnimatedFloat();
		private float sizeFade = 1f;
		private float animationTime = 0.3f;
		
		public AuroraSurface()
		{
		}

		
		private void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
		{
			if (prefabLoader.IsReady)
			{
				Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x =>
				{
					// Queue 3003 plus ten slots per sort order, so order 2 gives 3023.
					x.renderQueue = 3003 + info.order * 10;
				});
			}
		}

		protected override void ConfigureLoader()
		{
			prefabLoader.LoadingComplete = LoadingComplete;
		}

		protected void LoadingComplete(int lod)
		{
			prefabLoader.lodGameObject.transform.parent = transform;
			prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);

			UpdateTransformation();
			UpdateMaterial();
		}

		public override void Init(BaseBody bb)
		{
			base.Init(bb);
			// A zero-length animation, so alphaAnim starts fully visible before any Show call.
			alphaAnim.StartAnimation(1f, 1f, Curve.NonLinear, 0f);
		}

		private void OnEnable()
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

		private void OnDisable()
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

		private void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
		{
			if (!prefabLoader.IsReady)
			{
				return;
			}

			float max = 0.45f, minimum = 0.1f;
			// Ramps from 0 at a vertical screen size of 0.1 to 1 at 0.45; a zero fade deactivates
			// the prefab object at the next Update.
			float fade = Mathf.InverseLerp(minimum, max, obj.verticalScreenSize);

			lodGameObjectShouldBeActive = !Helper.Zero(fade);
			sizeFade = fade;

			// Size-based opacity, combined with the show/hide animation value.
			Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => x.SetFloat("_Opacity", mainColor.a * fade * alphaAnim.Current));
		}

		protected override void Update()
		{
			base.Update();

			UpdateMaterial();

			if (prefabLoader.lodGameObject != null)
			{
				if (prefabLoader.lodGameObject.activeSelf != lodGameObjectShouldBeActive)
				{
					prefabLoader.lodGameObject.SetActive(lodGameObjectShouldBeActive);
				}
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

		// Color FadeColor
		public override void UpdateFadeColor(Color color)
		{
		}

		protected override void UpdateMaterial()
		{
			if (prefabLoader.IsReady)
			{
				// UpdateMaterial runs from Update, so the animation advances once per frame here;
				// the will-render callback only reads Current.
				float t = alphaAnim.Update(Time.deltaTime);

				Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => x.SetFloat("_Opacity", mainColor.a * t * sizeFade));
			}
		}

		public override bool IsReady => true;

		protected override void Show()
		{
			if (gameObject.activeSelf && !alphaAnim.Processing)
			{
				OnShowDone();
				return;
			}
			gameObject.SetActive(true);
			// Starting from the current value lets a Show issued during a running Hide fade back
			// up without a jump.
			alphaAnim.StartAnimation(1f, alphaAnim.Current, Curve.NonLinear, animationTime);
			alphaAnim.OnFinish = () => OnShowDone();
		}

		protected override void Hide()
		{
			if (!gameObject.activeSelf && !alphaAnim.Processing)
			{
				OnHideDone();
				return;
			}
			alphaAnim.StartAnimation(0f, alphaAnim.Current, Curve.NonLinear, animationTime);
			alphaAnim.OnFinish = OnHideDone;
		}
	}
}
