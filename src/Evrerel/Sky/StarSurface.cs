/*
 * Draws a star as a scaled mesh whose mesh and material are swapped by level of detail. Start
 * hides the object. Each Update sets the scale from Size and refreshes the material's gradient,
 * its scrolling detail offsets and its tint. LoadResources picks a LOD from the star's on-screen
 * size and asks the shared loader for a matching mesh and material. A callback installs them,
 * either at once or later, and isLoading keeps one request in flight at a time. UnloadResources
 * works only while the object is inactive; it drops everything and resets the LOD markers to -1 so
 * that the next LoadResources reloads.
 */
using UnityEngine;
using System;
using Evrerel.MathLib;
using System.Collections.Generic;

namespace Evrerel.Sky
{
	public class StarSurface : MonoBehaviour
	{
		[HideInInspector]
		public Color color = Color.white;

		public SkyObject          skyObject;
		public MeshRenderer       meshRenderer;
		public MeshFilter         meshFilter;
		                          
		[RenameField("Size")]     
		public float              Size = 0.001f;
		protected Matrix4x4       mvp1 = Matrix4x4.identity;
		public string             meshPrefix;
		public string             textureName;
		public string[]           shaders = new string[MAX_LODS];
		public float              Speed = 0.3f;

		/// <summary>
		/// currentLOD is the level whose mesh is installed, and targetLOD is the level last
		/// requested. Both are -1 when nothing is loaded, which always differs from LODNumber (0 or
		/// more) and so forces a load.
		/// </summary>
		protected int             currentLOD = -1;
		protected int             targetLOD = -1;
		private Texture2D         gradientTexture = null;
		
		public static float       BaseStarSize = 0.001f;
		public static int         MAX_LODS = 4;

		protected LodResource<Mesh> lodMesh;
		protected LodResource<Material> lodMaterial;
		protected bool                  isLoading;

		public virtual void Start()
		{
			gameObject.SetActive(false);
		}

		void OnWillRenderObject()
		{
			// The share of screen height the star covers, clamped to 0..1, moves the antialiasing
			// factor from 3 to 6; a star half the screen tall gets 4.5.
			float starFramePercent = Mathf.Clamp01(PixelSize / Screen.height); 
			meshRenderer.material.SetFloat("_AAFactor", Mathf.Lerp(3, 6, starFramePercent));
		}

		void Update()
		{
			SurfaceUpdate();
		}

		protected virtual void SurfaceUpdate()
		{
			UpdateTransformation();
			UpdateMaterial();		   
		}
		
		#region Lod
		protected virtual void UpdateMaterial()
		{
			if(null == gradientTexture)
				gradientTexture = Resources.Load("Textures/Gradient") as Texture2D;
			meshRenderer.material.SetTexture   ("_LightTex",     gradientTexture);

			// Time is slowed by 20, and the IEEE remainder keeps the offset in -0.5..0.5 so that
			// it wraps instead of growing. At 40 s with Speed 0.3, 0.6 becomes -0.4. The left and
			// right detail textures scroll in opposite directions.
			double t1 = Time.timeSinceLevelLoad / 20.0;
			float  crawlingSpeed = (float)System.Math.IEEERemainder(Speed * t1, 1);
			meshRenderer.material.SetTextureOffset("_DetailLTex", new Vector2(crawlingSpeed, 0));
			meshRenderer.material.SetTextureOffset("_DetailRTex", new Vector2(-crawlingSpeed, 0));

			meshRenderer.material.SetColor("_Color", color * VisualState.GetColorByKey("starMultiplier", null));
		}

		protected virtual void UpdateMesh(LodResource<Mesh> newLodMesh)
		{
			lodMesh = newLodMesh;
			meshFilter.mesh = lodMesh.Asset;
		}

		public virtual float PixelSize
		{
			get { 
				// Projected height in pixels: Size times the screen height, divided by the
				// viewer's Tan value.
				return (float)(Screen.height * Size / SkyCoreBase.Viewer.Tan);
			}
		}

