/*
 * Draws a textured quad around a body that turns to face the camera and fades its alpha in and out
 * on show and hide. While enabled it listens to the body's will-render event, which turns the quad
 * toward the camera and sets the fake-distance keyword, and to its transparent-sort event, which
 * sets the render queue. Each instance creates its own material on first enable, but the quad mesh
 * is static and shared by every instance once built. Every Update writes color × opacity ×
 * animated alpha into the material, and Show/Hide run a 0.3 s alpha animation before reporting
 * completion.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.UnityLib;

namespace Evrerel.Sky
{
	public class HaloSurface : BaseSurface
	{
        public Texture texture;
        /// <summary>
        /// Half the quad's side: with 2 the quad spans from -2 to +2 on local x and y.
        /// </summary>
        float Radius = 2;
        /// <summary>
        /// Static, so the first instance to be enabled builds it and all later instances reuse it.
        /// </summary>
        private static Mesh planeMesh;
        private Material planesMaterial;
        private AnimatedFloat alphaAnim = new AnimatedFloat();
        public Color color;

        float animationTime = 0.3f;

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            // Goes to alpha 1 at once (zero duration): a main surface is added active, and Show
            // then reports it shown without a fade.
            alphaAnim.StartAnimation(1f, 0f, Curve.NonLinear, 0f);
        }
        private void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            if (baseBody.bodyObject != null && baseBody.bodyObject.UseFakeDistance)
            {
                var maxAngle = 0.015f;
                // The shader gets the ratio 0.015 / apparent size, so a body at 0.005 of the
                // screen height gets 3; at 0.015 or larger the keyword is turned off.
                if (obj.verticalScreenSize < maxAngle)
                {
                    EnableKeyword("FAKE_DISTANCE");
                    planesMaterial.SetFloat("_FakeDistance", maxAngle / obj.verticalScreenSize);
                }
                else
                {
                    DisableKeyword("FAKE_DISTANCE");
                }
                // EnableKeyword/DisableKeyword only record the change in keywordsOn/keywordsOff;
                // this call applies those lists to the material.
                Helper.SetKeywords(planesMaterial, keywordsOn, keywordsOff);
            }
            // LookAt aims local +z at the camera, and the quad lies in the local xy plane, so its
            // face points at the viewer.
            transform.LookAt(obj.worldCameraPosition);
        }

		void OnEnable()
		{
			// If baseBody is still null at enable time, no handlers are attached and nothing is
			// removed on disable.
			if (baseBody != null)
			{
                baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;
			}

            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }

            // The material is kept across disable/enable cycles and destroyed only in OnDestroy.
            if (planesMaterial == null)
            {
                planesMaterial = Helper.CreateTempMaterial("Evrerel/Halo");
                planesMaterial.SetTexture("_MainTex", texture);
                Helper.GetOrAddComponent<MeshRenderer>(gameObject).sharedMaterial = planesMaterial;
            }

            if (planeMesh == null)
            {
                CreateMesh();
            }
            Helper.GetOrAddComponent<MeshFilter>(gameObject).sharedMesh = planeMesh;

            // Must come after the material exists, because UpdateMaterial writes to it without a
            // null check.
            UpdateMaterial();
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

		void OnDestroy()
		{
			Helper.Destroy(planesMaterial);
		}

		void CreateMesh()
		{
            planeMesh = new Mesh();

            ProceduralMesh.Clear();

            var right = Radius * Vector3.right;
            var up = Radius * Vector3.up;
            var forward = Vector3.forward;  
            // Vertices go top-left, top-right, bottom-left, bottom-right, and the four UVs below
            // follow the same order, so texture v = 1 is at the top.
            ProceduralMesh.PushPosition(-right + up);
            ProceduralMesh.PushPosition(right + up);
            ProceduralMesh.PushPosition(-right - up);
            ProceduralMesh.PushPosition(right - up);

            ProceduralMesh.PushCoord1(new Vector2(0, 1));
            ProceduralMesh.PushCoord1(new Vector2(1, 1));
            ProceduralMesh.PushCoord1(new Vector2(0, 0));
            ProceduralMesh.PushCoord1(new Vector2(1, 0));

            ProceduralMesh.SplitQuads(HideFlags.DontSave);

            planeMesh = ProceduralMesh.Pop();

            ProceduralMesh.Discard();

            // Bounds are recomputed so culling uses the quad's full ±Radius extent.
            planeMesh.RecalculateBounds();
		}
	
		protected override void Update()
		{
            base.Update();
            UpdateMaterial();
		}

        protected override void UpdateMaterial()
        {
            var c = color;
            // Multiplying a Color scales all four channels, so opacity 0.5 and animated alpha 0.5
            // give a quarter of every channel, not only alpha.
            c *= opacity;
            // Update advances the fade by the frame time and returns the current alpha.
            c *= alphaAnim.Update(Time.deltaTime);
            planesMaterial.SetColor("_Color", c);
            planesMaterial.SetVector("_WorldPosition", transform.position);
            Helper.SetKeywords(planesMaterial, keywordsOn, keywordsOff);
        }

        private void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            // Queue is 1999 + order × 10, so order 3 gives 2029, one slot ahead of the 2000 +
            // order × 10 used by the star surface with no offset.
            int queue = 2000 - 1 + info.order * 10;
            planesMaterial.renderQueue = queue;
        }

        /// <summary>
        /// There are no resources to load, so the halo is ready at once.
        /// </summary>
        public override bool IsReady { get { return true; } }

        protected override void UpdateTransformation()
        {
        }

        public override void UpdateFadeColor(Color color)
        {
            planesMaterial.SetColor("_FadeColor", color);
        }

        protected override void Show()
        {
            // Already visible and not fading, so completion is reported at once.
            if (gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnShowDone();
                return;
            }

            gameObject.SetActive(true);

            // The fade starts from the current alpha, so a hide cut short turns back without a
            // jump, and assigning OnFinish replaces any earlier completion callback.
            alphaAnim.StartAnimation(1, alphaAnim.Current, Curve.NonLinear, animationTime);
            alphaAnim.OnFinish = () => { OnShowDone(); };
        }

        protected override void Hide()
        {
            if (!gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnHideDone();
                return;
            }

            // The object stays active here; only the alpha goes to zero before OnHideDone is
            // called.
            alphaAnim.StartAnimation(0, alphaAnim.Current, Curve.NonLinear, animationTime);
            alphaAnim.OnFinish = () => { OnHideDone(); };
        }
    }
}
