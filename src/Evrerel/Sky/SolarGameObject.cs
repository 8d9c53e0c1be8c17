/*
 * Scene object for one solar body that keeps two display forms as children, a point and a full
 * surface, and switches between them each frame. Create picks both prefabs from the body's tag and
 * type and sets the starting state. Update moves the object to the body's position, asks the
 * viewer which form should show, loads or unloads surface resources and calls ChangeState.
 * ChangeState moves between forms over several frames as a fade, so the target must be loaded and
 * reach full opacity before the old form is hidden.
 */
using System;
using UnityEngine;

namespace Evrerel.Sky {
    public class SolarGameObject : SkyGameObject {
        public override SkyObject SkyObject {
            get { return solarObject; }
        }

        public SolarObject solarObject;

        /// <summary>
        /// Full-detail body; null when the object isn't selectable or no prefab matched.
        /// </summary>
        private BaseBody surfaceBody;
        /// <summary>
        /// Point body shown when the full surface is not.
        /// </summary>
        private BaseBody pointBody;

        public BaseBody BodyObject {
            get { return surfaceBody; }
        }

        /// <summary>
        /// Bodies with ModelType.None get no children, so Update only moves them. Otherwise both
        /// bodies start inactive, InitSurfaceState may show the surface at once, and surface
        /// resources are loaded up front only when the viewer needs this object.
        /// </summary>
        public void Create(SolarObject solarObject) {
            this.solarObject = solarObject;
            name = solarObject.tag;

            if (solarObject.ObjectModelType != ModelType.None) {
                surfaceBody = LoadSurface();
                pointBody = LoadPoint();
                InitSurfaceState();

                if (SkyCoreBase.Viewer.IsNeeded(solarObject) && null != surfaceBody) {
                    surfaceBody.LoadResources();
                }
            }
        }

        /// <summary>
        /// Picks the point prefab by type. The Sun, a planet with id 0, gets its own point, and
        /// every other type uses the plain one.
        /// </summary>
        private BaseBody LoadPoint() {
            switch (solarObject.type) {
                case SkyObjectType.Comet:
                    return CreateBody<PointBody>("CometPoint");
                case SkyObjectType.Mission:
                    return CreateBody<PointBody>("MissionPoint");
                case SkyObjectType.Satellite:
                    return CreateBody<PointBody>("SatellitePoint");
                case SkyObjectType.Planet:
                    return solarObject.id == 0
                        ? CreateBody<PointBody>("SunPoint")
                        : CreateBody<PointBody>("Point");
            }
            return CreateBody<PointBody>("Point");
        }

        /// <summary>
        /// First tries a prefab named after the tag, after rewriting some tags. Earth and Sun
        /// switch to low variants when SupportHIEarth is off, and tags starting with 67P, 9P, Eros
        /// or Bennu map to shared comet or asteroid prefabs. If no prefab has that name, it falls
        /// back to one chosen by type, e.g. a dwarf with no prefab of its own loads Dwarf.
        /// </summary>
        private BaseBody LoadSurface() {
            if (!solarObject.IsSelectable) {
                return null;
            }

            var bodyType = solarObject.tag;
            if (bodyType == "Earth" && !FeatureAvailability.SupportHIEarth) {
                bodyType = "EarthLow";
            }

            if (bodyType == "Sun" && !FeatureAvailability.SupportHIEarth) {
                bodyType = "SunLow";
            }

            if (bodyType.StartsWith("67P") || bodyType.StartsWith("9P")) {
                bodyType = "CometWithPrefab";
            }

            if (bodyType.StartsWith("Eros") || bodyType.StartsWith("Bennu")) {
                bodyType = "AsteroidWithPrefab";
            }

            var body = CreateBody<SolarBody>(bodyType);

            if (body != null) {
                return body;
            }

            switch (solarObject.type) {
                case SkyObjectType.Dwarf:
                    return CreateBody<SolarBody>("Dwarf");
                case SkyObjectType.Asteroid:
                    return CreateBody<SolarBody>("Asteroid");
                case SkyObjectType.Comet:
                    return CreateBody<SolarBody>("Comet");
                case SkyObjectType.Mission:
                    // Stationary missions use the landing prefab, and satellites reuse the mission
                    // prefab.
                    return CreateBody<SolarBody>(!solarObject.IsStationaryMission ? "Mission" : "LandingMission");
                case SkyObjectType.Satellite:
                    return CreateBody<SolarBody>("Mission");
                default: {
                        // Any other type picks by model: emissive bodies get PlanetBody and the
                        // rest get PlanetHardBody.
                        if (solarObject.ObjectModelType == ModelType.Emissive) {
                            return CreateBody<SolarBody>("PlanetBody");
                        }

                        return CreateBody<SolarBody>("PlanetHardBody");
                    }
            }
        }

        /// <summary>
        /// Loads from Resources under Prefabs/Solar and returns null when no prefab has that name.
        /// The prefab must carry a T component, because the result is used without a check. Each
        /// body is parented here, initialised with a provider for this solar object and left
        /// inactive, so only ChangeState makes it visible.
        /// </summary>
        private BaseBody CreateBody<T>(string name) where T : BaseBody {
            GameObject go = Resources.Load("Prefabs/Solar/" + name) as GameObject;
            if (go == null) {
                return null;
            }
            var bodyObject = GameObject.Instantiate(go).GetComponent<T>() as BaseBody;
            bodyObject.transform.parent = transform;
            bodyObject.Init(solarObject, new SolarBodyProvider(solarObject), transparentSorter);
            bodyObject.gameObject.SetActive(false);
            return bodyObject;
        }

