/*
 * A dock item that shows a solar object as a spinning 3D body with its title label underneath.
 * Create builds a GameObject holding the item and an InterfaceBodyProvider, applies per-tag
 * rotation, rotation order, spin sign and scale from the static tables, then gets a body prefab
 * through LoadSurface and CreateBody; if none is found, the GameObject is destroyed and null is
 * returned. The body starts inactive with opacity 0, and Update keeps loading its resources until
 * it is ready, then activates it and turns the provider's rotation every frame. OnLayout reads
 * size, selected and lightColorComponent, as Dock sets them, to size, lift and tint the body and
 * fade in the label.
 */
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Sky;
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
	public class InterfaceSolarGameObject : DockItem
    {
        public SolarObject solarObject;

        /// <summary>
        /// Starting orientation of the body provider per tag; tags without an entry keep the
        /// provider's identity rotation.
        /// </summary>
        static readonly Dictionary<string, Quaternion> customRotations = new Dictionary<string, Quaternion>()
        {
            {"Saturn", Quaternion.AngleAxis(-20, Vector3.right) * Quaternion.AngleAxis(35, Vector3.forward)},
            {"Uranus", Quaternion.AngleAxis(-20, Vector3.right) * Quaternion.AngleAxis(35, Vector3.forward)},
            {"20580", Quaternion.AngleAxis(10, Vector3.right) * Quaternion.AngleAxis(-40, Vector3.forward)},
            {"25544", Quaternion.AngleAxis(335, Vector3.right) * Quaternion.AngleAxis(25, Vector3.forward)},
            {"Santa", Quaternion.AngleAxis(65, Vector3.right) * Quaternion.AngleAxis(160, Vector3.up)}
        };

        /// <summary>
        /// A false value makes Update pre-multiply the spin, so the body turns about the fixed up
        /// axis instead of its own tilted up axis; tags without an entry keep true.
        /// </summary>
        static readonly Dictionary<string, bool> customRotationOrders = new Dictionary<string, bool>()
        {
            {"20580", false},
            {"25544", false},
            {"Santa", false}
        };

        /// <summary>
        /// Forces the spin direction for these tags; every other tag takes the sign of its
        /// SpinPeriod at the current JD.
        /// </summary>
        static readonly Dictionary<string, int> customSpinSing = new Dictionary<string, int>()
        {
            {"20580", -1},
            {"Santa", -1}
        };

        /// <summary>
        /// Radius multiplier applied in OnLayout; tags without an entry use 1.
        /// </summary>
        static readonly Dictionary<string, float> customScaleKoef = new Dictionary<string, float>()
        {
            {"Saturn", 0.78f},
            {"Uranus", 0.78f},
            {"20580", 0.71f},
            {"25544", 1.05f},
            {"Santa", 0.78f}
        };
        
        private InterfaceBodyProvider bodyProvider;
		private BaseBody surfaceBody;
		private TransparentSorter transparentSorter;

		/// <summary>
		/// Degrees per second passed to AngleAxis in Update; Create multiplies it by the spin sign.
		/// </summary>
		private float rotationSpeed = -10;

        private SpriteText label;
        private int solarLayer;

        private float radiusKoef = 1;

        private bool rotationOrder = true;

        /// <summary>
        /// Set only after the particles were actually switched off, so the search runs every frame
        /// until it succeeds and then stops.
        /// </summary>
        private bool isSantaParticlesDisabled = false;
	    
		private void Update() 
		{
			// The body is created inactive, so resources are requested each frame until IsReady;
			// the activation branch then runs once, because activeSelf stays true afterwards.
			if(!surfaceBody.IsReady) {
				surfaceBody.LoadResources();
			}
			else if (!surfaceBody.gameObject.activeSelf) {
				surfaceBody.gameObject.SetActive(true);
				surfaceBody.UpdateTransformation();
				surfaceBody.EnabledFadeColor = true;
			}

            // Post-multiplying spins the body about its own local up axis after the custom tilt;
            // the else branch spins it about the unrotated up axis.
            if (rotationOrder)
            {
                bodyProvider.rotation = bodyProvider.rotation *
                    Quaternion.AngleAxis(Time.deltaTime * rotationSpeed, Vector3.up);
            }
            else
            {
                bodyProvider.rotation =
                    Quaternion.AngleAxis(Time.deltaTime * rotationSpeed, Vector3.up) * bodyProvider.rotation;
            }
            DisableSantaParticles();
		}

		public static InterfaceSolarGameObject Create(SolarObject so, TransparentSorter sorter, int interfaceLayer, int solarLayer)
		{
			var go = new GameObject();
			var pi = go.AddComponent<InterfaceSolarGameObject>();	

			pi.solarObject = so;
			pi.bodyProvider = go.AddComponent<InterfaceBodyProvider>();
            pi.bodyProvider.lightPosition = -Vector3.forward * 20000;

            // Assing custom rotation
            Quaternion rotation;
            if (customRotations.TryGetValue(so.tag, out rotation))
            {
                pi.bodyProvider.rotation = rotation;
            }
            bool rotationOrder;
            if (customRotationOrders.TryGetValue(so.tag, out rotationOrder))
            {
                pi.rotationOrder = rotationOrder;
            }

            // Assign custom scale
            float customKoef;
            if (customScaleKoef.TryGetValue(so.tag, out customKoef))
            {
                pi.radiusKoef = customKoef;
            }

            // Calculate spin sing
            int customSingValue;
            if (!customSpinSing.TryGetValue(so.tag, out customSingValue))
            {
                // Mathf.Sign gives 1 for zero or positive values, so a SpinPeriod of -0.4 gives -1
                // and rotationSpeed becomes +10, while 0 leaves it at -10.
                customSingValue = Mathf.RoundToInt(Mathf.Sign((float)pi.solarObject.baseObject.SpinPeriod(TimeManager.Instance.JD)));
            }
            pi.rotationSpeed *= customSingValue;

            pi.transparentSorter = sorter;
			
			// solarObject, bodyProvider and transparentSorter must already be set here, because
			// CreateBody hands all three to the body's Init.
			pi.surfaceBody = LoadSurface(pi);
            if (pi.surfaceBody == null)
            {
                Object.Destroy(go);
                return null;
            }
            // The body renders on the solar layer, while the item itself and its label go on the
            // interface layer.
            pi.surfaceBody.gameObject.SetLayerRecursively(solarLayer);

            pi.transform.localPosition = Vector3.zero;
			pi.name = so.tag;
			pi.gameObject.layer = interfaceLayer;

            // The label comes from the DockLabel prefab, sits at the item's origin as its child,
            // shares its layer and gets colored by style key.
            pi.label = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/DockLabel"))).GetComponent<SpriteText>();
            pi.label.Text = so.Title;
            pi.label.transform.parent = pi.transform;
            pi.label.transform.localPosition = Vector3.zero;
            pi.label.gameObject.layer = pi.gameObject.layer;
            UIUtils.ColorizeRecursively(pi.label.transform, Styles.Instance.ColorByKey);

            return pi;
		}

        private void DisableSantaParticles()
        {
            if (solarObject.tag == "Santa" && !isSantaParticlesDisabled)
            {
                // The component sits two levels above the found child; if either lookup fails, the
                // method returns without setting the flag and tries again next frame.
                Transform santaTransform = Utils.FindChildRecursively(surfaceBody.transform, "tw_santa_mid");
                if (santaTransform == null)
                {
                    return;
                }
                var santaSurface = santaTransform.parent.parent.GetComponent<SantaSurface>();
                if (santaSurface == null)
                {
                    return;
                }
                santaSurface.particlesEnabled = false;
                isSantaParticlesDisabled = true;
            }
        }

		public override void OnLayout()
		{
            // Keeps a 10-pixel margin and scales by the per-tag factor, e.g. size.x 110,
            // PixelScale 1 and factor 0.78 give (110 - 10) / 2 * 0.78 = 39.
            bodyProvider.radius = (size.x - 10 * Utils.PixelScale()) / 2 * radiusKoef;

            // Depends on the parent's name: items under "Horizontal" stay centered, and others
            // rise with selection, e.g. selected 1 lifts the body 5 scaled pixels.
            if (transform.parent.name == "Horizontal")
            {
                surfaceBody.transform.localPosition = Vector3.zero;
                label.BorderMin.y = -11;
            }
            else
            {
                surfaceBody.transform.localPosition = Vector3.up * (selected * 5 * Utils.PixelScale());
                label.BorderMin.y = -2;
            }
            // The label fades in at most 1 per 0.5 s of frame time and is capped by selected, so
            // unselected items keep it dim; while the body is not shown, it is hidden.
            if (surfaceBody.IsReady && surfaceBody.gameObject.activeSelf) {
			    surfaceBody.opacity = 1;
			    // The dock's light value becomes a gray fade color, with the item's final alpha as
			    // opacity.
			    Color fadeColor = new Color(lightColorComponent, lightColorComponent, lightColorComponent, finalAlpha);
			    surfaceBody.UpdateFadeColor(fadeColor);
                label.alpha = Mathf.Min(selected, label.alpha + Time.deltaTime/0.5f);
            } 
            else
            {
                label.alpha = 0;
            }
		}

		private static BaseBody LoadSurface(InterfaceSolarGameObject pi)
		{
            // Non-selectable objects get no body, so Create discards the item and returns null.
            if (!pi.solarObject.IsSelectable)
            {
                return null;
            }

			// The tag names the prefab, with low-detail Earth and Sun substitutes when the feature
			// flag is off and one shared comet prefab for tags starting with 67P.
			string prefabName = pi.solarObject.tag;
			if(prefabName == "Earth" && !FeatureAvailability.SupportHIEarth) {
				prefabName = "EarthLow";
			}
			if(prefabName == "Sun" && !FeatureAvailability.SupportHIEarth) {
				prefabName = "SunLow";
			}
			if(prefabName.StartsWith("67P")) {
                prefabName = "CometWithPrefab";
            }
            			
            // A prefab named after the tag wins; only when none exists is a generic prefab chosen
            // by object type.
            var body = CreateBody<SolarBody>(prefabName, pi);
            if (body != null) 
				return body;
            
			switch(pi.solarObject.type) {
				case SkyObjectType.Dwarf:
				return CreateBody<SolarBody>("Dwarf", pi);
				case SkyObjectType.Asteroid:
				return CreateBody<SolarBody>("Asteroid", pi);
				case SkyObjectType.Comet:
				return CreateBody<SolarBody>("Comet", pi);
				case SkyObjectType.Mission:
				return CreateBody<SolarBody>(pi.solarObject.IsStationaryMission ? "LandingMission" : "Mission", pi);
				case SkyObjectType.Satellite:
				return CreateBody<SolarBody>("Mission", pi);
				default:
                    if (pi.solarObject.ObjectModelType == SolarObject.ObjectModelPath.MATERIAL_TYPE_PLANET)
                    {
                        return CreateBody<SolarBody>("PlanetBody", pi);
                    }
                    else
                    {
					    return CreateBody<SolarBody>("PlanetHardBody", pi);
                    }
			}
		}
		
		private static BaseBody CreateBody<T>(string name, InterfaceSolarGameObject pi) 
			where T: BaseBody
        {
            // Returns null when the prefab is missing, so LoadSurface can fall back to a generic
            // prefab.
            GameObject gameObject = Resources.Load("Prefabs/Solar/" + name) as GameObject;
            if (gameObject == null)
            {
                return null;
            }
            BaseBody b = Object.Instantiate(gameObject).GetComponent<T>() as BaseBody;
			b.transform.parent = pi.gameObject.transform;
			b.Init(pi.solarObject, pi.bodyProvider, pi.transparentSorter);
            // Kept hidden and transparent until Update sees the body ready and activates it.
            b.gameObject.SetActive(false);
			b.opacity = 0;
			return b;
		}
    }
}
