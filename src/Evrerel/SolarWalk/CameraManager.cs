/*
 * Keeps the main camera at a controlled distance and direction from the sky object being followed,
 * and drives the animated flights between objects. Each frame, Update refreshes the distance
 * limits, smooths user zoom with a rubber-band clamp, and may ask the viewer to change zoom stage
 * through followStageDelta. It then turns the camera's direction by user rotation and orbital
 * motion, writes the viewer position and rotation, and sets a near plane that depends on distance.
 * Selection and zoom changes enter through ChangeCameraOnUpdateFollowObject, which chains flight
 * legs in OnFocusChanged or OnZoomChanged and then starts them in TuneFlightFinalizer.
 * relativePosition, CameraDistance, _targetCameraDistance, MinDistance and MaxDistance are shared
 * by all of these paths.
 */
using System;
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using TimeManager = Evrerel.Sky.TimeManager;

namespace Evrerel.SolarWalk

{
    public class CameraManager : MonoBehaviour
    {

        #region FIELDS
        /// <summary>
        /// Allowed camera distance range for the current follow object, in the viewer's distance
        /// units. UpdateCameraDistances recomputes it, and Update uses it to clamp zoom and to
        /// decide on stage changes.
        /// </summary>
        public double MinDistance, MaxDistance;

        /// <summary>
        /// Fixed lower distance limit used by CalculateMinDistance when the followed object is
        /// tagged "star".
        /// </summary>
        public static double DISTANCE_SUN_STAR_MIN = 2e9;

        /// <summary>
        /// Fixed upper distance limit used by CalculateMaxDistance when the followed object is
        /// tagged "star".
        /// </summary>
        public static double DISTANCE_SUN_STAR_MAX = 1e11;

        public static double DISTANCE_SUN_BASE_MIN = 2.1467e2, DISTANCE_SUN_BASE_MAX_ORRERY = 4.7430698e4, DISTANCE_SUN_BASE_MAX_TTS = 1.037546443e7;

        /// <summary>
        /// Backing value of CameraDistance. This is the actual distance from the camera to the
        /// followed object that Update places the camera at.
        /// </summary>
        public double _cameraDistance;

        /// <summary>
        /// _targetCameraDistance is the distance the user or a flight asks for, and it collects the
        /// zoom factor from input each frame. _realCameraDistance is the smoothed value that
        /// follows it and becomes CameraDistance.
        /// </summary>
        private double _targetCameraDistance, _realCameraDistance;

        /// <summary>
        /// Julian days from the previous and current frames. deltaJD drives the orbital co-rotation
        /// in Update. FixCamera resets prevJD so that the next frame's delta starts from the moment
        /// of the fix.
        /// </summary>
        private double prevJD, curJD, deltaJD;

        /// <summary>
        /// Set once the user has used the controls while no flight runs, and cleared when the
        /// follow object changes. Update only requests a zoom-stage change while it is set.
        /// </summary>
        private bool screenTouched;

        /// <summary>
        /// Switches on the diagnostic Debug logging of the flight-planning branches.
        /// </summary>
        private bool logFlight;

        /// <summary>
        /// Flight animator shared by every flight path. Its LookPoint, LookRotation,
        /// LookExtRotation and LookDistance replace the camera state while IsFlying is true.
        /// </summary>
        private CameraFlight flight = new CameraFlight();

        public double CameraDistance
        {
            get
            {
                return _cameraDistance;
            }
            set
            {
                if (_cameraDistance != value)
                {
                    _cameraDistance = value;
                }
            }
        }

        public Camera MainCamera;
        public Camera GalaCamera;

        /// <summary>
        /// Cached in Awake from MainCamera. Update writes the viewer position into its
        /// localPosition every frame.
        /// </summary>
        public Transform MainCameraTransform { get; private set; }

        public bool ApplyHorizont = false;
        public bool ApplyHorizont2 = false;
        public bool ApplyHorizont3 = false;

        public string FollowedObjectNameForEditor = string.Empty;
        public string SelectedObjectNameForEditor = string.Empty;
        public string CurrentObjectNameForEditor = string.Empty;




        #endregion FIELDS

        public bool NoAnimation = true;

        #region PROPERTIES
        private CameraControl cameraControl;

        /// <summary>
        /// Unit direction from the followed object to the camera. The camera sits at followed
        /// position + relativePosition * CameraDistance, so every rotation step in Update acts on
        /// this vector.
        /// </summary>
        public Vector3D relativePosition = Vector3D.zero;

        public bool Flying { get { return flight.IsFlying; } }

        public bool mouseEnabled = true;
        
        /// <summary>
        /// Near clip distance recomputed at the end of Update from the camera's height above the
        /// nearest surface, and fed to SetZNear to rebuild the projection.
        /// </summary>
        public float ZNear;

        /// <summary>
        /// Screen-fraction coefficients. Each one is the share of UniversalHeight an object's
        /// surface radius (or an orbit radius) should fill at a limit distance. A bigger
        /// coefficient means the object looks larger, so the distance is smaller: Min distances use
        /// the max coefficients and Max distances use the min ones.
        /// </summary>
        private float maxObjectSizeCoefForPlanetStage0 = 1.9f;
        private float maxObjectSizeCoefForStage0 = 1.5f;
        private float minObjectSizeCoefForStage0 = 0.1f;
        private float minObjectSizeCoefForStage0Stationar = 0.3f;
        private float maxObjectSizeCoef = 1.2f;
        private float minObjectSizeCoef = 0.15f;
        private float maxOrbitSizeCoef = 0.8f;
        private float minOrbitSizeCoef = 0.5f;

        /// <summary>
        /// Per-frame blend weights. Real distance moves 60% of the way to the rubber-clamped
        /// target, the target itself is pulled 40% back into range, and the elevation angle moves
        /// 90% toward its clamped value.
        /// </summary>
        public double _realDistanceRubberStep = 0.6;
        public double _targetDistanceRubberStep = 0.4;
        public double _angleRubberStep = 0.9;

        /// <summary>
        /// Set only when the smoothed distance has settled within 1% of its target. Stage up stays
        /// available only if it settled within 1% of MaxDistance, and stage down only if it settled
        /// near MinDistance, so a stage change needs a zoom past a limit the camera last rested at.
        /// </summary>
        public bool stageUpAvailable = true;
        public bool stageDownAvailable = true;

        #endregion PROPERTIES

        #region METHODS
        //zNear - расстояние, с которого следует начать отрисовку, до него следует доматывать зум.  

        private void Awake()
        {
            // Subscribes to flight updates before anything can start a flight, so camera state
            // follows every animation step.
            flight.flightUpdated += OnFlightUpdated;
            MainCameraTransform = MainCamera.transform;
            float halfFov = Mathf.Deg2Rad * MainCamera.fieldOfView * 0.5f;
            // Tangent of half the vertical field of view. SetZNear scales the near-plane extents
            // by it, so it must be set before the first SetZNear call.
            Tangent = Mathf.Tan(halfFov);
            InverseTangent = 1f / Tangent;
            ZNear = 0.1f;
            // Builds the initial projection with the 0.1 near plane, before Update has computed a
            // distance-based value.
            SetZNear();
            cameraControl = CameraControl.Init();
            // Gives the input controller live read access to the current camera distance through a
            // closure over this instance.
            cameraControl.CameraDistanceFunc = () => CameraDistance;
            // InfoProvider's event is reached through the type, so the handler is removed again in
            // OnDestroy; otherwise the event would keep calling into a destroyed component.
            InfoProvider.OnInfoModeChanged += HandleInfoModeChanged;
        }

        void OnDestroy()
        {
            InfoProvider.OnInfoModeChanged -= HandleInfoModeChanged;
        }

        private void HandleInfoModeChanged(string infoMode, IInfoObject infoObject)
        {
            // Reacts only to info about the currently selected object, and only when the mode
            // switches to "Interior".
            if (infoObject == null || (object)infoObject != SkyCore.selection.SelectedObject)
                return;
            if (infoMode != "Interior")
                return;

            SkyObject fromObject = SkyCore.skyViewer.FollowObject;
            SkyObject selectedObject = SkyCore.selection.SelectedObject;
            // Clears the follow stack and recalculates the distance limits for the new follow
            // object with remapping, before the flight distance is chosen.
            SkyCore.skyViewer.ResetFollowStack();
            UpdateCameraDistances(SkyCore.skyViewer.FollowTaggedObject, true);
            QuaternionD localRotation = SkyObjectExtensions.GetLocalRotation(selectedObject, TimeManager.Instance.JD);
            // Target orientation starts from the object's local frame, then pitches 40° about its
            // local right axis, then yaws 20° about its local up axis.
            QuaternionD targetRotation = QuaternionD.AngleAxis((Math.PI / 180.0) * 20.0, localRotation * Vector3D.up) * QuaternionD.AngleAxis(-(Math.PI / 180.0) * 40.0, localRotation * Vector3D.right) * localRotation;
            // Objects tagged "Santa" use a different view: a half turn about local up, then a 90°
            // turn about local left.
            if (selectedObject.tag == "Santa")
                targetRotation = QuaternionD.AngleAxis(-Math.PI / 2.0, localRotation * Vector3D.left) * QuaternionD.AngleAxis(Math.PI, localRotation * Vector3D.up) * localRotation;
            double tan = SkyCoreBase.Viewer.Tan;
            float height = SkyCoreBase.Viewer.UniversalHeight;
            float pixelSize = 0.7f * SkyCoreBase.Viewer.UniversalHeight;
            double objectSurfaceSize = SkyCore.skyViewer.SurfaceRadius(selectedObject);
            // Distance at which the surface radius fills 0.7 of UniversalHeight, from pixels ≈
            // radius·height/(distance·tan). For example, radius 1, height 1000 and tan 0.5 give
            // 1·1000/(0.5·700) ≈ 2.86.
            _targetCameraDistance = objectSurfaceSize * height / (tan * pixelSize);
            // A one-second leg from the old follow object. The finalizer starts it without
            // switching trajectories.
            flight.SetAnimation(fromObject, selectedObject, _targetCameraDistance, () => targetRotation, 1f);
            TuneFlightFinalizer(false);
        }

