/*
 * Draws point-of-interest labels for a body. Init reads every feature record from the current
 * atlas and builds one text mesh per feature. Each UpdateTransformation call keeps the features
 * that face the viewer and have a usable on-screen size, and merges their meshes into this
 * object's mesh. Show and Hide animate showAlpha, Update copies it into alpha, and alpha goes to
 * the material. A font texture rebuild flags the label UVs, which are refreshed at the next
 * transformation update.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky.Atlas;

namespace Evrerel.Sky
{
	public class AtlasSurface : BaseSurface
	{
		public string POIName = string.Empty;
		public Font font;
		public int fontSize;

		CombineInstance[] combineMeshes;
		private Mesh[] poiMeshes;
		private Mesh emptyMesh;
		private FeatureData[] fdata;
		private AnimatedFloat showAlpha = new AnimatedFloat();
		private bool shouldUpdateUV;

		public float alpha;
		public float animationTime = 1f;

		public AtlasSurface()
		{
		}

		
		/// <summary>
		/// Must run before any transformation update, because that update reads the per-feature
		/// arrays sized here from FeatureDataCount.
		/// </summary>
		public override void Init(BaseBody bb)
		{
			base.Init(bb);

			// Load all POI attributes records.
			PlanetAtlas atlas = AtlasProvider.Instance.CurrentAtlas;

			int count = atlas.FeatureDataCount;

			poiMeshes = new Mesh[count];
			fdata = new FeatureData[count];
			emptyMesh = new Mesh();

			combineMeshes = new CombineInstance[count];

			for (int i = 0; i < count; i++)
			{
				ref FeatureData d = ref fdata[i];
				d = atlas.GetFeatureDataByIndex(i);

				poiMeshes[i] = POIMeshBuilder.Instance.MakeMesh(fdata[i], font, fontSize);
			}
		}

		
		private void Awake()
		{
			meshFilter = GetComponent<MeshFilter>();
		}

		private void OnEnable()
		{
			Font.textureRebuilt += MarkUVForRebuild;
			// Rebuild events raised while the component is disabled are missed, so the UVs are
			// refreshed once after each enable.
			shouldUpdateUV = true;
		}

		private void OnDisable()
		{
			Font.textureRebuilt -= MarkUVForRebuild;
		}

		private void MarkUVForRebuild(Font rebuiltFont)
		{
			if (font == rebuiltFont)
			{
				shouldUpdateUV = true;
			}
		}

		private void UpdateUVS()
		{
			shouldUpdateUV = false;

			for (int i = 0; i < fdata.Length; i++)
			{
				POIMeshBuilder.Instance.UpdateTextMeshUV(ref poiMeshes[i], fdata[i].name, font, fontSize);
			}
		}

		protected override void Show()
		{
			if (gameObject.activeSelf && !showAlpha.Processing)
			{
				OnShowDone();
				return;
			}
			gameObject.SetActive(true);
			showAlpha.StartAnimation(1f, alpha, Curve.NonLinear, animationTime);
			showAlpha.OnFinish = OnShowDone;
		}

		protected override void Hide()
		{
			if (!gameObject.activeSelf && !showAlpha.Processing)
			{
				OnHideDone();
				return;
			}
			showAlpha.StartAnimation(0f, alpha, Curve.NonLinear, animationTime);
			showAlpha.OnFinish = OnHideDone;
		}


		/// <summary>
		/// Does not call base.Update, so transformation updates reach this surface only through the
		/// public UpdateTransformation(Matrix4x4).
		/// </summary>
		protected override void Update()
		{
			alpha = showAlpha.Update(Time.deltaTime);
		}

		protected override void UpdateTransformation()
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			base.UpdateTransformation();

			if (shouldUpdateUV)
			{
				UpdateUVS();
			}

			const float minSize = 0.5f;
			Vector3 pPos = transform.position;

			// Divides the body's pixel size by twice the larger screen side; a PixelSize of 1920
			// on a 1920x1080 screen gives a pss of 0.5.
			float pss = (float)baseBody.bodyObject.PixelSize / (Mathf.Max(Screen.width, Screen.height) * 2f);

			((Renderer)meshRenderer).material.SetFloat("PSS", pss);
			((Renderer)meshRenderer).material.SetFloat("_Alpha", alpha);
			((Renderer)meshRenderer).material.SetColor("_Color", mainColor);

			for (int i = 0; i < fdata.Length; i++)
			{

				FeatureData d = fdata[i];

				if (d.kind == 0 && d.name.StartsWith("Scene"))
				{
					continue;
				}

				Vector3 fPos = transform.TransformPoint(d.loc);

				Vector3 fDirSurface = (fPos - pPos).normalized;
				Vector3 vDirSurface = ((Vector3)((Vector3D)fPos - SkyCoreBase.Viewer.Position)).normalized;

				Vector3 vLookDir = (Vector3)SkyCoreBase.Viewer.Forward;
				Vector3 cDir = ((Vector3)((Vector3D)pPos - SkyCoreBase.Viewer.Position)).normalized;

				float cosAngleForTextTest = Vector3.Dot(vLookDir, vDirSurface);
				float cosAngle = Vector3.Dot(-cDir, fDirSurface);

				// A dot of 0.5 or more means within 60 degrees: the feature must lie near the view
				// direction, and its outward direction from the body centre must point toward the
				// viewer.
				bool show = cosAngleForTextTest >= minSize && cosAngle >= minSize;

				// Below a pss of 2 the facing tests are dropped, and only the size range can hide
				// a label.
				show = pss < 2f ? true : show;

				float ds = d.drawSize * pss;

				float minRectSize = 0.1f;
				float maxRectSize = 1.7f;

				// Example: a drawSize of 4 at a pss of 0.5 gives a ds of 2, which is above 1.7, so
				// the label is hidden.
				if (ds < minRectSize || ds > maxRectSize)
				{
					show = false;
				}

				if (show)
				{
					combineMeshes[i].transform = Matrix4x4.identity;
					combineMeshes[i].mesh = poiMeshes[i];
				}
				else
				{
					// A hidden feature gets the empty mesh instead of being removed, so
					// combineMeshes stays index-aligned with fdata and poiMeshes.
					combineMeshes[i].mesh = emptyMesh;
				}
			}

			meshFilter.mesh.CombineMeshes(combineMeshes);
		}

		public override bool IsReady => true;
	}
}