        /// <summary>
        /// Swaps in the new data object and passes it to both existing bodies instead of rebuilding
        /// them.
        /// </summary>
        public void ResetSolarObject(SolarObject solarObj) {
            solarObject = solarObj;
            if (surfaceBody != null)
                surfaceBody.UpdateSolarObject(solarObj);
            if (pointBody != null)
                pointBody.UpdateSolarObject(solarObj);
        }

        /// <summary>
        /// Refreshes position and form as soon as the object is enabled rather than on the next
        /// frame. It is skipped before Create has set solarObject.
        /// </summary>
        void OnEnable() {
            if (solarObject != null) {
                Update();
            }
        }

        public static float InitSurfaceStateTime = 0;

        /// <summary>
        /// Copies of the orbit multipliers, refreshed each frame so they can be read in the editor.
        /// </summary>
        public float OrbitLocalMultiplierforEditor;
        public float OrbitGlobalMultiplierForEditor;

        private void Update() {
            OrbitLocalMultiplierforEditor = solarObject.baseObject.OrbitLocalMultiplier;
            OrbitGlobalMultiplierForEditor = solarObject.baseObject.OrbitGlobalMultiplier;

			transform.localPosition = solarObject.position;

			// Objects without a point body are only positioned.
			if (pointBody!= null) {
                bool pointState = solarObject.IsPoint;
                bool bodyVisibleState = SkyCoreBase.Viewer.IsVisible(solarObject);
                pointBody.IsVisible = bodyVisibleState;
                if (surfaceBody != null)
                    surfaceBody.IsVisible = bodyVisibleState;
                // Falls back to the point when the body is a point, or when it is not visible and
                // has no landing mission for the selected object. With no surface, this simply
                // activates the point.
                if (pointState || (!bodyVisibleState && !solarObject.HasLandingMission(InfoState.skyObject))) {
                    ChangeState(surfaceBody, pointBody);
                }
                // While the body is shown as a point, the surface is preloaded as long as
                // SkyCoreBase reports this object busy. It is unloaded once the object is no
                // longer busy and the surface is hidden.
                if (FeatureAvailability.SupportPreloadSelectedObject) {
                    if (pointState && surfaceBody != null) {
                        bool surfaceLoadedState = surfaceBody.IsReady;
                        if (!surfaceLoadedState && SkyCoreBase.IsBusy(solarObject)) {
                            surfaceBody.LoadResources();
                        }
                        if (surfaceLoadedState && !SkyCoreBase.IsBusy(solarObject) && !surfaceBody.gameObject.activeInHierarchy) {
                            surfaceBody.UnloadResources();
                        }
                    }
                }
                // Switching to the surface waits for its resources: early frames only start
                // loading, and later frames call ChangeState.
                if (!pointState && pointBody.IsVisible && surfaceBody != null) {
                    if (!surfaceBody.IsReady) {
                        surfaceBody.LoadResources();
                    } else {
                        ChangeState(pointBody, surfaceBody);
                    }
                }
            }
        }

        /// <summary>
        /// Non-point bodies start on the surface, except satellites, which start as points until
        /// Update switches them.
        /// </summary>
        private void InitSurfaceState() {
            if (!solarObject.IsPoint && surfaceBody != null) {
                if (solarObject is SatelliteSolarObject) return;
                ChangeState(pointBody, surfaceBody);
            }
        }

        /// <summary>
        /// Each call takes at most one step from one form to the other, and a null side is just
        /// shown or hidden without fading. In a full switch, the first call, with from shown and to
        /// hidden, flips the opacity targets and activates to. While to fades in, both are active
        /// with to.OpacityState true and no branch matches. Once to.opacity equals 1 exactly, from
        /// is hidden and unloaded unless the object is busy.
        /// </summary>
        private void ChangeState(BaseBody from, BaseBody to) {
            if (null == to && null == from) {
                return;
            }
            if (null == to) {
                if (from.gameObject.activeSelf) {
                    from.gameObject.SetActive(false);
                }
            } else if (null == from) {
                if (!to.gameObject.activeSelf) {
                    to.gameObject.SetActive(true);
                }
            } else if (from.gameObject.activeSelf && !to.gameObject.activeSelf) {
                from.OpacityState = false;
                to.OpacityState = true;
                to.UpdateTransformation();
                to.gameObject.SetActive(true);

            } else if (from.gameObject.activeSelf && to.gameObject.activeSelf && !to.OpacityState) {
                from.OpacityState = false;
                to.OpacityState = true;
            } else if (from.gameObject.activeSelf && to.gameObject.activeSelf && to.opacity == 1) {
                from.gameObject.SetActive(false);
                if (!SkyCoreBase.IsBusy(solarObject)) {
                    from.UnloadResources();
                }
            } else if (!from.gameObject.activeSelf && !to.gameObject.activeSelf) {
                to.OpacityState = true;
                to.UpdateTransformation();
                to.gameObject.SetActive(true);
            }
        }

    }

}