        public float Tangent { get; private set; }

        public float InverseTangent { get; private set; }

        public float FlyProgress { get { return flight.Progress; } }

        /// <summary>
        /// Clamps val to [min, max] with a soft overshoot. The ratio excess k = val/clamped − 1 is
        /// squashed to |k|/(1+|k|), which is always below 1. For example, with 150 in [10,100] and
        /// hard limits [7,200], k = 0.5 gives 100·(1+0.333) = 133.3. With 5, k = −0.5 gives
        /// 10·(1−0.333) = 6.67, which the hard limit raises to 7.
        /// </summary>
        public static double ClampRubber(double val, double min, double max, double min2, double max2)
        {
            double clampVal = MathEx.clamp(val, min, max);
            // Values already inside the range pass through unchanged.
            if (val == clampVal) return val;

            double rubberK = (val / clampVal - 1);

            double final = Math.Abs(rubberK);

            final = final / (1 + final);

            // The sign of k keeps the overshoot on the side it came from, above max or below min.
            // min2 and max2 cap how far the soft overshoot may reach.
            double result = clampVal * (1 + Math.Sign(rubberK) * final);
            return MathEx.clamp(result, min2, max2);
        }

        public static double Clamp(double val, double min, double max)
        {
            return MathEx.clamp(val, min, max);
        }


        /// <summary>
        /// Nearest allowed distance for a tagged object. Stage 0 fits the object's own surface
        /// radius to a size coefficient. Higher stages use fixed distances for "solar" and "star",
        /// or else the orbit radius of the object one stage below.
        /// </summary>
        private double CalculateMinDistance(SkyViewerScript.TaggedSkyObject obj)
        {
            double tan = SkyCoreBase.Viewer.Tan;
            float height = SkyCoreBase.Viewer.UniversalHeight;
            int zoomStage = SkyCore.skyViewer.ZoomStage(obj);
            if (zoomStage == 0)
            {
                // Stationary missions get 1.2 of screen height, planets 1.9, and other stage-0
                // objects 1.5. A larger fill gives a closer minimum.
                bool isStationar = obj.GetObj() is SolarObject && (obj.GetObj() as SolarObject).IsStationaryMission;
                float sizeCoef = maxObjectSizeCoefForStage0;
                if (isStationar)
                {
                    sizeCoef = maxObjectSizeCoef;
                }
                else if (obj.GetObj().type == SkyObjectType.Planet)
                {
                    sizeCoef = maxObjectSizeCoefForPlanetStage0;
                }
                float pixelSize = sizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                return SkyCore.skyViewer.SurfaceRadius(obj.GetObj()) * height / (tan * pixelSize);
            }
            else
            {
                // Object at the next lower zoom stage. Its orbit (or the "solar" id test) sets how
                // close this stage may get.
                var prevZoomObject = SkyCore.skyViewer.GetObjectForStage(zoomStage - 1);
                if (obj.GetTag() == "solar")
                {
                    // Fixed minimum distances for the "solar" stage, on a smaller scale in orrery
                    // mode. The choice depends only on the id of the object one stage below.
                    if (States.isOrreryMode)
                    {
                        if (prevZoomObject.GetObj().id == 91)
                            return 9000;
                        else
                            return 5000;
                    }
                    else
                    {
                        if (prevZoomObject.GetObj().id == 91)
                            return 9e6;
                        else
                            return 5e6;
                    }
                }
                else if (obj.GetTag() == "star")
                    return DISTANCE_SUN_STAR_MIN;
                else
                {
                    // Orbit radius of the lower-stage object, fitted to 1.3·0.8 = 1.04 of screen
                    // height. When that radius is 0, the object's own surface at 0.84 of the
                    // height is used instead.
                    double objectOrbitSize = SkyCore.skyViewer.OrbitRadius(prevZoomObject.GetObj());
                    if (objectOrbitSize != 0)
                    {
                        float orbitSize = 1.3f * maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                        return objectOrbitSize * height / (tan * orbitSize);
                    }
                    else
                    {
                        float objectSize = 0.7f * maxObjectSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                        return SkyCore.skyViewer.SurfaceRadius(obj.GetObj()) * height / (tan * objectSize);
                    }
                }
            }
        }

