/*
 * Renders a star corona as randomly oriented textured quads that share one static mesh. Their
 * texture is redrawn on every material update by rendering ringMesh with the generator material
 * into a temporary render texture. OnEnable subscribes to the body's will-render and
 * transparent-sort events, creates both materials, builds the mesh if needed and attaches renderer
 * and filter. OnDisable unsubscribes and returns the render texture, which RenderCorona takes
 * again when it finds it null. Show and Hide fade alphaAnim over animationTime and report
 * completion through OnShowDone and OnHideDone.
 */
using System;
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;
using Evrerel.UnityLib;


namespace Evrerel.Sky
{
    public class CoronaSurface : BaseSurface
    {
        /// <summary>
        /// Static, so all CoronaSurface instances share the mesh built by whichever first finds it
        /// null; later instances' Seed and Radius do not change it.
        /// </summary>
        static Mesh planeMesh;

        Material planesMaterial;

        /// <summary>
        /// CreateMesh overwrites this with 20 or 10 depending on
        /// FeatureAvailability.SupportHIEarth.
        /// </summary>
        public int PlaneCount = 8;

        public float Radius = 1.0f;

        /// <summary>
        /// Seeds the random plane rotations in CreateMesh, so the same seed reproduces the same
        /// layout.
        /// </summary>
        [Seed]
        public int Seed;

        public Mesh ringMesh;

        public Texture noiseTexture;

        public Texture maskTexture;

        /// <summary>
        /// Temporary texture owned by this component: taken in RenderCorona when null, given back
        /// in OnDisable.
        /// </summary>
        public RenderTexture coronaTexture;

        Material coronaMaterial;

        public float FadePower = 2.0f;

        public float ClipPower = 2.0f;

        // step 1 (initialization)
        // The object initializes with reference to parent's base body. You can
        // use this function for setting up references.
        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            alphaAnim.StartAnimation(1, 0, Curve.NonLinear, 0);
        }

        AnimatedFloat alphaAnim = new AnimatedFloat();

        float animationTime = 0.3f;


