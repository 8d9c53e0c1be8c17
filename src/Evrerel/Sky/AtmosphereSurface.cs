/*
 * Renders a body's atmosphere as two layers. The outer shell uses a lookup-texture shader on this
 * object's renderer. The inner material is appended to the main surface's renderer once that
 * surface reports that loading is complete. Init bakes two 64-row gradient textures and the
 * constant scattering factors, UpdateMaterial pushes light direction, colour and keywords each
 * frame, and OnMainSurfaceWillRender sets the distance fade, horizon and camera-dependent values.
 * The outer renderer's on or off state is decided in that callback and applied in Update, and
 * IsReady turns true once the inner mesh filter has been captured.
 */
using UnityEngine;
using System;

namespace Evrerel.Sky
{
	public class AtmosphereSurface : BaseSurface
	{
		public Color Color = Color.white;
		public float Brightness = 1f;
		public Gradient LightingBrightness = new Gradient();
		public Gradient LightingColor = new Gradient();
		public float MiddlePower;

		[Range(0f, 5f)]
		public float MieSharpness = 2f;
		[Range(0f, 10f)]
		public float MieStrength = 1f;
		[Range(0f, 10f)]
		public float RayleighStrength = 0.1f;
		[Range(0f, 1f)]
		public float MiddleRatio = 0.5f;
		public float OuterPower = 3f;
		[Range(0f, 1f)]
		public float Fog;

		public float OuterMeshRadius = 1f;
		public float InnerMeshRadius = 1f;
		public Gradient DensityColor = new Gradient();
		public float DensityScale = 1f;

		private Material innerMaterial;
		private Material outerMaterial;
		private Texture2D atmosphereLut;
		private Texture2D lightingLut;
		private Vector3 lightDir;
		private MeshRenderer outerRenderer;
		private MeshRenderer innerRenderer;
		private MeshFilter outerMeshFilter;
		private MeshFilter innerMeshFilter;
		private bool outerRendererShouldBeActive;

		public float Height = 0.1f;

		public Color waveLength = new Color(0.65f, 0.57f, 0.475f, 1f);
		public float ESun = 15f;
		public float Kr = 0.0025f;
		public float Km = 0.0015f;
		public float rayleighScaleDepth = 0.25f;

		/// <summary>
		/// With the default InnerMeshRadius of 1 and Height of 0.1, the outer radius is 1.1 and
		/// MiddleRadius is 1.05.
		/// </summary>
		public float OuterRadius
		{
			get
			{
				return InnerMeshRadius + Height;
			}
		}

		public float MiddleHeight
		{
			get
			{
				return MiddleRatio * Height;
			}
		}

		public float MiddleRadius
		{
			get
			{
				return InnerMeshRadius + MiddleRatio * Height;
			}
		}

		/// <summary>
		/// Returns the reciprocal of f raised to p, so a wavelength channel of 0.65 with p = 4
		/// gives about 5.6.
		/// </summary>
		private float pow(float f, int p)
		{
			return 1f / Mathf.Pow(f, p);
		}