        /// <summary>
        /// Farthest allowed distance. Stage 0 fits the widest planet-type moon orbit, or a special
        /// or default surface size. Higher stages use fixed "solar" and "star" values, or the
        /// lower-stage object's orbit at a smaller screen fraction than the minimum uses.
        /// </summary>
        private double CalculateMaxDistance(SkyViewerScript.TaggedSkyObject obj)
        {
            double tan = SkyCoreBase.Viewer.Tan;
            float height = SkyCoreBase.Viewer.UniversalHeight;
            int zoomStage = SkyCore.skyViewer.ZoomStage(obj);
            SkyObject sObj = obj.GetObj();
            if (zoomStage == 0)
            {
                // The max distance grows to include moons. Only moons whose type is Planet count,
                // and infinite orbit radii are skipped so they can't become the maximum.
                IList<SolarObject> moons = SkyCore.solar.GetMoons(sObj as SolarObject);
                bool hasMoons = moons != null && moons.Count != 0;
                if (hasMoons)
                {
                    double maxOrbitRadius = 0;
                    foreach (var moon in moons)
                    {
                        if (moon.type != SkyObjectType.Planet)
                            continue;

                        double moonOrbitSize = SkyCore.skyViewer.OrbitRadius(moon);
                        if (maxOrbitRadius < moonOrbitSize && !double.IsInfinity(moonOrbitSize))
                            maxOrbitRadius = moonOrbitSize;
                    }
                    // The largest moon orbit fills half the screen height at the max distance.
                    // With no usable moon orbit, the code falls through to the surface-based rules
                    // below.
                    if (maxOrbitRadius != 0)
                    {
                        float orbitSize = minOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                        return maxOrbitRadius * height / (tan * orbitSize);
                    }
                }
                if (sObj.type == SkyObjectType.Planet)
                {
                    // For id 91 the max distance is 8 surface radii fitted at 0.1 of the height.
                    // Other planets use the default rule below.
                    if (sObj.id == 91 || sObj.id == 92)
                    {
                        if (sObj.id == 91)
                        {
                            float objectSize = minObjectSizeCoefForStage0 * SkyCoreBase.Viewer.UniversalHeight;
                            return 8 * SkyCore.skyViewer.SurfaceRadius(sObj) * height / (tan * objectSize);
                        }
                    }
                }
                {
                    // Stationary MissionSolarObjects use 0.3, other MissionSolarObjects 0.15, and
                    // everything else 0.1 of screen height. A smaller fill gives a larger maximum.
                    float minObjectSizeCoef = obj.GetObj() is MissionSolarObject ? (obj.GetObj() as MissionSolarObject).IsStationaryMission ? minObjectSizeCoefForStage0Stationar : this.minObjectSizeCoef : minObjectSizeCoefForStage0;
                    float objectSize = minObjectSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                    return SkyCore.skyViewer.SurfaceRadius(sObj) * height / (tan * objectSize);
                }
            }
            else
            {
                var prevZoomObject = SkyCore.skyViewer.GetObjectForStage(zoomStage - 1);
                if (obj.GetTag().Equals("solar"))
                {
                    // Fixed "solar" maximum, on the smaller orrery scale when orrery mode is on.
                    if (States.isOrreryMode)
                        return 20000;
                    else
                        return 2e7;
                }
                else if (obj.GetTag() == "star")
                    return DISTANCE_SUN_STAR_MAX;
                else
                {
                    // Same orbit radius as in the minimum, but fitted to 0.7·0.8 = 0.56 of screen
                    // height, so the max is about 1.86 times the min.
                    double objectOrbitSize = SkyCore.skyViewer.OrbitRadius(prevZoomObject.GetObj());
                    if (objectOrbitSize != 0)
                    {
                        float orbitSize = 0.7f * maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                        return objectOrbitSize * height / (tan * orbitSize);
                    }
                    else
                    {
                        float objectSize = 0.3f * maxObjectSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                        return SkyCore.skyViewer.SurfaceRadius(sObj) * height / (tan * objectSize);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes MinDistance and MaxDistance. A non-null obj recomputes them from scratch; a
        /// null obj keeps the current values and only applies the mission-orbit override for the
        /// follow object. That override replaces the limits with ones based on the selected
        /// mission's orbit, and when withRecalc is true it moves the current and target distances
        /// into the new range.
        /// </summary>
        private void UpdateCameraDistances(SkyViewerScript.TaggedSkyObject obj = null, bool withRecalc = true)
        {
            if (obj != null)
            {
                MinDistance = CalculateMinDistance(obj);
                MaxDistance = CalculateMaxDistance(obj);
            }
            else
            {
                // Update calls without an argument. The limits keep their last values and only the
                // override below may change them.
                obj = SkyCore.skyViewer.FollowTaggedObject;
            }

            // The override applies only while a Mission is selected and the follow object is above
            // stage 0 and not tagged "solar" or "star".
            bool isOrbit = SkyCore.selection.SelectedObject.type == SkyObjectType.Mission;
            if (isOrbit == false || obj.GetTag() == "solar" || obj.GetTag() == "star")
                return;
            var zoomStage = SkyCore.skyViewer.ZoomStage(obj);
            if (zoomStage == 0)
                return;

            double objectOrbitSize = SkyCore.skyViewer.OrbitRadius(SkyCore.selection.SelectedObject);
            double tan = SkyCoreBase.Viewer.Tan;
            float height = SkyCoreBase.Viewer.UniversalHeight;

            {
                // Same 1.04 and 0.56 fits as the general orbit rule, but with the selected
                // mission's own orbit radius.
                float orbitSize = (1.3f) * maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                double minDistance = objectOrbitSize * height / (tan * orbitSize);
                float orbitSize2 = 0.7f * maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                double maxDistance = objectOrbitSize * height / (tan * orbitSize2);

                if (withRecalc)
                {
                    // In range, the distance is carried over with MathEx.RemapToRange. Outside the
                    // range it keeps its ratio to the limit it passed. For example, 150 against an
                    // old max of 100 and a new max of 200 becomes 300.
                    if (CameraDistance >= MinDistance && CameraDistance <= MaxDistance)
                        CameraDistance = MathEx.RemapToRange(CameraDistance, MinDistance, MaxDistance, minDistance, maxDistance);
                    else if (CameraDistance > MaxDistance)
                        CameraDistance = maxDistance * (CameraDistance / MaxDistance);
                    else if (CameraDistance < MinDistance)
                        CameraDistance = minDistance * (CameraDistance / MinDistance);

                    if (_targetCameraDistance >= MinDistance && _targetCameraDistance <= MaxDistance)
                        _targetCameraDistance = MathEx.RemapToRange(_targetCameraDistance, MinDistance, MaxDistance, minDistance, maxDistance);
                    else if (_targetCameraDistance > MaxDistance)
                        _targetCameraDistance = maxDistance * (_targetCameraDistance / MaxDistance);
                    else if (_targetCameraDistance < MinDistance)
                        _targetCameraDistance = minDistance * (_targetCameraDistance / MinDistance);
                }
                // The limits are assigned only after both distances were remapped, because the
                // remap reads the old limits.
                MinDistance = minDistance;
                MaxDistance = maxDistance;
            }
        }


        /// <summary>
        /// Cancels a running flight and leaves the camera wherever the last flight step put it.
        /// </summary>
        public void StopFlight()
        {
            if(flight.IsFlying)
                flight.StopAnimation();
        }

        /// <summary>
        /// Handles a change in an object's displayed size while the orrery scales. The camera keeps
        /// the same fraction of the way between Min and Max; for stage-0 solar objects it instead
        /// keeps the same on-screen pixel size. It then clamps, syncs the target and repositions.
        /// </summary>
        public void ChangeCameraOnOrreryProgress(SkyViewerScript.TaggedSkyObject obj, double prevSurfaceRadius)
        {
            if (flight.IsFlying)
                flight.StopAnimation();
            double prevCameraDistance = CameraDistance;
            SkyObject sObj = obj.GetObj();
            SolarObject solarObj = sObj as SolarObject;
            // Position within the old range. For example, 35 in [10,110] is 0.25, which becomes 70
            // in a new range of [20,220]. A zero-width range divides by zero here.
            double creationProgress = MathEx.clamp01((CameraDistance - MinDistance) / (MaxDistance - MinDistance));
            
            UpdateCameraDistances(obj);
            CameraDistance = MinDistance + creationProgress * (MaxDistance - MinDistance);
            // The pixel size the old radius had at the old distance is reapplied to the new real
            // surface radius, so the object keeps its apparent size on screen.
            if (solarObj != null && SkyCore.skyViewer.ZoomStage(obj) == 0)
            {
                double realSurfaceRadius = SkyCore.skyViewer.GetSurfaceRadius(solarObj);
                double height = SkyCore.skyViewer.Height;
                double tan = SkyCore.skyViewer.Tan;
                float pixelSize = SkyUtils.PixelSizeByRadius(height, tan, prevSurfaceRadius, prevCameraDistance);
                CameraDistance = realSurfaceRadius * height / (tan * pixelSize);
            }
            CameraDistance = MathEx.clamp(CameraDistance, MinDistance, MaxDistance);
            // The target is set equal to the distance so Update's smoothing doesn't pull the
            // camera away again.
            _targetCameraDistance = CameraDistance;
            SkyCore.skyViewer.Position = SkyCore.skyViewer.FollowObject.position + relativePosition * CameraDistance;
        }

        /// <summary>
        /// Entry point when the follow object changes. It recomputes the limits without remapping,
        /// and takes the new camera direction from the current viewer position relative to the new
        /// object. A selection then plans a focus flight and a zoom-stage change plans a zoom
        /// flight, and the flight is then started.
        /// </summary>
        public void ChangeCameraOnUpdateFollowObject(SkyViewerScript.TaggedSkyObject prevObj, SkyViewerScript.TaggedSkyObject obj, bool onSelection = false)
        {
            screenTouched = false;
            SkyObject followedObject = obj != null ? obj.GetObj() : null;
            
            UpdateCameraDistances(obj, false);

            // The direction is taken before any flight moves the camera, so the first flight frame
            // continues from the camera's current position. obj must be non-null here.
            relativePosition = (SkyCoreBase.Viewer.Position - followedObject.position);
            double distance = relativePosition.magnitude;
            relativePosition /= distance;

            if (onSelection)
            {
                double tan = SkyCoreBase.Viewer.Tan;
                float height = SkyCoreBase.Viewer.UniversalHeight;
                // A selected object should fill 0.7 of screen height, or 0.5 when it is
                // stationary.
                float pixelSize = (!SkyObjectExtensions.IsStationarSolarObject(followedObject, TimeManager.Instance.JD) ? 0.7f : 0.5f) * SkyCoreBase.Viewer.UniversalHeight;
                double objectSurfaceSize = SkyCore.skyViewer.SurfaceRadius(followedObject);
                _targetCameraDistance = objectSurfaceSize * height / (tan * pixelSize);

                // With no previous object there is no path to plan, so there is a single 3-second
                // leg from nothing to the selection.
                if (prevObj == null)
                    flight.SetAnimation(null, followedObject, _targetCameraDistance, null, 3f);
                else
                    OnFocusChanged(prevObj, obj);
            }
            else
            {

                OnZoomChanged(prevObj, obj);
            }
            // Runs after the legs were planned above, because it starts the flight.
            TuneFlightFinalizer(onSelection);            
        }
        public SkyObject FlyToObject { get { return flight.ToObject; } }
        public SkyObject FlyFromObject{ get { return flight.FromObject; } }
                
        /// <summary>
        /// Updates the simulation speed for the new view, switches trajectories on a selection, and
        /// starts the flight legs set so far.
        /// </summary>
        private void TuneFlightFinalizer(bool onSelection)
        {
            SkyCore.Instance.UpdateSpeedForCurrentView(false);
            if (onSelection)
                TrajectorySwitch(SkyCore.selection.PreviousSelectedObject, SkyCore.selection.SelectedObject);
            flight.Start();
        }

        private void TrajectorySwitch(SkyObject prevObj, SkyObject obj)
        {
            if (obj != null)
            {
                TrajectoryControlles.ShowObjectTrajectory(obj);
            }
            if (prevObj != null)
            {
                // The previous trajectory stays visible only when it belongs to a planet and
                // orbits are shown.
                if (prevObj.type != SkyObjectType.Planet || !States.isOrbits)
                    TrajectoryManager.Instance.HideTrajectory(prevObj.TrajectoryObject, SkyCore.skyViewer);
            }
        }

        /// <summary>
        /// Called by the flight on each animation step. It copies the flight's look state to the
        /// viewer and keeps relativePosition consistent with it, so Update continues smoothly when
        /// the flight ends.
        /// </summary>
        private void OnFlightUpdated()
        {
            var followedObject = SkyCore.skyViewer.FollowObject;
            CameraDistance = flight.LookDistance;
            // The camera is placed behind LookPoint along the view direction with the extra
            // rotation undone, at LookDistance.
            SkyCore.skyViewer.Position = flight.LookPoint - (QuaternionD.Inverse(flight.LookExtRotation) * flight.LookRotation * Vector3D.forward) * CameraDistance;
            SkyCore.skyViewer.Rotation = flight.LookRotation;
            SkyCore.skyViewer.ExtRotation = flight.LookExtRotation;
            relativePosition = -((followedObject.position - SkyCore.skyViewer.Position).normalized);
        }

        /// <summary>
        /// Puts the camera in a given state. An optional distance and rotation are applied, a
        /// running flight is stopped if anything was fixed or stopAnimation is set, and the target
        /// distance is synced. The camera is then placed on the view axis of the followed object.
        /// </summary>
        public void FixCamera(double? fixDistance, QuaternionD? fixRotation, bool stopAnimation = false)
        {
            if (SkyCore.selection.SelectedObject != SkyCore.selection.PreviousSelectedObject)
                TrajectorySwitch(SkyCore.selection.PreviousSelectedObject, SkyCore.selection.SelectedObject);
            var followedObject = SkyCore.skyViewer.FollowObject;
            if (fixRotation != null)
                SkyCore.skyViewer.Rotation = fixRotation.Value;
            if(fixDistance != null)
            {
                CameraDistance = fixDistance.Value;
                _targetCameraDistance = fixDistance.Value;
            }
            else
            {
                _targetCameraDistance = CameraDistance;
            }
            // The camera is repositioned only in the cases that stop the flight. Otherwise it
            // keeps its position and only relativePosition is rebased.
            if (fixRotation != null || fixDistance != null || stopAnimation)
            {
                flight.StopAnimation();
                SkyCore.skyViewer.Position = followedObject.position - SkyCore.skyViewer.Rotation * Vector3D.forward * CameraDistance;
            }
            relativePosition = -(SkyCore.skyViewer.Rotation * Vector3D.forward);
            // Restarts the Julian-day delta so orbital co-rotation doesn't apply the time jump
            // that happened before the fix.
            prevJD = TimeManager.Instance.JD;
            UpdateCameraDistances(SkyCore.skyViewer.FollowTaggedObject, false);
        }

        #endregion METHODS





        // Update is called once per frame

        
        public void Update()
        {
            // Per-frame camera step, done in order: limits, zoom smoothing and stage requests,
            // orbital co-rotation, user rotation with elevation limits for stationary or launching
            // objects, auto-aiming, transform write, near plane, and finally the flight tick.
            bool isFlying = flight.IsFlying;
            // Input rotation and zoom work while no flight runs, or during the initial flight, and
            // only while mouseEnabled is true.
            cameraControl.MouseControl = (!isFlying || SkyCore.Instance.InitialFlight) && mouseEnabled;
            if (cameraControl.Busy && !isFlying)
            {
                screenTouched = true;

            }
            // Holds the selected object; it is used below only for the near-plane distance.
            var lastFollowObject = SkyCore.selection.SelectedObject;
            var followedObject = SkyCore.skyViewer.FollowObject;

            // Applies the mission-orbit override every frame with remapping, as the selected
            // object's orbit radius changes over time.
            UpdateCameraDistances();

            curJD = TimeManager.Instance.JD;
            deltaJD = curJD - prevJD;
            _realCameraDistance = CameraDistance;
            // Cleared every frame, so a stage request lasts for one frame only.
            SkyCore.skyViewer.followStageDelta = 0;
            if (!isFlying) // Если летим и приближаем, не надо менять наше текущее положение
            {
                // The zoom factor from input multiplies the target, so repeated input compounds.
                _targetCameraDistance *= cameraControl.CurrentDistanceCoef;

                double _targetCameraDistanceClamped;
                // The soft limits let the view overshoot down to 0.7·MinDistance and up to
                // 2·MaxDistance.
                _targetCameraDistanceClamped = ClampRubber(_targetCameraDistance, MinDistance, MaxDistance,  MinDistance * 0.7, MaxDistance * 2);
                
                // Exponential smoothing toward the clamped target. For example, real 100 and
                // target 200 give 100·0.4 + 200·0.6 = 160.
                _realCameraDistance = _realCameraDistance * (1 - _realDistanceRubberStep) + _targetCameraDistanceClamped * _realDistanceRubberStep;

                if (!cameraControl.Busy)
                {
                    // After user input, an overshoot beyond 1.5·Max asks for the parent stage and
                    // one below 0.9·Min for the child stage, each only if that direction is
                    // available. Both thresholds lie within the soft limits above.
                    if (screenTouched)
                    {
                        if (_realCameraDistance > MaxDistance * 1.5 && stageUpAvailable)
                        {
                            SkyCore.skyViewer.followStageDelta = +1;
                        }
                        else if (_realCameraDistance < MinDistance * 0.9f && stageDownAvailable)
                        {
                            SkyCore.skyViewer.followStageDelta = -1;
                        }
                    }

                    // With input released, the target springs 40% of the way back into range each
                    // frame. For example, 150 against a max of 100 becomes 150·0.6 + 100·0.4 =
                    // 130.
                    _targetCameraDistance = _targetCameraDistance * (1 - _targetDistanceRubberStep) + Clamp(_targetCameraDistance, MinDistance, MaxDistance) * _targetDistanceRubberStep;

                    // The stage flags are refreshed only when the real distance has settled within
                    // 1% of the target.
                    if (Math.Abs(_realCameraDistance - _targetCameraDistance) / _targetCameraDistance < 0.01)
                    {
                        stageUpAvailable = Math.Abs(_realCameraDistance - MaxDistance) / MaxDistance < 0.01;
                        stageDownAvailable = Math.Abs(_realCameraDistance - MinDistance) / MinDistance < 0.01;
                    }
                }

                CameraDistance = _realCameraDistance;
            }
            QuaternionD localEffectRotation = QuaternionD.identity;
            // Objects without a trajectory, or with a period of 0, get no co-rotation.
            var followedObjTrajectoryPeriod = followedObject.TrajectoryObject != null ? followedObject.TrajectoryObject.TrajectoryPeriod(curJD) : 0;


            if (!isFlying && followedObjTrajectoryPeriod != 0)
            {
                // Missions and satellites turn with their base body: the change in its local
                // rotation between the two Julian days is applied to the camera.
                if (followedObject.type == SkyObjectType.Mission || followedObject.type == SkyObjectType.Satellite)
                {
                    var missionObject = followedObject as SolarObject;
                    QuaternionD prevQuat = missionObject.baseObject.GetLocalRotation(prevJD);
                    QuaternionD curQuat = missionObject.baseObject.GetLocalRotation(curJD);
                    localEffectRotation = curQuat * QuaternionD.Inverse(prevQuat);
                }
                else
                {
                    // The orbit normal comes from the current position crossed with a short step
                    // along the orbit, a thousandth of a period ahead.
                    Vector3D followedObjTrajectoryPosition = followedObject.TrajectoryObject.TrajectoryPosition(curJD, false);
                    Vector3D followedObjNextTrajectoryPosition = followedObject.TrajectoryObject.TrajectoryPosition(curJD + followedObjTrajectoryPeriod / 1000, false);
                    Vector3D orbitPlaneNormal = Vector3D.Cross(followedObjTrajectoryPosition, followedObjNextTrajectoryPosition - followedObjTrajectoryPosition);
                    Vector3D orbitNormal = orbitPlaneNormal.normalized;
                    Vector3D retroOrbitNormal = -orbitNormal;
                    // Angle covered along the orbit in deltaJD. For example, a period of 365.25
                    // days and a step of 1 day give about 0.0172 rad (about 1°). Rotating by −t
                    // about the reversed normal equals rotating by t about the normal.
                    double t = followedObjTrajectoryPeriod == 0 ? 0 : 2 * Math.PI * deltaJD / followedObjTrajectoryPeriod;

                    localEffectRotation = QuaternionD.AngleAxis(-t, retroOrbitNormal);
                }
            }

            // During a flight the flight's look state replaces input and co-rotation. The inverse
            // here uses the viewer's ExtRotation from before this frame's update.
            if (isFlying)
            {
                CameraDistance = flight.LookDistance;
                SkyCore.skyViewer.Position = flight.LookPoint - (QuaternionD.Inverse(SkyCore.skyViewer.ExtRotation) * flight.LookRotation * Vector3D.forward) * CameraDistance;
                SkyCore.skyViewer.Rotation = flight.LookRotation;
                SkyCore.skyViewer.ExtRotation = flight.LookExtRotation;
                relativePosition = -((followedObject.position - SkyCore.skyViewer.Position).normalized);
            }
            else
            {
                Vector3D followedObjectPosition = followedObject.position;

                // User rotation is applied after orbital co-rotation, and the same combined
                // rotation later turns the view.
                QuaternionD combinedQuat = cameraControl.MainRotation * localEffectRotation;

                Vector3D prevRelPos = relativePosition;
                relativePosition = (combinedQuat * relativePosition).normalized;
                var orbitalSelection = SkyObjectExtensions.IsSolarObjectAtLaunch(followedObject, TimeManager.Instance.JD);
                var stationar = SkyObjectExtensions.IsStationarSolarObject(followedObject, TimeManager.Instance.JD);
                
                
                if (stationar || orbitalSelection)
                {
                    // Stationary and launching objects are viewed relative to a local up axis: the
                    // object's own up by default.
                    Vector3D upVector = (SkyObjectExtensions.GetLocalRotation(followedObject, TimeManager.Instance.JD) * Vector3D.up).normalized;

                    // For a launching object whose local forward points within about 37° of the
                    // direction away from its parent (dot > 0.8), that radial direction becomes
                    // up.
                    if (orbitalSelection)
                    {
                        var parent = SkyObjectExtensions.GetParent(followedObject, TimeManager.Instance.JD);
                        if (parent != null)
                        {
                            Vector3D localUpVector = (SkyObjectExtensions.GetLocalRotation(followedObject, TimeManager.Instance.JD) * Vector3D.forward).normalized;
                            Vector3D orbitDirection = (followedObject.position - parent.position).normalized;
                            if (Vector3D.Dot(localUpVector, orbitDirection) > 0.8)
                                upVector = orbitDirection;
                        }
                    }

                    // Stationary objects rebuild the user rotation around the local up. The camera
                    // keeps only the orbital part, then adds the input's tilt within the vertical
                    // plane containing up, then its turn about up. Mixed rolls in the input are
                    // dropped.
                    if (stationar)
                    {
                        relativePosition = localEffectRotation * prevRelPos;

                        Vector3D flyT = relativePosition;
                        Vector3D flyT2 = cameraControl.MainRotation * relativePosition;

                        QuaternionD quat1 = QuaternionD.identity;
                        QuaternionD quat2 = QuaternionD.identity;

                        // Projecting both directions onto the plane normal to up × direction
                        // isolates the tilt toward or away from up.
                        Vector3D normal = Vector3D.Cross(upVector, flyT);
                        Vector3D normalized1 = normal.normalized;
                        Vector3D vectorInPlane1 = (flyT - Vector3D.Dot(flyT, normalized1) * normalized1).normalized;
                        Vector3D vectorInPlane2 = (flyT2 - Vector3D.Dot(flyT2, normalized1) * normalized1).normalized;
                        
                        quat1 = QuaternionD.FromToRotation(vectorInPlane1, vectorInPlane2);
                        
                        relativePosition = (quat1 * relativePosition).normalized;

                        
                        // Projecting onto the plane normal to up isolates the turn around up.
                        Vector3D normal2 = upVector;
                        Vector3D vectorInPlane12 = (flyT - Vector3D.Dot(flyT, normal2) * normal2).normalized;
                        Vector3D vectorInPlane22 = (flyT2 - Vector3D.Dot(flyT2, normal2) * normal2).normalized;

                        quat2 = QuaternionD.FromToRotation(vectorInPlane12, vectorInPlane22);

                        relativePosition = (quat2 * relativePosition).normalized;
                        // The view rotation is rebuilt from the same parts so that the view turns
                        // exactly as the direction did.
                        combinedQuat = quat2 * quat1 * localEffectRotation;
                    }

                    // Angle between the camera direction and up. It is kept between 27° and 77.4°;
                    // launching objects have no lower bound.
                    Vector3D flyT3 = relativePosition;
                    QuaternionD quat3 = QuaternionD.FromToRotation(flyT3, upVector);

                    double angle;
                    Vector3D axis;
                    quat3.GetAxisAngleAbs(out axis, out angle);
                    double angleMax = (Math.PI / 180.0) * 77.4;
                    double angleMin = (Math.PI / 180.0) * 27.0;
                    if(angle > angleMax || (angle < angleMin && !orbitalSelection))
                    {
                        double prevAngle = angle;
                        // Soft clamp of the angle with hard limits of 0.7·27° and 1.15·77.4°. For
                        // example, 85° gives k ≈ 0.098 and becomes about 84.3°; blended 90% toward
                        // that, it gives about 84.4° this frame.
                        double angleClamped = ClampRubber(prevAngle, angleMin, angleMax, 0.7f * angleMin, 1.15f * angleMax);

                        double angle_final = prevAngle * (1 - _angleRubberStep) + angleClamped * _angleRubberStep;
                        
                        // While the user is dragging, the clamped angle applies at once with no
                        // easing.
                        if (cameraControl.Busy)
                            angle_final = angleClamped;

                        // The direction is rebuilt by turning up by the final angle about the same
                        // axis, and the view gets the same correction.
                        QuaternionD angleClampQuat = QuaternionD.AngleAxis(-angle_final, axis).normalized;
                        
                        Vector3D flyT4 = relativePosition;
                        relativePosition = (angleClampQuat * upVector).normalized;
                        combinedQuat = QuaternionD.FromToRotation(flyT4, relativePosition) * combinedQuat;
                    }
                }
                // Places the camera on the followed object's current position, so the object's own
                // motion is followed automatically.
                SkyCore.skyViewer.Position = followedObjectPosition + relativePosition * CameraDistance;
                // Pre-multiplying turns the existing view by the same rotation the direction went
                // through.
                SkyCore.skyViewer.Rotation = combinedQuat * SkyCore.skyViewer.Rotation;
            }
            // Auto-aim runs only without a flight, after the position is final.
            if (!isFlying)
                AutoRotation(followedObject);

            // The Unity transform takes the double-precision viewer position as a float vector.
            MainCameraTransform.localPosition = (Vector3)SkyCore.skyViewer.Position;








            {
                // Saves this frame's Julian day for next frame's co-rotation delta.
                prevJD = curJD;

                // Height above the followed object's surface. If the camera is inside that radius,
                // the tracked object's surface is used instead.
                double r = CameraDistance - SkyCore.skyViewer.SurfaceRadius(followedObject);

                if (r < 0)	
                    r = CameraDistance - SkyCore.skyViewer.SurfaceRadius(SkyCore.skyViewer.TrackedObject);
            
                // Distance from the camera to the selected object's surface, which may be nearer
                // than the followed one.
                double r2 = Math.Abs((SkyCore.skyViewer.Position - lastFollowObject.position).magnitude - SkyCore.skyViewer.SurfaceRadius(lastFollowObject));
                // The near plane is a tenth of the nearer surface distance, kept within [1e-6,
                // 10]. For example, 50 and 200 give 5, while 500 gives 50, which is cut to 10.
                float z = (float)Math.Min(r, r2)/ 10.0f;
                
                z = Mathf.Clamp(z, 0.000001f, 10.0f);
                ZNear  = z;
                SetZNear();
            }
            // The flight advances last, after the manual step for this frame.
            flight.Update();
        }

        /// <summary>
        /// Aims the view at the current object when it drifts toward the screen edge. Otherwise it
        /// applies the controller's extra rotation, eased as the object moves off-center. It
        /// records the remaining offset as ExtRotation, and levels the horizon for stationary
        /// objects.
        /// </summary>
        private void AutoRotation(SkyObject currentObject)
        {
            QuaternionD cameraMatrix = cameraControl.ExtRotation * SkyCore.skyViewer.Rotation;
            Vector3D objDirection = currentObject.GetDirection(SkyCore.skyViewer);

            // Screen-space offset of the object from the screen center under the combined view
            // rotation.
            Vector3D objOffset = MathEx.WorldToScreenCenteredPoint(objDirection, cameraMatrix, SkyCore.skyViewer.Tan);

            double objPixelSize = SkyCore.skyViewer.PixelSize(currentObject);
            Vector3D screenCenter = new Vector3D(Screen.width, Screen.height, 0.0d) / 2.0;

            // A quarter of the screen size. An object's edge within this of the center counts as
            // centered.
            Vector3D size_old = screenCenter / 2.0;

            // Offset of the object's nearer edge from the center, or 0 when the object covers the
            // center on that axis.
            double objOffsetX = System.Math.Max(System.Math.Abs(objOffset.x) - (objPixelSize / 2.0), 0.0);
            double objOffsetY = System.Math.Max(System.Math.Abs(objOffset.y) - (objPixelSize / 2.0), 0.0);
            Vector3D maxOffset = new Vector3D(objOffsetX, objOffsetY, 0.0);

            // 0 within the quarter-screen zone, rising to 1 at the screen edge, taking the worse
            // axis. For example, on a 1920-wide screen an edge at 750 gives (750−480)/480 ≈ 0.56.
            double coef = System.Math.Max(MathEx.clamp01((maxOffset.x - size_old.x) / (screenCenter.x - size_old.x)),
				                          MathEx.clamp01((maxOffset.y - size_old.y) / (screenCenter.y - size_old.y)));

            // Without touch and with coef above 0.3, the view slerps toward the object by
            // max(about 0.001, about 0.02·(coef−0.3)). For example, coef 0.56 gives about 0.005 of
            // the way per frame.
            if (!cameraControl.touched && coef > 0.3)
            {
                QuaternionD objDirQuat = QuaternionD.LookRotation((currentObject.position - SkyCore.skyViewer.Position).normalized, SkyCore.skyViewer.Up);
				SkyCore.skyViewer.Rotation = QuaternionD.Slerp(cameraMatrix, objDirQuat, System.Math.Max(0.0010000000474974513, 0.019999999552965164 * (coef - 0.30000001192092896)));
            } else
            {
                // Otherwise the controller's extra rotation is applied, scaled down as coef grows,
                // so an object near the edge gets less extra turn.
                QuaternionD extCarrier = QuaternionD.Slerp((QuaternionD)Quaternion.identity, cameraControl.ExtRotation, 1.0 - coef);
                SkyCore.skyViewer.Rotation = extCarrier * SkyCore.skyViewer.Rotation;
            }

            // ExtRotation stores the turn from the direction to the followed object to the view
            // forward. OnFlightUpdated and Update undo it when placing the camera.
            SkyCore.skyViewer.ExtRotation = QuaternionD.FromToRotation((SkyCore.skyViewer.FollowObject.position - SkyCore.skyViewer.Position).normalized, SkyCore.skyViewer.Forward);

            // For stationary objects the view is first reduced to its base without ExtRotation.
            // The camera up is then compared with the object's up projected perpendicular to the
            // view.
            if (SkyObjectExtensions.IsStationar(currentObject))
            {
                Vector3D upVector = (SkyObjectExtensions.GetLocalRotation(currentObject, TimeManager.Instance.JD) * Vector3D.up).normalized;
                QuaternionD allRotationQuat =  SkyCore.skyViewer.Rotation;
                SkyCore.skyViewer.Rotation = QuaternionD.Inverse(SkyCore.skyViewer.ExtRotation) * SkyCore.skyViewer.Rotation;
                Vector3D lookAtDir = SkyCore.skyViewer.Forward;

                Vector3D upPerpendicularToForwardVector = (upVector - (lookAtDir * Vector3D.Dot(lookAtDir, upVector))).normalized;
                Vector3D upCameraVector = SkyCore.skyViewer.Up;
                QuaternionD horizontLookAtQuaternion = QuaternionD.FromToRotation(upCameraVector, upPerpendicularToForwardVector);

                double angle;
                Vector3D axis;
                horizontLookAtQuaternion.GetAxisAngleAbs(out axis, out angle);

                // Above 0.02 rad (about 1.15°) of roll, the horizon is leveled and the view is
                // pitched 5° down about its right axis, and ExtRotation is recomputed for the new
                // view.
                if (angle > 0.02)
                {
                    QuaternionD target = (horizontLookAtQuaternion * SkyCore.skyViewer.Rotation).normalized;

                    double val = 5 * Math.PI / 180.0;
                    QuaternionD offQuatX = QuaternionD.AngleAxis(-val, target * Vector3D.right);


                    SkyCore.skyViewer.Rotation = offQuatX * target;
                    SkyCore.skyViewer.ExtRotation = QuaternionD.FromToRotation((SkyCore.skyViewer.FollowObject.position - SkyCore.skyViewer.Position).normalized, SkyCore.skyViewer.Forward);
                }
                else
                {
                    // Within tolerance, the rotation from before the reduction is restored
                    // unchanged.
                    SkyCore.skyViewer.Rotation = allRotationQuat;
                }
            }



        }

        /// <summary>
        /// Rebuilds the projection for a near distance. The half extents at the near plane are
        /// tan·zNear vertically and that times the pixel aspect ratio horizontally, and they feed
        /// an infinite-far perspective matrix.
        /// </summary>
        public void SetZNear(float zNear)
        {
            // Far clip plane value set on the camera: 1e14 when zNear is above 0.01, otherwise
            // 1e10. The projection itself has no far limit.
            float farClipPlane = zNear > 0.01f ? 100000000000000f : 10000000000f;
            float y = Tangent * zNear;
            float x = Tangent * zNear * ((float)MainCamera.pixelWidth / (float)MainCamera.pixelHeight);

            // Full widths are passed, so m00 = 2n/(2x) = 1/(tan·aspect) and m11 = 1/tan,
            // independent of zNear.
            Matrix4x4 persp2 = GetInfiniteMatrix(x * 2, y * 2, zNear);

            UpdateCameraView(MainCamera, persp2, zNear, farClipPlane);

            ZNear = zNear;
        }

        /// <summary>
        /// Reapplies the stored ZNear, for example after the pixel size changes.
        /// </summary>
        public void SetZNear()
        {
            SetZNear(ZNear);
        }

        //----------------------------------
        public void SetCamerasRotation(Quaternion q)
        {
            // GalaCamera is optional and gets the same rotation when present.
            MainCameraTransform.rotation = q;
            if (GalaCamera != null) GalaCamera.transform.rotation = q;
        }

        public void SetFieldOfView(float fov)
        {
            // Sets the field of view on the camera only. Tangent and InverseTangent stay as
            // computed in Awake.
            MainCamera.fieldOfView = fov;
            if (GalaCamera != null) GalaCamera.fieldOfView = fov;
        }

        //------------------------------
        public static void UpdateCameraView(Camera camera, Matrix4x4 matrixMain, float zNear, float zFar)
        {
            // The explicit matrix replaces Unity's own projection. The clip plane fields are also
            // set to the same values.
            camera.projectionMatrix = matrixMain;
            camera.nearClipPlane = zNear;
            camera.farClipPlane = zFar;
        }

        /// <summary>
        /// Standard OpenGL-style perspective matrix with the far plane taken to infinity.
        /// −(f+n)/(f−n) tends to −1 and −2fn/(f−n) tends to −2n, so depth never clips at the far
        /// end.
        /// </summary>
        public static Matrix4x4 GetInfiniteMatrix(float width, float height, float near)
        {
            Matrix4x4 result = new Matrix4x4();
            result[0, 0] = (2.0F * near) / width;
            result[0, 1] = 0;
            result[0, 2] = 0;
            result[0, 3] = 0;

            result[1, 0] = 0;
            result[1, 1] = (2.0F * near) / height;
            result[1, 2] = 0;
            result[1, 3] = 0;

            result[2, 0] = 0;
            result[2, 1] = 0;
            result[2, 2] = -1;
            result[2, 3] = -2.0F * near;

            result[3, 0] = 0;
            result[3, 1] = 0;
            result[3, 2] = -1;
            result[3, 3] = 0;
            //----------------------------------------
            return result;
        }

        /// <summary>
        /// Plans the flight to a newly selected object as up to four chained legs. After each leg,
        /// fromObject moves to that leg's destination so the next leg starts there. The legs are:
        /// out of the old object's local view if needed, up to a common parent, to the new object's
        /// parent if it needs a preflight, and finally to the object. Without a common parent it
        /// goes through the sun or the old object, for stars and the like.
        /// </summary>
        private void OnFocusChanged(SkyViewerScript.TaggedSkyObject prevObj, SkyViewerScript.TaggedSkyObject obj)
        {
            SkyObject prevSkyObj = prevObj != null ? prevObj.GetObj() : null;
            SkyObject skyObj = obj != null ? obj.GetObj() : null;
            double currentJD = TimeManager.Instance.JD;
            // When the selection also jumps in time, target-side rotations and parents are taken
            // at the target Julian day.
            double targetJD = SkyCore.selection.targetSelectTime.HasValue ? SkyCore.selection.targetSelectTime.Value.TargetJD(skyObj) : currentJD;
            Debug.Log("OnfocusChanged: " + currentJD + " -> " + targetJD);
            float height = SkyCoreBase.Viewer.UniversalHeight;
            double tan = SkyCoreBase.Viewer.Tan;
            float pixelSize = 0.5f * SkyCoreBase.Viewer.UniversalHeight;
            SkyObject fromObject = prevSkyObj;
            SkyObject toObject = skyObj;
            double toDistance = _targetCameraDistance;
            QuaternionD? flyToQuaternion = null;

            // A clicked object counts as visible. Otherwise it counts when it is really visible
            // and its projected point lies in front of the camera and inside the screen.
            bool alreadyVisible = SkyCore.selection.SelectedByClick;
            if (!alreadyVisible && SkyCore.skyViewer.GetRealVisibility(skyObj))
            {
                Vector3D objectDirection = skyObj.position - SkyCoreBase.Viewer.Position;
                QuaternionD viewRotation = SkyCoreBase.Viewer.Rotation;
                Vector3D screenPoint = CaptionsScript.FastWorldToScreenPoint(ref objectDirection, ref viewRotation, tan);
                if (screenPoint.z > 0 && Math.Abs(screenPoint.x - Screen.width / 2) < Screen.width / 2 && Math.Abs(screenPoint.y - Screen.height / 2) < Screen.height / 2)
                    alreadyVisible = true;
            }

            // Leaving an object that needs a preflight starts with a leg to its parent. That leg
            // looks down the object's local −up, with its surface filling half the screen height.
            if (SkyObjectExtensions.PreflightRequired(fromObject, currentJD, alreadyVisible) && fromObject != toObject)
            {
                Vector3D lookDirection = -(SkyObjectExtensions.GetLocalRotation(fromObject, currentJD) * Vector3D.up);
                Vector3D cameraForward = SkyCore.skyViewer.Rotation * Vector3D.forward;
                Vector3D cameraUp = SkyCore.skyViewer.Rotation * Vector3D.up;
                Vector3D upVector = Vector3D.up;
                if (Vector3D.Dot(cameraForward, cameraUp) != 0)
                {
                    // Picks k so that k·forward + cameraUp has the same component along the look
                    // direction as world up. For example, with dot(world up, L) = 0.5,
                    // dot(cameraUp, L) = 0.1 and dot(forward, L) = 0.8, k = 0.5.
                    double k = (Vector3D.Dot(upVector, lookDirection) - Vector3D.Dot(cameraUp, lookDirection)) / Vector3D.Dot(cameraForward, lookDirection);
                    upVector = k * cameraForward + cameraUp;
                }
                else
                {
                    double k = (Vector3D.Dot(upVector, lookDirection) - Vector3D.Dot(cameraForward, lookDirection)) / Vector3D.Dot(cameraUp, lookDirection);
                    upVector = cameraForward + k * cameraUp;
                }
                QuaternionD targetMiddleQuaternion = QuaternionD.LookRotation(lookDirection, upVector).normalized;
                SkyObject parent = SkyObjectExtensions.GetParent(fromObject, currentJD);
                double parentSurfaceSize = SkyCore.skyViewer.SurfaceRadius(parent);
                double parentDistance = parentSurfaceSize * height / (tan * pixelSize);
                if (logFlight)
                    Debug.LogError("FlightAnimation 1");
                flight.SetAnimation(fromObject, parent, parentDistance, () => targetMiddleQuaternion, 3f);
                fromObject = parent;
            }

            // A target needing a preflight makes its parent the destination. The final view looks
            // down −local up with local forward as up.
            if (SkyObjectExtensions.PreflightRequired(toObject, targetJD, false) && fromObject != toObject)
            {
                QuaternionD toLocalRotation = SkyObjectExtensions.GetLocalRotation(toObject, targetJD);
                Vector3D lookDirection = -(SkyObjectExtensions.GetLocalRotation(toObject, targetJD) * Vector3D.up);
                if (logFlight)
                    Debug.LogError("Calculate rotation for to-preflight");
                Vector3D upVector = toLocalRotation * Vector3D.forward;
                flyToQuaternion = QuaternionD.LookRotation(lookDirection, upVector).normalized;
                toObject = SkyObjectExtensions.GetParent(toObject, targetJD);
                double parentSurfaceSize = SkyCore.skyViewer.SurfaceRadius(toObject);
                toDistance = parentSurfaceSize * height / (tan * pixelSize);
            }

            // A visible target is reached directly from the current object. Otherwise the shared
            // parent is found, with each object taken at its own Julian day.
            SkyObject commonParent = alreadyVisible ? fromObject : SkyObjectExtensions.GetCommonParentWithDifferentJD(fromObject, toObject, currentJD, targetJD);
            if (commonParent != null)
            {
                if (fromObject == toObject)
                {
                    if (logFlight)
                        Debug.LogError("Same object flight");
                    // Staying at the same object with a preflight looks mostly along local
                    // forward, tilted 0.2 against local up.
                    if (SkyObjectExtensions.PreflightRequired(toObject, targetJD, false))
                    {
                        if (logFlight)
                            Debug.LogError("Same object flight with preflight");
                        Vector3D forward = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.forward;
                        Vector3D up = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.up;
                        flyToQuaternion = QuaternionD.LookRotation((forward * 0.8 - up * 0.2).normalized, up);
                    }
                    if (!alreadyVisible || fromObject == skyObj)
                    {
                        if (logFlight)
                            Debug.LogError("FlightAnimation 2");
                        if (flyToQuaternion.HasValue)
                            flight.SetAnimation(fromObject, toObject, toDistance, () => flyToQuaternion.Value, 3f);
                        else
                            flight.SetAnimation(fromObject, toObject, toDistance, null, 3f);
                    }
                }
                else
                {
                    // Parent distance fits the farther of the two objects' distances from the
                    // parent to 0.8 of screen height.
                    double parentOrbitSize = Math.Max((fromObject.position - commonParent.position).magnitude, (toObject.position - commonParent.position).magnitude);
                    float orbitPixelSize = maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                    double parentDistance = parentOrbitSize * height / (tan * orbitPixelSize);
                    QuaternionD parentRotation = SkyObjectExtensions.GetLocalRotation(commonParent, targetJD);
                    // Looks down the parent's −up, with the bisector of the two objects'
                    // directions from the parent as screen up, so both objects lie in view.
                    Vector3D parentDown = -(parentRotation * Vector3D.up).normalized;
                    Vector3D middleDirection = (skyObj.position - commonParent.position).normalized + (fromObject.position - commonParent.position).normalized;
                    middleDirection = middleDirection.normalized;
                    QuaternionD targetParentQuaternion = QuaternionD.LookRotation(parentDown, middleDirection).normalized;
                    if (!alreadyVisible)
                    {
                        if (logFlight)
                            Debug.LogError("FlightAnimation 3");
                        flight.SetAnimation(fromObject, commonParent, parentDistance, () => targetParentQuaternion, 3f);
                        // On reaching the common parent, a pending time jump is applied to the
                        // selection and cleared, so later legs use the target time.
                        flight.SetAnimationEndAction(() =>
                        {
                            if (SkyCore.selection.targetSelectTime.HasValue)
                            {
                                SkyCore.selection.targetSelectTime.Value.Select(skyObj);
                                SkyCore.selection.targetSelectTime = null;
                                Debug.Log("SET SELECTED TIME");
                            }
                        });
                        fromObject = commonParent;
                    }
                    if (flyToQuaternion.HasValue)
                    {
                        if (!alreadyVisible)
                        {
                            if (logFlight)
                                Debug.LogError("FlightAnimation 4");
                            flight.SetAnimation(fromObject, toObject, toDistance, () => flyToQuaternion.Value, 3f);
                            fromObject = toObject;
                        }
                    }
                    else
                    {
                        // When the leg ends where it started, the view faces away from the
                        // previous selection; otherwise it looks along the travel direction.
                        Vector3D flyDirection;
                        if (toObject == fromObject)
                            flyDirection = -(toObject.position - prevSkyObj.position).normalized;
                        else
                            flyDirection = (toObject.position - fromObject.position).normalized;
                        Vector3D upVector = -parentDown;
                        QuaternionD targetQuaternion = QuaternionD.LookRotation(flyDirection, upVector).normalized;
                        if (logFlight)
                            Debug.LogError("FlightAnimation 5");
                        flight.SetAnimation(fromObject, toObject, toDistance, () => targetQuaternion, 3f);
                        fromObject = toObject;
                    }
                }
                // Final leg to the selection, unless an earlier leg already ends there.
                if (fromObject != skyObj)
                {
                    bool useTargetRotation = true;
                    // A visible target that had a to-side preflight but needs none as visible
                    // keeps its own orientation; no target rotation is passed.
                    if (alreadyVisible && flyToQuaternion.HasValue && !SkyObjectExtensions.PreflightRequired(skyObj, targetJD, alreadyVisible))
                    {
                        if (logFlight)
                            Debug.LogError("Set target quaternion to NULL, flyTo = " + skyObj.name);
                        useTargetRotation = false;
                    }
                    QuaternionD targetQuaternion = QuaternionD.identity;
                    if (useTargetRotation)
                    {
                        QuaternionD localRotation = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD);
                        Vector3D forward = localRotation * Vector3D.forward;
                        Vector3D up = localRotation * Vector3D.up;
                        // Default final view looks mostly along local forward, dipped 0.2 toward
                        // −up.
                        targetQuaternion = QuaternionD.LookRotation((forward * 0.8 - up * 0.2).normalized, up);
                        if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, targetJD))
                        {
                            SkyObject launchParent = SkyObjectExtensions.GetParent(skyObj, targetJD);
                            if (launchParent != null)
                            {
                                Vector3D parentDirection = (skyObj.position - launchParent.position).normalized;
                                // A launching object whose forward points within about 37° of the
                                // radial direction is viewed with both axes flipped, so the camera
                                // faces back toward the parent.
                                if (Vector3D.Dot(forward, parentDirection) > 0.8)
                                {
                                    forward = -forward;
                                    up = -up;
                                }
                                targetQuaternion = QuaternionD.LookRotation(forward.normalized, up.normalized);
                            }
                        }
                    }
                    if (logFlight)
                        Debug.LogError("FlightAnimation 6");
                    // Stationary objects end pitched 5° down. The flight also gets that extra
                    // rotation as its final ExtRotation.
                    if (SkyObjectExtensions.IsStationar(skyObj))
                    {
                        QuaternionD q = targetQuaternion;
                        QuaternionD extrot = QuaternionD.AngleAxis(-5 * Math.PI / 180.0, q * Vector3D.right);
                        flight.SetAnimation(fromObject, skyObj, _targetCameraDistance, () => extrot * q, 3f);
                        flight.SetFinalExtRotation(extrot);
                    }
                    else if (useTargetRotation)
                        flight.SetAnimation(fromObject, skyObj, _targetCameraDistance, () => targetQuaternion, 3f);
                    else
                        flight.SetAnimation(fromObject, skyObj, _targetCameraDistance, null, 3f);
                }
            }
            else
            {
                bool fromStar = prevSkyObj is Star;
                bool toStar = skyObj is Star;
                float duration = 1f;
                SkyObject middleObject;
                double middleDistance;
                // Moving between a star and a non-star passes the sun at 2e7 for 1 second. Other
                // cases pass the previous object at 10000 for 0.5 seconds.
                if (toStar && !fromStar || fromStar && !toStar)
                {
                    middleObject = Objects.sun;
                    middleDistance = 2e7;
                }
                else
                {
                    middleObject = prevSkyObj;
                    middleDistance = 10000;
                    duration = 0.5f;
                }
                // There is no middle leg from star to star.
                if (!fromStar || !toStar)
                {
                    if (logFlight)
                        Debug.Log("flight not between stars " + prevSkyObj.Title + " -> " + middleObject.Title);
                    flight.SetAnimation(prevSkyObj, middleObject, middleDistance, null, duration);
                }
                if (toStar)
                {
                    if (logFlight)
                        Debug.Log("flight from " + middleObject.Title + " to " + skyObj.Title);
                    Vector3D starDirection = (skyObj.position - SkyCore.skyViewer.Position).normalized;
                    QuaternionD lookAtStar = QuaternionD.LookRotation(starDirection, Vector3D.up);
                    double angle = QuaternionD.Angle(SkyCore.skyViewer.Rotation, lookAtStar);
                    if (logFlight)
                        Debug.Log("flight zoom to " + skyObj.Title);
                    // The final star leg turns to face the star, taking angle/π seconds with at
                    // least 0.5. For example, 3π/4 takes 0.75 s.
                    flight.SetAnimation(middleObject, skyObj, _targetCameraDistance, () => lookAtStar, Math.Max(0.5f, (float)Math.Abs(angle / Math.PI)));
                }
                else
                {
                    SkyObject toParent = SkyObjectExtensions.GetParent(skyObj, targetJD);
                    // A non-star target needing a preflight is reached through its parent, with
                    // the same launch flip and stationary pitch as the final leg above.
                    if (SkyObjectExtensions.PreflightRequired(skyObj, targetJD, false))
                    {
                        Vector3D lookDirection = -(SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.up);
                        if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, targetJD))
                        {
                            SkyObject launchParent = SkyObjectExtensions.GetParent(skyObj, targetJD);
                            if (launchParent != null)
                                lookDirection = -(skyObj.position - launchParent.position).normalized;
                        }
                        QuaternionD flyToParentQuaternion = QuaternionD.LookRotation(lookDirection, Vector3D.up).normalized;
                        double parentSurfaceSize = SkyCore.skyViewer.SurfaceRadius(toParent);
                        toDistance = parentSurfaceSize * height / (tan * pixelSize);
                        flight.SetAnimation(middleObject, toParent, toDistance, () => flyToParentQuaternion, 3f);
                        Vector3D forward = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.forward;
                        Vector3D up = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.up;
                        QuaternionD targetQuaternion = QuaternionD.LookRotation((forward * 0.8 - up * 0.2).normalized, up);
                        if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, TimeManager.Instance.JD))
                        {
                            SkyObject launchParent = SkyObjectExtensions.GetParent(skyObj, targetJD);
                            if (launchParent != null)
                            {
                                Vector3D parentDirection = (skyObj.position - launchParent.position).normalized;
                                if (Vector3D.Dot(forward, parentDirection) > 0.8)
                                {
                                    forward = -forward;
                                    up = -up;
                                }
                                targetQuaternion = QuaternionD.LookRotation(forward.normalized, up.normalized);
                            }
                        }
                        if (SkyObjectExtensions.IsStationar(skyObj))
                        {
                            QuaternionD q = targetQuaternion;
                            QuaternionD extrot = QuaternionD.AngleAxis(-5 * Math.PI / 180.0, q * Vector3D.right);
                            flight.SetAnimation(toParent, skyObj, _targetCameraDistance, () => extrot * q, duration);
                            flight.SetFinalExtRotation(extrot);
                        }
                        else
                        {
                            flight.SetAnimation(toParent, skyObj, _targetCameraDistance, () => targetQuaternion, duration);
                        }
                    }
                    else
                    {
                        // Otherwise a single 3-second leg goes from the middle object to the
                        // target.
                        flight.SetAnimation(middleObject, skyObj, _targetCameraDistance, null, 3f);
                    }
                }
            }
        }

        /// <summary>
        /// Plans the flight for a zoom-stage change. Moving to a child stage (previous stage −1 or
        /// higher) ends at the new MaxDistance; moving to a parent ends at MinDistance. A preflight
        /// or a mission selection changes the view orientation.
        /// </summary>
        private void OnZoomChanged(SkyViewerScript.TaggedSkyObject prevObj, SkyViewerScript.TaggedSkyObject obj)
        {
            SkyObject prevSkyObj = prevObj != null ? prevObj.GetObj() : null;
            SkyObject skyObj = obj != null ? obj.GetObj() : null;
            int zoomStage = SkyCore.skyViewer.ZoomStage(obj);
            int prevZoomStage = SkyCore.skyViewer.ZoomStage(prevObj);
            QuaternionD? targetQuaternion = null;
            if (logFlight)
                Debug.Log("Fly on zoom from " + prevSkyObj.name + " (" + prevZoomStage + ") to " + skyObj.name + " (" + zoomStage + ") , flight to " + (prevZoomStage <= zoomStage && prevZoomStage != -1 ? "parent" : "child"));
            float duration = 2f;
            if (prevZoomStage == -1 || prevZoomStage > zoomStage)
            {
                // Toward a child, the flight ends at the new stage's maximum, so the stage is
                // entered from its far end.
                _targetCameraDistance = MaxDistance;
                if (SkyObjectExtensions.PreflightRequired(skyObj, TimeManager.Instance.JD, false))
                {
                    if (logFlight)
                        Debug.Log("Fly to child with preFlight");
                    Vector3D lookDirection = -(SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD) * Vector3D.up);
                    if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, TimeManager.Instance.JD))
                    {
                        SkyObject parent = SkyObjectExtensions.GetParent(skyObj, TimeManager.Instance.JD);
                        if (parent != null)
                            lookDirection = -(skyObj.position - parent.position).normalized;
                    }
                    QuaternionD flyToQuaternion = QuaternionD.LookRotation(lookDirection, Vector3D.up).normalized;
                    double angle = QuaternionD.Angle(SkyCore.skyViewer.Rotation, flyToQuaternion);
                    // First turns in place around the previous object at the current distance,
                    // taking angle/π seconds. For example, π/2 takes 0.5 s, and no turn takes no
                    // time.
                    flight.SetAnimation(prevSkyObj, prevSkyObj, CameraDistance, () => flyToQuaternion, (float)Math.Abs(angle / Math.PI));
                    Vector3D forward = SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD) * Vector3D.forward;
                    Vector3D up = SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD) * Vector3D.up;
                    // Then the leg to the child uses the same forward-and-dip view, launch flip
                    // and stationary pitch as the focus flight.
                    QuaternionD finalQuaternion = QuaternionD.LookRotation((forward * 0.8 - up * 0.2).normalized, up);
                    if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, TimeManager.Instance.JD))
                    {
                        SkyObject parent = SkyObjectExtensions.GetParent(skyObj, TimeManager.Instance.JD);
                        if (parent != null)
                        {
                            Vector3D parentDirection = (skyObj.position - parent.position).normalized;
                            if (Vector3D.Dot(forward, parentDirection) > 0.8)
                            {
                                forward = -forward;
                                up = -up;
                            }
                            finalQuaternion = QuaternionD.LookRotation(forward.normalized, up.normalized);
                        }
                    }
                    if (SkyObjectExtensions.IsStationar(skyObj))
                    {
                        QuaternionD q = finalQuaternion;
                        QuaternionD extrot = QuaternionD.AngleAxis(-5 * Math.PI / 180.0, q * Vector3D.right);
                        flight.SetAnimation(prevSkyObj, skyObj, _targetCameraDistance, () => extrot * q, duration);
                        flight.SetFinalExtRotation(extrot);
                    }
                    else
                    {
                        flight.SetAnimation(prevSkyObj, skyObj, _targetCameraDistance, () => finalQuaternion, duration);
                    }
                }
                else
                {
                    if (logFlight)
                        Debug.Log("Fly to child directly");
                    if (skyObj != prevSkyObj)
                    {
                        // At stage 1 with a mission selected, the view looks down the new object's
                        // −up. Screen up is taken from the cross product with the direction to the
                        // selection, which places the selection to the side of the screen.
                        if (SkyCore.selection.SelectedObject is MissionSolarObject && zoomStage == 1)
                        {
                            QuaternionD localRotation = SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD);
                            Vector3D lookDirection = -(localRotation * Vector3D.up).normalized;
                            Vector3D selectedDirection = -(skyObj.position - SkyCore.selection.SelectedObject.position).normalized;
                            Vector3D upVector = Vector3D.Cross(lookDirection, selectedDirection);
                            targetQuaternion = QuaternionD.LookRotation(lookDirection, upVector).normalized;
                        }
                        else
                        {
                            // Otherwise the view looks along the travel direction with the
                            // previous object's local up.
                            QuaternionD prevLocalRotation = SkyObjectExtensions.GetLocalRotation(prevSkyObj, TimeManager.Instance.JD);
                            Vector3D upVector = (prevLocalRotation * Vector3D.up).normalized;
                            Vector3D flyDirection = (skyObj.position - prevSkyObj.position).normalized;
                            targetQuaternion = QuaternionD.LookRotation(flyDirection, upVector).normalized;
                        }
                    }
                    else
                    {
                        // Staying on the same object needs no reorientation, and the leg takes 1
                        // second.
                        targetQuaternion = null;
                        duration = 1f;
                    }
                    if (targetQuaternion.HasValue)
                        flight.SetAnimation(prevSkyObj, skyObj, _targetCameraDistance, () => targetQuaternion.Value, duration);
                    else
                        flight.SetAnimation(prevSkyObj, skyObj, _targetCameraDistance, null, duration);
                }
            }
            else
            {
                // Toward a parent, the flight ends at the parent stage's minimum, so it arrives at
                // its near end.
                _targetCameraDistance = MinDistance;
                // Leaving an object that needs a preflight looks down its −up. For a launching
                // object whose view is within 60° of perpendicular to the radial direction (|dot|
                // < 0.5), the view looks along −radial instead.
                if (SkyObjectExtensions.PreflightRequired(prevSkyObj, TimeManager.Instance.JD, false))
                {
                    Vector3D lookDirection = -(SkyObjectExtensions.GetLocalRotation(prevSkyObj, TimeManager.Instance.JD) * Vector3D.up);
                    if (SkyObjectExtensions.IsSolarObjectAtLaunch(prevSkyObj, TimeManager.Instance.JD))
                    {
                        SkyObject parent = SkyObjectExtensions.GetParent(prevSkyObj, TimeManager.Instance.JD);
                        if (parent != null)
                        {
                            Vector3D parentDirection = (prevSkyObj.position - parent.position).normalized;
                            if (Math.Abs(Vector3D.Dot(lookDirection, parentDirection)) < 0.5)
                                lookDirection = -parentDirection;
                        }
                    }
                    QuaternionD targetMiddleQuaternion = QuaternionD.LookRotation(lookDirection, Vector3D.up).normalized;
                    flight.SetAnimation(prevSkyObj, skyObj, _targetCameraDistance, () => targetMiddleQuaternion, duration);
                }
                else
                {
                    QuaternionD localRotation = SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD);
                    if (skyObj != prevSkyObj)
                    {
                        if (skyObj == Objects.sun && prevSkyObj.type == SkyObjectType.Star && logFlight)
                            Debug.Log("Flight on zoom from star to sun occurs here");
                        Vector3D lookDirection = -(localRotation * Vector3D.up).normalized;
                        Vector3D prevDirection = -(skyObj.position - prevSkyObj.position).normalized;
                        // Looks down the parent's −up, with screen up perpendicular to that look
                        // direction and to the direction back toward the previous object.
                        Vector3D upVector = Vector3D.Cross(lookDirection, prevDirection);
                        targetQuaternion = QuaternionD.LookRotation(lookDirection, upVector).normalized;
                    }
                    else
                    {
                        targetQuaternion = null;
                        duration = 1f;
                    }
                    if (targetQuaternion.HasValue)
                        flight.SetAnimation(prevSkyObj, skyObj, _targetCameraDistance, () => targetQuaternion.Value, duration);
                    else
                        flight.SetAnimation(prevSkyObj, skyObj, _targetCameraDistance, null, duration);
                }
            }
        }
    }


}