        /// <summary>
        /// Only for bodies using fake distance: when the body covers less than 1.5% of screen
        /// height, the shader gets threshold / size as _FakeDistance, e.g. size 0.005 gives 3.
        /// Keywords are then applied to the planes material.
        /// </summary>
        void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            if (baseBody.bodyObject != null && baseBody.bodyObject.UseFakeDistance)
            {
                float threshold = 0.015f;

                if (obj.verticalScreenSize < threshold)
                {
                    EnableKeyword("FAKE_DISTANCE");
                    planesMaterial.SetFloat("_FakeDistance", threshold / obj.verticalScreenSize);
                }
                else
                    DisableKeyword("FAKE_DISTANCE");

                Helper.SetKeywords(planesMaterial, keywordsOn, keywordsOff);
            }
        }


        void OnEnable()
        {
            // Subscriptions happen only if baseBody was already set by Init when the component is
            // enabled.
            if (baseBody != null)
                baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;

            if (baseBody != null)
                baseBody.eventTransparentSort += OnTransparentSorted;

            if (planesMaterial == null)
                planesMaterial = Helper.CreateTempMaterial("Evrerel/CoronaPlanes");

            if (coronaMaterial == null)
            {
                coronaMaterial = Helper.CreateTempMaterial("Evrerel/CoronaGenerator");
                coronaMaterial.SetTexture("_MainTex", noiseTexture);
                coronaMaterial.SetTexture("_MaskTex", maskTexture);

                // The renderer gets the planes material only in the branch that first creates
                // coronaMaterial.
                Helper.GetOrAddComponent<MeshRenderer>(gameObject).sharedMaterial = planesMaterial;
            }

            // Built once for all instances, since planeMesh is static.
            if (planeMesh == null)
                CreateMesh();

            Helper.GetOrAddComponent<MeshFilter>(gameObject).sharedMesh = planeMesh;

            UpdateMaterial();
        }


        void OnDisable()
        {
            if (baseBody != null)
                baseBody.eventMainSurfaceWillRender -= OnMainSurfaceWillRender;

            if (baseBody != null)
                baseBody.eventTransparentSort -= OnTransparentSorted;

            // Frees the pooled texture while disabled; RenderCorona requests a new one when it
            // finds null.
            if (coronaTexture != null)
            {
                RenderTexture.ReleaseTemporary(coronaTexture);
                coronaTexture = null;
            }
        }


        void OnDestroy()
        {
            // Frees only the two materials; the render texture is returned in OnDisable.
            Helper.Destroy(coronaMaterial);
            Helper.Destroy(planesMaterial);
        }


        /// <summary>
        /// Each plane is a square of side 2·Radius centred on the origin, turned by a seeded
        /// uniform random rotation, with its normal along the rotated forward axis and UV corners 0
        /// to 1. Four vertices per plane go into ProceduralMesh. SplitQuads then builds triangles
        /// before Pop returns the finished mesh.
        /// </summary>
        void CreateMesh()
        {
            if (FeatureAvailability.SupportHIEarth)
                PlaneCount = 20;
            else
                PlaneCount = 10;

                planeMesh = new Mesh();
                ProceduralMesh.Clear();

                Helper.BeginRandomSeed(Seed);
                for (int i = 0; i < PlaneCount; ++i)
                {
                    Quaternion rot = UnityEngine.Random.rotationUniform;
                    // The two in-plane half-axes are Radius times the rotated right and up axes.
                    Vector3 upVector = rot * (Radius * Vector3.right);
                    Vector3 rightVector = rot * (Radius * Vector3.up);
                    Vector3 zVector = rot * Vector3.forward;

                    ProceduralMesh.PushPosition(-upVector + rightVector);
                    ProceduralMesh.PushPosition(+upVector + rightVector);
                    ProceduralMesh.PushPosition(-upVector - rightVector);
                    ProceduralMesh.PushPosition(+upVector - rightVector);

                    ProceduralMesh.PushNormal(zVector);
                    ProceduralMesh.PushNormal(zVector);
                    ProceduralMesh.PushNormal(zVector);
                    ProceduralMesh.PushNormal(zVector);

                    ProceduralMesh.PushCoord1(new Vector2(0, 1));
                    ProceduralMesh.PushCoord1(new Vector2(1, 1));
                    ProceduralMesh.PushCoord1(new Vector2(0, 0));
                    ProceduralMesh.PushCoord1(new Vector2(1, 0));
                }

            // Turns every four pushed vertices into one quad's triangles.
            ProceduralMesh.SplitQuads(HideFlags.DontSave);

            planeMesh = ProceduralMesh.Pop();
            ProceduralMesh.Discard(true);
            // Recomputed so culling sees the full extent of all planes.
            planeMesh.RecalculateBounds();
        }


        /// <summary>
        /// Draws ringMesh into coronaTexture under an orthographic 0..1 projection, then restores
        /// the previous render target. The texture uses half-float format when the resolution is
        /// 512 or more, default otherwise. Once created it keeps its size until released in
        /// OnDisable.
        /// </summary>
        void RenderCorona()
        {
            coronaMaterial.color = mainColor;

            RenderTexture oldActive = RenderTexture.active;

            int res = FeatureAvailability.StarCoronaResolution;

            if (coronaTexture == null)
            {
                if (res >= 512)
                    coronaTexture = RenderTexture.GetTemporary(res, res, 0, RenderTextureFormat.ARGBHalf);
                else
                    coronaTexture = RenderTexture.GetTemporary(res, res, 0, RenderTextureFormat.Default);
            }

            RenderTexture.active = coronaTexture;

            coronaMaterial.SetPass(0);

            GL.PushMatrix();
            GL.LoadIdentity();
            GL.LoadOrtho();
            // Clears colour only, not depth, to transparent before each redraw.
            GL.Clear(false, true, Color.clear);

            // Scale 0.5 and offset 0.5 map the ring's -1..1 extent onto the 0..1 texture area.
            Graphics.DrawMeshNow(ringMesh, Matrix4x4.TRS(new Vector3(0.5f, 0.5f, 0), Quaternion.identity, new Vector3(0.5f, 0.5f, 0.5f)));

            GL.PopMatrix();

            // Restoring the previous target keeps later rendering from drawing into the corona
            // texture.
            RenderTexture.active = oldActive;

        }


        protected override void Update()
        {
            base.Update();
            UpdateMaterial();
        }


        /// <summary>
        /// Final colour is mainColor × opacity × the current alphaAnim value; the fade advances by
        /// Time.deltaTime on each call, so it progresses only while updates run.
        /// </summary>
        protected override void UpdateMaterial()
        {
            RenderCorona();

            var color = mainColor;

            color *= opacity;

            color *= alphaAnim.Update(Time.deltaTime);

            planesMaterial.SetTexture("_MainTex", coronaTexture);
            planesMaterial.SetColor("_Color", color);
            planesMaterial.SetVector("_WorldPosition", transform.position);
            planesMaterial.SetFloat("_FadePower", FadePower);
            planesMaterial.SetFloat("_ClipPower", ClipPower);

            Helper.SetKeywords(planesMaterial, keywordsOn, keywordsOff);
        }


        void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            // Ten queue slots per sort position above 2001, e.g. order 3 gives 2031.
            int order = 2001 + info.order * 10;

            // corona is rendered always behind objects
            planesMaterial.renderQueue = order;            
        }


        // step 2 
        // Every frame the program checks is the object ready for show.
        // If your object should load some resource (which might require latency),
        // you should override this property and return false while the resource is not ready.
        // Note if the object is hidden before the resource is ready, the resource will remain unused.
        public override bool IsReady
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Left empty so the base transformation step changes nothing for the corona.
        /// </summary>
        protected override void UpdateTransformation()
        {
        }

        public override void UpdateFadeColor(Color color)
        {
            planesMaterial.SetColor("_FadeColor", color);
        }
        // step 3
        // This function is called when the object is going to be active.
        // You should activate the GameObject and call OnShowDone when the animation is finished.
        protected override void Show()
        {
            // Already active and not fading: report done at once; otherwise activate and fade from
            // the current value to 1, reporting when finished.
            if (gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnShowDone();
            }
            else
            {
                gameObject.SetActive(true);

                alphaAnim.StartAnimation(1, alphaAnim.Current, Curve.NonLinear, animationTime);

                alphaAnim.OnFinish = () =>
                {
                    OnShowDone();
                };
            }
        }


        // step 4
        // This function is called when the object is going to be hidden.
        // You should call OnHideDone when the animation is finished.
        protected override void Hide()
        {
            // Already inactive and not fading: report done at once; otherwise fade to 0 and report
            // when finished.
            if (!gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnHideDone();
            }
            else
            {
                alphaAnim.StartAnimation(0, alphaAnim.Current, Curve.NonLinear, animationTime);
                alphaAnim.OnFinish = OnHideDone;
            }
        }
    }
}
