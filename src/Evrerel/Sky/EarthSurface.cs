/*
 * Adds to the solid surface night lights that fade with apparent size, a cloud animation phase on
 * hardware with FeatureAvailability.SupportHIEarth, and moon shadows outside orrery mode. Init
 * builds the shadow lookup after the base setup, while OnEnable and OnDisable add and remove the
 * will-render and transparent-sort handlers.
 */
using UnityEngine;
using Evrerel;
using Evrerel.SolarWalk;


namespace Evrerel.Sky
{
    public class EarthSurface : NewSolidSurface
    {
        public float cloudsSpeed = 10.0f;


        // step 1 (initialization)
        // The object initializes with reference to parent's base body. You can
        // use this function for setting up references.

        public override void Init(BaseBody bb)
        {
            base.Init(bb);

            RegenerateShadowLut();
        }

        void OnEnable()
        {
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;
            }

            if (baseBody != null)
                baseBody.eventTransparentSort += OnTransparentSorted;
        }


        void OnDisable()
        {
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender -= OnMainSurfaceWillRender;
            }

            if (baseBody != null)
                baseBody.eventTransparentSort -= OnTransparentSorted;
        }


        /// <summary>
        /// alpha is 1 when the body covers 45% or more of screen height, 0 at 10% or less, and
        /// linear between. day_rise_alpha reaches 1 at alpha 0.125, e.g. size 0.135 gives alpha 0.1
        /// and day_rise 0.8.
        /// </summary>
        void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            float begin = 0.45f;
			float end = 0.1f;
            float alpha = Mathf.InverseLerp(end, begin, obj.verticalScreenSize);

            float day_rise_alpha = Mathf.Clamp01(alpha * 8.0f);

            meshRenderer.sharedMaterial.SetVector("_NightColor", new Vector4(4 * day_rise_alpha, 2 * day_rise_alpha, 1 * day_rise_alpha, alpha));
        }


        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();

            Material m = meshRenderer.sharedMaterial;

            if (FeatureAvailability.SupportHIEarth)
            {
                // Phase cycles 0 to 0.5; e.g. Time.time / cloudsSpeed = 0.7 gives (0.2, 0.7,
                // PingPong(1.4, 1) = 0.6).
                float cloudsAlpha = Mathf.Repeat(Time.time / cloudsSpeed, 0.5f);
                var animPhase = new Vector3(cloudsAlpha, cloudsAlpha + 0.5f, Mathf.PingPong((cloudsAlpha + 0.5f) * 2, 1));

                m.SetVector("_AnimPhase", animPhase);
            }

            if (!States.isOrreryMode)
			{
				// Casts the moon's shadow from the sun onto this material.
				WriteShadows(Objects.moon, Objects.sun, new Material[]{m});
			}
        }
    }
}