		#region load
		public virtual void LoadResources()
		{
			int newLOD = LODNumber;

			// A request starts only when the wanted LOD differs from the last requested one and no
			// request is pending. A LOD change that happens during loading is picked up by a later
			// call.
			if(newLOD != targetLOD && !isLoading)
			{
				isLoading  = true;
				targetLOD = newLOD;

				Action<LodMeshAndMaterial> onLoadingFinish = meshAndMatRes => {
					// if we got al the resources we wanted so we can update mesh and material from the one we got
					if(meshAndMatRes != null && meshAndMatRes.LodMaterial.Lod == targetLOD)
					{
						lodMaterial = meshAndMatRes.LodMaterial;
						meshRenderer.material = lodMaterial.Asset;
						UpdateTransformation();
						UpdateMaterial();
					}

					// we have to update mesh when material is subloaded so check if we have the material
					if(meshAndMatRes != null && lodMaterial != null)
					{
						UpdateMesh(meshAndMatRes.LodMesh);
						currentLOD = targetLOD;
						IsReady = true;
					}
						

					isLoading = false;
				};

				// Detail texture names cap the LOD at 2 and pad it to two digits, so LOD 3 or 4
				// asks for StarDetailL02 and StarDetailR02.
				LodResourceLoadWork<LodMeshAndMaterial> loadWork = LodResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsync
				(
					assetLodPath: ResourcesByLOD(targetLOD, shaders), 
					assetTextureName: textureName, 
					meshName: meshPrefix, 
					compulsoryLodForSubload: targetLOD, 
					onLoadingCompleted: onLoadingFinish,
					loadSecondaryFromSource: ResourceSourceType.StreamingAssetsAssetBundle,
					loadFullFromSource: ResourceSourceType.StreamingAssetsAssetBundle,
					loadParams: new LodMaterialLoadParams()
                    {
						MaterialTextureNameToParams = new Dictionary<string, LodMaterialTextureLoadParams>()
						{
							{"DetailL", new LodMaterialTextureLoadParams(){ CustomFullName = LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath($"Stars/Detail/StarDetailL{Math.Min(2, targetLOD).ToString("00")}", typeof(Texture)) }},
							{"DetailR", new LodMaterialTextureLoadParams(){ CustomFullName = LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath($"Stars/Detail/StarDetailR{Math.Min(2, targetLOD).ToString("00")}", typeof(Texture)) }}
						}
					}
				);

				// If the loader finished synchronously, the callback is run here directly.
				if(loadWork.IsCompleted)
					onLoadingFinish(loadWork.LoadedResource);
			}			
		}
	    #endregion

		#region Lod
		protected virtual int LODNumber
		{
			get { 
				// When preloading of selected objects is available, half the larger screen side
				// stands in for the star's real size; on a 1920-wide screen that gives 960, which
				// leads to LOD 4 below.
				float pixelSize = FeatureAvailability.SupportPreloadSelectedObject
					? Mathf.Max(Screen.width, Screen.height)/2
					: PixelSize;

				if(pixelSize < 1)
					return 0;
				else 
					return Mathf.Clamp((int)Mathf.Log(Mathf.ClosestPowerOfTwo((int)pixelSize*2), 2) - 6, 0, MAX_LODS);
			}
		}
		#endregion

		#region unload
		public virtual void UnloadResources()
		{
			//if actually displaying then don't ever unload resources 
			if (gameObject.activeSelf)
				return;

			meshRenderer.material = null;
			lodMaterial = null;

			meshFilter.mesh = null;
			lodMesh = null; 

			gradientTexture = null;
			currentLOD = targetLOD = -1;

			IsReady = false;
		}
		#endregion

		protected string ResourcesByLOD(int lod, string[] resoures)
		{
			// Clamps the LOD into the array, which maps LOD 4 to index 3 of a four-entry array,
			// then walks down to the nearest non-empty entry. For {"A", null, "C", ""}, LOD 3
			// gives "C" and LOD 1 gives "A". If no entry is set, entry 0 is returned as it is.
			lod = Mathf.Clamp(lod, 0, resoures.Length - 1);
			for(; lod >= 0; lod--)
			{
				if(resoures[lod] != null && resoures[lod] != string.Empty)
					return resoures[lod];
			}

			return resoures[0];
		}
		#endregion

		public virtual bool IsReady { get; protected set; }	   
		public virtual void UpdateTransformation()
		{
			transform.localScale  = Vector3.one * Size;
        }
	}
}
