/*
 * Renders the sun's surface on top of SolidSurface, adding scrolling detail textures and an
 * optional glow crown. The crown fades in when the shared sunIntensity is at or below 0.001 and
 * fades out above it. UpdateTransformation starts those fades and places the glow between the sun
 * and the camera. UpdateMaterial advances the fade and uses it as the glow's alpha. Init loads the
 * gradient texture that UpdateMaterial binds, and ConfigureLoader adds per-LOD detail textures to
 * the base loader.
 */
using UnityEngine;
using System;
using Evrerel.MathLib;
using System.Collections.Generic;

namespace Evrerel.Sky
{
	public class SunSurface : SolidSurface
	{
		public Transform  glowTransform;
		public float      Speed = 0.3f;
		public static float sunIntensity = 0;
		AnimatedFloat     crownVisibility = new AnimatedFloat();

		private Texture2D         gradientTexture = null;

		public override void Init(BaseBody bb)
		{
			base.Init(bb);
			gradientTexture = Resources.Load("Textures/Gradient") as Texture2D;
		}

        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();
            // For a LOD x, the detail textures cap x at 2 and pad it to two digits, so LOD 4 uses
            // StarDetailL02 and StarDetailR02.
            lodLoader.materialTextureNameParams = x => new Dictionary<string, LodMaterialTextureLoadParams>()
            {
                {"DetailL", new LodMaterialTextureLoadParams(){ CustomFullName =  LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath($"Stars/Detail/StarDetailL{Math.Min(2, x).ToString("00")}", typeof(Texture)) }},
                {"DetailR", new LodMaterialTextureLoadParams(){ CustomFullName = LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath($"Stars/Detail/StarDetailR{Math.Min(2, x).ToString("00")}", typeof(Texture)) }}
            };
        }

		void OnWillRenderObject()
		{
			float starAngleSize = baseBody.bodyObject.PixelSize;
			// Measured against the current camera's pixel height, with a range of 1 to 6 rather
			// than StarSurface's 3 to 6.
			float starFramePercent = Mathf.Clamp01(starAngleSize / Camera.current.pixelHeight); 
			meshRenderer.material.SetFloat("_AAFactor", Mathf.Lerp(1, 6, starFramePercent));
		}

		protected override void UpdateTransformation()
		{
			base.UpdateTransformation();

            if (glowTransform != null)
            {
                // The target checks stop the fade from restarting every frame, so it restarts only
                // when the intensity crosses 0.001.
                if (sunIntensity <= 0.001f && crownVisibility.target != 1)
                    crownVisibility.StartAnimation(1,
                                                   crownVisibility.Current,
                                                   Curve.NonLinear, 0.5f);

                if (sunIntensity > 0.001f && crownVisibility.target != 0)
                {
                    crownVisibility.StartAnimation(0,
                                                   crownVisibility.Current,
                                                   Curve.NonLinear, 0.5f);
                }
                if (crownVisibility.Current > 0)
                {

                    var radius = (float)baseBody.bodyObject.SurfaceRadius;
                    var cameraPosition = (Vector3)(SkyCoreBase.Viewer.Position);
                    var cameraDistance = Vector3.Distance(cameraPosition, transform.position);
                    // The glow is fitted to a sphere of 0.925 of the surface radius and moved 0.4
                    // of the radius toward the camera.
                    PlaceObjectBeforeCamera(radius * 0.925f, radius * 0.4f,
                                            cameraPosition,
                                            cameraDistance,
                                            transform.position,
                                            glowTransform);
                }
            }
		}

		void OnEnable()
		{
			UpdateMaterial();
		}

		protected override void UpdateMaterial()
		{
			Helper.SetKeywords(meshRenderer.material, keywordsOn, keywordsOff);

			meshRenderer.material.SetTexture   ("_LightTex",     gradientTexture);

			double t1 = Time.timeSinceLevelLoad / 20.0;
			float  crawlingSpeed = (float)System.Math.IEEERemainder(Speed * t1, 1);
			meshRenderer.material.SetTextureOffset("_DetailLTex", new Vector2(crawlingSpeed, 0));
			meshRenderer.material.SetTextureOffset("_DetailRTex", new Vector2(-crawlingSpeed, 0));

			// Alpha is scaled by opacity, and also by infoFade unless this sun is the object shown
			// in InfoState.
			Color c = mainColor;
			c.a *= opacity;
			if (InfoState.skyObject != solarObject)
				c.a *= infoFade;
			meshRenderer.material.SetColor("_Color", c);

			if (glowTransform != null)
			{
				// The crown factor multiplies the already faded alpha, and calling Update here is
				// what moves the fade forward.
				c.a *= crownVisibility.Update(Time.deltaTime);
				glowTransform.GetComponent<Renderer>().material.SetColor("_Color", c);
			}

		}

		/// <summary>
		/// Fits an object to the visible disc of a sphere. Seen from a camera at distance d, a
		/// sphere of radius r has its tangent points on a circle r²/d from the centre toward the
		/// camera, with radius sqrt(r² − (r²/d)²).
		/// </summary>
		static void PlaceObjectBeforeCamera(float radius, float shift,
		                                    Vector3 cameraPosition, float cameraDistance, 
		                                    Vector3 basePosition, 
		                                    Transform transformObject)
		{
			if(cameraDistance <= 0)
				return;

			float radius2               = radius * radius;
			float tangentPointToCenter  = radius2 / cameraDistance;
			float tangentPointToCenter2 = tangentPointToCenter * tangentPointToCenter;
			float tangentLength         = Mathf.Sqrt(radius2 - tangentPointToCenter2);
			float tangentPointToCamera  = cameraDistance - tangentPointToCenter;
			// Similar triangles shrink that circle for a plane moved shift closer to the camera,
			// and the result is divided by r. With r 1, d 2 and shift 0.4, the circle is 0.5 from
			// the centre with radius 0.866 and lies 1.5 from the camera; the scale is 0.866 × 1.1
			// / 1.5 ≈ 0.635, and the object sits 0.9 from the centre.
			float scale                 = tangentLength * (tangentPointToCamera - shift) / tangentPointToCamera;
			scale                      /= radius;
			Vector3 target              = (cameraPosition - basePosition).normalized * (tangentPointToCenter + shift);


			// A camera inside or on the sphere makes the square root or the division give NaN, in
			// which case the object is left unchanged.
			if (float.IsNaN(scale))
			{
				Debug.LogError("PlaceObjectBeforeCamera error (" + transformObject.name + ")");
				return;
			}

			transformObject.localScale = new Vector3(scale, scale, scale);
			transformObject.position   = basePosition + target;
			// The object faces from the camera side toward the centre and is then turned 90
			// degrees about its X axis.
			transformObject.rotation   = Quaternion.LookRotation(-target)*Quaternion.AngleAxis(90, Vector3.right);
		}

	}
}