		public override void Init(BaseBody bb)
		{
			base.Init(bb);

			bb.eventMainSurfaceLoadingComplete += OnMainSurfaceLoadingComplete;

			transform.localScale = new Vector3(1.03f, 1.03f, 1.03f);

			// Row i samples the gradients at i/64, so the rows cover 0 to 63/64; the alpha of each
			// lighting row holds the grayscale of brightness times colour.
			lightingLut = Helper.CreateTempTexture2D(1, 64, TextureFormat.ARGB32, false, false, true);

			for (int i = 0; i < lightingLut.height; i++)
			{
				float clampedAltitude = (float)i / lightingLut.height;

				Color b = LightingBrightness.Evaluate(clampedAltitude);
				Color c = LightingColor.Evaluate(clampedAltitude);

				Color m = b * c;

				m.a = m.grayscale;

				lightingLut.SetPixel(0, i, m);
			}

			// Clamp keeps shader lookups past either end on the first or last row instead of
			// wrapping.
			lightingLut.wrapMode = TextureWrapMode.Clamp;
			lightingLut.Apply();

			atmosphereLut = Helper.CreateTempTexture2D(1, 64, TextureFormat.ARGB32, false, false, true);

			for (int i = 0; i < atmosphereLut.height; i++)
			{
				float ct = (float)i / atmosphereLut.height;

				Color color = DensityColor.Evaluate(ct);

				atmosphereLut.SetPixel(0, i, color);
			}

			atmosphereLut.wrapMode = TextureWrapMode.Clamp;
			atmosphereLut.Apply();

			innerMaterial = Helper.CreateTempMaterial("Evrerel/AtmosphereInner");
			outerMaterial = Helper.CreateTempMaterial("Evrerel/AtmosphereOuter");

			outerMaterial.SetTexture("_AtmosphereLut", atmosphereLut);
			outerMaterial.SetTexture("_LightingLut", lightingLut);
			outerMaterial.SetFloat("_AtmosphereScale", DensityScale);

			outerRenderer = GetComponent<MeshRenderer>();
			outerMeshFilter = GetComponent<MeshFilter>();
			
			outerRenderer.material = outerMaterial;

			float Kr = this.Kr;		// 0.0025f
			float Km = this.Km;		// 0.0015f
			float ESun = this.ESun;	// 15.0f;

			// These scattering factors are sent again on every will-render call that has the inner
			// mesh filter, so later edits to Kr, Km or ESun take effect there.
			float Kr_ESun = Kr * ESun;
			float Km_ESun = Km * ESun;
			float fKr4PI = Kr * 4f * Mathf.PI;
			float fKm4PI = Km * 4f * Mathf.PI;

			innerMaterial.SetColor("_InvWaveLength", new Color(pow(waveLength[0], 4), pow(waveLength[1], 4), pow(waveLength[2], 4), 1.0f));
			innerMaterial.SetFloat("_KrESun", Kr_ESun);
			innerMaterial.SetFloat("_KmESun", Km_ESun);
			innerMaterial.SetFloat("_Kr4PI", fKr4PI);
			innerMaterial.SetFloat("_Km4PI", fKm4PI);
			innerMaterial.SetFloat("_ScaleDepth", rayleighScaleDepth);

			UpdateMaterial();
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

		private void OnMainSurfaceLoadingComplete(int lod, BaseSurface s)
		{
			// Captures the main surface's mesh filter, which OnMainSurfaceWillRender and IsReady
			// depend on, and adds the inner material as an extra material on that surface's
			// renderer.
			MeshRenderer mr = s.gameObject.GetComponent<MeshRenderer>();
			innerMeshFilter = s.gameObject.GetComponent<MeshFilter>();

			Helper.AddMaterial(mr, innerMaterial);
		}

		/// <summary>
		/// roughDot maps the light-to-camera alignment from -1..1 into 0..1 to sample the
		/// brightness gradient, and the darker that sample, the more the altitude is raised.
		/// Example: an altitude of 0.2 with a gradient alpha of 0.5 becomes 0.2 + 0.5 * 0.8 = 0.6,
		/// which picks a power 60% of the way from MiddlePower to OuterPower.
		/// </summary>
		private float CalculateOuterPower(Vector3 cameraPosition, float clampedAltitude)
		{
			Vector3 directionToCamera = (cameraPosition - transform.position).normalized;

			float initialClampedAltitude = 1.0f - clampedAltitude;
			float roughDot = Vector3.Dot(lightDir, directionToCamera);
			Color colorWithLightingBaked = LightingBrightness.Evaluate(roughDot * 0.5f + 0.5f);

			clampedAltitude += (1.0f - colorWithLightingBaked.a) * initialClampedAltitude;

			return Mathf.Lerp(MiddlePower, OuterPower, clampedAltitude);
		}

		protected override void Update()
		{
			UpdateMaterial();
			// The wanted state comes from the last will-render callback; the comparison avoids
			// writing enabled every frame.
			if (outerRenderer.enabled != outerRendererShouldBeActive)
			{
				outerRenderer.enabled = outerRendererShouldBeActive;
			}
		}

		protected override void UpdateMaterial()
		{
			// Scales the world-to-local transform so the shell radius maps onto OuterMeshRadius;
			// with the defaults, 1 / 1.1 gives about 0.91.
			float scale = Helper.Divide(OuterMeshRadius, OuterRadius);
			Matrix4x4 matrix = Helper.Scaling(scale) * transform.worldToLocalMatrix;

			Color modColor = Helper.Brighten(Color, Brightness);

			// The alpha combines the base colour's alpha with the surface opacity, replacing the
			// alpha of Color.
			modColor.a = mainColor.a * opacity;

			Vector3 lightPosition = (Vector3)baseBody.bodyObject.LightPosition;

			lightDir = (Vector3)baseBody.bodyObject.LightDirection;

			// Both materials receive the light direction in this object's local space.
			Vector3 localLightDirection = transform.InverseTransformDirection(lightDir);
			outerMaterial.SetVector("_LightDir", localLightDirection);
			outerMaterial.SetVector("_LightPosition", lightPosition);
			outerMaterial.SetColor("_Color", modColor);
			outerMaterial.SetMatrix("_WorldToLocal", matrix);

			Helper.WriteMie(MieSharpness, MieStrength, outerMaterial);
			Helper.WriteRayleigh(RayleighStrength, outerMaterial);

			innerMaterial.SetVector("_LightDir", localLightDirection);
			innerMaterial.SetColor("_Color", modColor);

			Helper.SetKeywords(outerMaterial, keywordsOn, keywordsOff);
			Helper.SetKeywords(innerMaterial, keywordsOn, keywordsOff);
		}


		// Color FadeColor
		public override void UpdateFadeColor(Color color)
		{
			outerMaterial.SetColor("_FadeColor", color);
			innerMaterial.SetColor("_FadeColor", color);
		}

		private void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
		{
			// Bodies are spaced 10 queue slots apart by sort order, and the inner layer is drawn 2
			// slots after the outer one; order 3 gives 2030 for the outer layer and 2032 for the
			// inner.
			innerMaterial.renderQueue = 2002 + info.order * 10;
			outerMaterial.renderQueue = 2000 + info.order * 10;
		}

		private int GetLODByVerticalScreenSize(float ss)
		{
			if (ss < 0.2)
				return 0;
			if (ss < 0.3)
				return 1;
			if (ss < 0.5)
				return 2;
			return 3;
		}

		private void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
		{
			// The camera's altitude within the upper band between MiddleRadius and OuterRadius,
			// clamped to 0..1.
			float height = Mathf.InverseLerp(MiddleRadius, OuterRadius, obj.localDistance);

			float tangentLength = 0f, viewRayTangentLength = 0f;
			float dir = Helper.Divide(InnerMeshRadius, OuterRadius);
			float camera = Helper.Divide(obj.localDistance, OuterRadius);

			float max = 0.45f, minimum = 0.1f;
			// Ramps from 0 at a vertical screen size of 0.1 to 1 at 0.45, so 0.275 gives 0.5; a
			// zero fade turns the outer renderer off at the next Update.
			float distanceFade = Mathf.InverseLerp(minimum, max, obj.verticalScreenSize);

			outerMaterial.SetFloat("_DistanceFade", distanceFade);

			outerRendererShouldBeActive = !Helper.Zero(distanceFade);

			float realFogExpo = 1f - Fog;

			Helper.CalculateAtmosphereThicknessAtHorizon(dir, 1f, camera, out tangentLength, out viewRayTangentLength);

			// camera is the distance divided by OuterRadius, so a value above 1 means the
			// viewpoint is outside the atmosphere shell.
			if (camera > 1f)
			{
				EnableKeyword("SGT_A");
			}
			else
			{
				DisableKeyword("SGT_A");
			}

			Helper.SetKeywords(outerMaterial, keywordsOn, keywordsOff);


			// Fog shortens the effective horizon length: with a Fog of 0.5, the tangent length is
			// halved before the reciprocal is taken.
			outerMaterial.SetFloat("_HorizonLengthRecip", Helper.Reciprocal(viewRayTangentLength * realFogExpo));
			outerMaterial.SetFloat("_Power", CalculateOuterPower(obj.worldCameraPosition, height));

			// Setting inner material parameters
			if (innerMeshFilter != null)
			{
				// The outer shell reuses the main surface's current mesh, which is re-synced on
				// every call.
				outerMeshFilter.sharedMesh = innerMeshFilter.sharedMesh;
				// Scale equals 1 / Height; a Height of 0.1 with a scale depth of 0.25 gives 10 and
				// 40.
				float Scale = 1f / (OuterRadius - InnerMeshRadius);
				float scaleOverScaleDepth = Scale / rayleighScaleDepth;

				// The camera position is expressed in the main surface's local space, the same
				// space as _InnerRadius and _OuterRadius.
				Vector3 localCameraPosition = innerMeshFilter.transform.InverseTransformPoint(obj.worldCameraPosition);
				float Camera2Height = localCameraPosition.sqrMagnitude;

				innerMaterial.SetFloat("_OuterRadius", OuterRadius);
				innerMaterial.SetFloat("_OuterRadius2", OuterRadius * OuterRadius);
				innerMaterial.SetFloat("_InnerRadius", InnerMeshRadius);
				innerMaterial.SetFloat("_Scale", Scale);
				innerMaterial.SetFloat("_ScaleOverScaleDepth", scaleOverScaleDepth);
				innerMaterial.SetFloat("_ScaleRadius", innerMeshFilter.transform.lossyScale.x);
				innerMaterial.SetVector("_CameraPos", localCameraPosition);
				innerMaterial.SetFloat("_CameraHeight2", Camera2Height);

				float Kr = this.Kr;		// 0.0025f
				float Km = this.Km;		// 0.0015f
				float ESun = this.ESun;	// 15.0f;

				float Kr_ESun = Kr * ESun;
				float Km_ESun = Km * ESun;
				float fKr4PI = Kr * 4f * Mathf.PI;
				float fKm4PI = Km * 4f * Mathf.PI;

				innerMaterial.SetColor("_InvWaveLength", new Color(pow(waveLength[0], 4), pow(waveLength[1], 4), pow(waveLength[2], 4), 1.0f));
				innerMaterial.SetFloat("_KrESun", Kr_ESun);
				innerMaterial.SetFloat("_KmESun", Km_ESun);
				innerMaterial.SetFloat("_Kr4PI", fKr4PI);
				innerMaterial.SetFloat("_Km4PI", fKm4PI);
				innerMaterial.SetFloat("_ScaleDepth", rayleighScaleDepth);
			}
		}

		public override void UpdateTransformation(Matrix4x4 mvp1)
		{
			// do nothing
		}

		protected override void UpdateTransformation()
		{
			// Intentionally left blank.
		}

		public override bool IsReady => innerMeshFilter != null;
	}
}
