/*
 * Keeps the observer camera state for the sky view (rotation, position, field of view). Each frame
 * it also decides which sky objects, orbits and trajectories are shown, and at what pixel size and
 * opacity. A follow stack of tagged objects records the chain of targets the camera follows: a
 * selection change restarts it, and UpdateFollowedObject grows or shrinks it from followStageDelta
 * or forceUpdate, passing each change to CameraManager. Field of view is stored in a "universal"
 * form measured along the longer screen side and converted to the camera's vertical FOV, with
 * cached cosine and tangent values feeding the projection and pixel-size math. Pixel size, orbit
 * size, surface radius and visibility are memoized per frame, so Awake must run before any of
 * those queries, and Init sets the start view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;


namespace Evrerel.SolarWalk
{
    public class SkyViewerScript : MonoBehaviour, IViewer
    {
        /// <summary>
        /// Apart from its name, this value serves in TrajectoryAlpha as the lower end (0.1) of the
        /// range that maps the follow object's screen fraction to trajectory fade.
        /// </summary>
        public const double StarNearClipPlane = 0.1;
        public const double FarMinusNear = 4194304.0;
        
        
        /// <summary>
        /// Must be assigned before Init or any rotation or FOV change. Every rotation,
        /// field-of-view and follow-target change made here is forwarded to it.
        /// </summary>
        public CameraManager cameraManager;

        /// <summary>
        /// The four size thresholds below are set once in Awake. Orbit sizes scale with
        /// Utils.PixelScale, object sizes with the shorter screen side, and all of them are
        /// compared against pixel sizes from SkyUtils.PixelSizeByRadius.
        /// </summary>
        public float SMALL_ORBIT_SIZE { get; private set; }

        public float BIG_ORBIT_SIZE { get; private set; }

        public float SMALL_OBJECT_SIZE { get; private set; }

        public float BIG_OBJECT_SIZE { get; private set; }

        /// <summary>
        /// Both angles are in radians (60° and 89°). TrajectoryAlpha fades an orbit out as the
        /// angle between the view direction and the orbit-plane normal moves from the first value
        /// to the second.
        /// </summary>
        public double SMALL_ORBIT_SCREEN_ANGLE { get; private set; }

        public double BIG_ORBIT_SCREEN_ANGLE { get; private set; }
       
        

        /// <summary>
        /// Set only by UpdateZeroPoint. Its scaled real position becomes the ZeroPoint that star
        /// positions are expressed against.
        /// </summary>
        public SkyObject TrackedObject
        {
            get
            {
                return _trackedObject;
            }
        }

        public TaggedSkyObject FollowTaggedObject
        {
            get
            {
                return _followObject;
            }
            // The old target is saved before the new one is stored, so PrevFollowTaggedObject and
            // FollowTaggedObject form the pair that ChangeCameraOnUpdateFollowObject receives.
            // Assigning the same value twice makes both equal.
            set
            {
                _prevFollowObject = _followObject;
                _followObject = value;

            }
        }

        /// <summary>
        /// Unwraps the tagged follow target; null when nothing is followed.
        /// </summary>
        public SkyObject FollowObject
        {
            get
            {
                if (_followObject == null)
                {
                    return null;
                }
                return _followObject.GetObj();
            }
        }

        public TaggedSkyObject PrevFollowTaggedObject
        {
            get
            {
                return _prevFollowObject;
            }
        }

        /// <summary>
        /// Pairs a sky object with the tag describing why it is on the follow stack. The tags this
        /// class uses are "base", "auto", "solar" and "star". The class has no Equals override, so
        /// ZoomStage and the stack comparisons match instances by reference: two wrappers around
        /// the same object are different stages.
        /// </summary>
        public class TaggedSkyObject
        {
            private SkyObject SkyObj;
            private string Tag;

            public TaggedSkyObject(SkyObject _followSkyObject, string _followTag)
            {
                SkyObj = _followSkyObject;
                Tag = _followTag;
            }

            public SkyObject GetObj()
            {
                return SkyObj;
            }
            public string GetTag()
            {
                return Tag;
            }
        }

        /// <summary>
        /// With onSelection the stack is emptied first, so the new object becomes stage 0. Setting
        /// FollowTaggedObject before the camera call makes PrevFollowTaggedObject the old target
        /// when CameraManager is told about the switch.
        /// </summary>
        private void AddFollowObject(SkyObject obj, string followTag, bool onSelection)
        {
            
            if (onSelection)
            {
                followStack.Clear();
            }

            FollowTaggedObject = new TaggedSkyObject(obj, followTag);
            followStack.Add(FollowTaggedObject);

            cameraManager.ChangeCameraOnUpdateFollowObject(PrevFollowTaggedObject, FollowTaggedObject, onSelection);
        }

        /// <summary>
        /// Returns the wrapper's index in the follow stack, or -1 when that exact instance is not
        /// on it.
        /// </summary>
        public int ZoomStage (TaggedSkyObject extObj)
        {
            return followStack.IndexOf(extObj);
        }

        #region Follow stack

        /// <summary>
        /// Out-of-range stages, including negative ones, log an error and return null instead of
        /// throwing.
        /// </summary>
        public TaggedSkyObject GetObjectForStage(int stage)
        {
            if ((stage >= 0) && (stage < followStack.Count))
            {
                return followStack[stage];
            }
            else
            {
                Debug.LogError("SkyViewerScript.GetObjectForStage with stage = " + stage + " error");
                return null;
            }
        }

        /// <summary>
        /// Hooked to the selection's UpdateSelection event in Init. A notification that leaves the
        /// selected object unchanged keeps the current stack; otherwise the stack restarts with the
        /// selection tagged "base".
        /// </summary>
        private void OnUpdateSelection()
        {
            if (SkyCore.selection.PreviousSelectedObject == SkyCore.selection.SelectedObject)
            {
                return;
            }
            AddFollowObject(SkyCore.selection.SelectedObject, "base", true);
        }

        /// <summary>
        /// Drops every stage above 0 and follows stage 0 again; the stack must hold at least one
        /// entry or RemoveRange throws. No camera change is sent from here.
        /// </summary>
        public void ResetFollowStack()
        {
            followStack.RemoveRange(1, followStack.Count - 1);
            FollowTaggedObject = followStack[0];
        }

		public void UpdateFollowStackForInspector()
		{
		}


        /// <summary>
        /// Picks a branch from followStageDelta and forceUpdate. The automatic check runs only when
        /// both are 0. Either one equal to -1 takes the "down" branch before 1 is checked, so delta
        /// 1 with forceUpdate -1 goes down. Every path that changes the stack leaves
        /// FollowTaggedObject on its last entry.
        /// </summary>
        public void UpdateFollowedObject(int forceUpdate = 0)
        {
            if (followStageDelta == 0 && forceUpdate == 0)
            {
                //"up" transition or return to default, only while a mission is selected

                SkyObject selected = SkyCore.selection.SelectedObject;

                // The automatic "up/down" check applies only to a selected mission. It also needs
                // a stage-1 entry, the object the mission is followed around, which is read as a
                // SolarObject.
                if (selected.type != SkyObjectType.Mission)
                {
                    return;
                }
                if (followStack.Count >= 2)
                {
                    MissionSolarObject missionObject = selected as MissionSolarObject;
                    SolarObject followedObject = followStack[1].GetObj() as SolarObject;
                    SolarObject parent = SkyCore.solar.GetParentSolarObject(missionObject);

                    //the last condition fixes wrong expand of following stack when UI is switched to the mission followed by other camera move (to the far)
                    if (followedObject != parent)
                    {
                        //set max distance to switch to parent object
                        double parentJumpDistance = 10 * followedObject.SurfaceRadiusAtMaximalZoom;
                        //check max moon orbit size (relative to the parent) and increase distance if the moon is greater
                        IList<SolarObject> moons = SkyCore.solar.GetMoons(followedObject);
                        // The jump distance is the larger of 10 × the followed body's
                        // SurfaceRadiusAtMaximalZoom and the distance to the last moon in its
                        // GetMoons list. Example: radius 1 and last moon at 60 give 60, so the
                        // mission must be farther than 72 (the 1.2 factor) to jump.
                        if (moons.Count > 0)
                        {
                            parentJumpDistance = Math.Max(parentJumpDistance, Vector3D.Distance(moons[moons.Count - 1].realPosition, followedObject.realPosition));
                        }

                        double distance = Vector3D.Distance(missionObject.realPosition, followedObject.realPosition);
                        bool jumped = false;
                        // Jumping out also requires that the mission's parent is the followed
                        // body's parent. Trace with [mission, planet]: the parent is pushed as
                        // "auto" and becomes the follow target, giving [mission, planet, parent].
                        // Previous is moved from planet to stage 0 so it never refers to the
                        // removed entry, and planet is removed, giving [mission, parent]. With a
                        // longer stack only stage 1 is removed and the follow target stays.
                        if (distance > 1.2 * parentJumpDistance && parent == SkyCore.solar.GetParentSolarObject(followedObject))
                        {
                            if (followStack.Count == 2)
                            {    
                                AddFollowObject(parent, "auto", false);
                            }      

                            if(_prevFollowObject == followStack[1])
                            {
                                _prevFollowObject = followStack[0];

                            }
                            followStack.RemoveAt(1);
                            jumped = true;
                        }
                        // Without a jump, the code checks whether the mission has come close
                        // enough to the parent to insert it. The threshold is the larger of 20 ×
                        // the followed body's SurfaceRadiusAtMaximalZoom and the parent's
                        // last-moon distance.
                        if (!jumped)
                        {
                            distance = Vector3D.Distance(missionObject.realPosition, parent.realPosition);
                            
                            double newParentJumpDistance = 20 * followedObject.SurfaceRadiusAtMaximalZoom;
                            IList<SolarObject> futureParentmoons = SkyCore.solar.GetMoons(parent);
                            if (futureParentmoons.Count > 0)
                            {
                                newParentJumpDistance = Math.Max(newParentJumpDistance, Vector3D.Distance(futureParentmoons[futureParentmoons.Count - 1].realPosition, parent.realPosition));
                            }
                            if (distance < newParentJumpDistance)
                            {
                                TaggedSkyObject newtag = new TaggedSkyObject(parent, "base");
                                // Trace with [mission, A]: inserting gives [mission, P, A]. Count
                                // 3 makes P the follow target and sends the camera change from A
                                // to P, then A at index 2 is removed, giving [mission, P]. With
                                // [mission, A, B] the result is [mission, P, B] and the follow
                                // target stays B.
                                followStack.Insert(1, newtag);
                                bool setCam = false;


                                if (followStack.Count == 3)
                                {
                                    FollowTaggedObject = newtag;
                                    setCam = true;
                                }
                                if (setCam == true)
                                {
                                    cameraManager.ChangeCameraOnUpdateFollowObject(PrevFollowTaggedObject, FollowTaggedObject, false);

                                }
                                 followStack.RemoveAt(2);
                            }
                        }
                    }
                    
                }
               

            }
            else if (followStageDelta == -1 || forceUpdate == -1)
            {
                //"down transition"
                //watch for down transition reset in cameraManager
                
                if (followStack.Count > 1)
                {
                    // Steps back one stage. The follow target moves to the second-to-last entry
                    // and the camera is told before the last entry is popped, so
                    // PrevFollowTaggedObject is the popped one. A stack with a single entry is
                    // left alone.
                    FollowTaggedObject = followStack[followStack.Count - 2];
                    cameraManager.ChangeCameraOnUpdateFollowObject(PrevFollowTaggedObject, FollowTaggedObject, false);
                    followStack.RemoveAt(followStack.Count - 1);
                }
                                
            }				
            else if (followStageDelta == 1 || forceUpdate == 1)
            {
                //If user selected a satellite, track parent planet
                SolarObject followed_obj = FollowObject as SolarObject;

                // Pushes the followed body's parent as the next stage. For ids 9, 91 and 92 the
                // parent is swapped: 91 skips to the grandparent and 92 uses the first entry of
                // the parent's moon list.
                if (followed_obj != null)
                {
                    SolarObject parent = SkyCore.solar.GetParentSolarObject(followed_obj);

                    if (parent != null && parent.type == SkyObjectType.Planet && parent.id == 9)
                    {
                        if (followed_obj.id == 91)
                        {
                            parent = SkyCore.solar.GetParentSolarObject(parent);
                        }
                        else if (followed_obj.id == 92)
                        {
                            IList<SolarObject> moons = SkyCore.solar.GetMoons(parent);
                            parent = moons[0];
                        }
                    }

                    if (parent != null)
                    {
                        AddFollowObject(parent, "base", false);
                    }
                    else
                    {
                        // A body without a parent climbs by tag. A "base" or "auto" planet, while
                        // the selection isn't the sun, gets the sun pushed as "solar". A "solar",
                        // "base" or "auto" entry otherwise gets the sun pushed as "star". A "star"
                        // entry pushes nothing, so "star" is the top stage.
                        string tag = FollowTaggedObject.GetTag();
                        //if object is a planet and it is not a sun
                        if ((tag == "base" || tag == "auto") && followed_obj.type == SkyObjectType.Planet && SkyCore.selection.SelectedObject != Objects.sun)
                        {
                            AddFollowObject(Objects.sun, "solar", false);
                        }
                        else if(tag == "solar" || tag == "base" || tag == "auto")//add star in followstack
                        {
                           AddFollowObject(Objects.sun, "star", false);
                        }
                    }
                }    
                else
                {
                    // A follow target that isn't a SolarObject, or no target at all, goes straight
                    // to the sun tagged "star".
                    AddFollowObject(Objects.sun, "star", false);
                }
            }
            
        }

        #endregion

        #region IViewer implementation

        /// <summary>
        /// The setter normalizes the rotation and recomputes Forward from it. It then converts it
        /// to a single-precision Quaternion for CameraManager.SetCamerasRotation, so all cameras
        /// share the observer orientation.
        /// </summary>
        public virtual QuaternionD Rotation
        {
            get
            {
                return _observerCameraRotation;
            }
            set
            {
                _observerCameraRotation = value.normalized;
                _observerCameraDirection = _observerCameraRotation * Vector3D.forward;
                Quaternion rotation = _observerCameraRotation;
                
                cameraManager.SetCamerasRotation(rotation);
            }
        }

        /// <summary>
        /// Kept separately from Rotation and only normalized here; it is not sent to the cameras.
        /// </summary>
        public QuaternionD ExtRotation
        {
            get { return _observerCameraExtRotation; }
            set { _observerCameraExtRotation = value.normalized; }
        }

        /// <summary>
        /// Changes only through the Rotation setter.
        /// </summary>
        public Vector3D Forward
        {
            get { return _observerCameraDirection; }
        }

        public Vector3D Position
        {
            get { return _observerCameraPosition; }
            set { _observerCameraPosition = value; }
        }

		/// <summary>
		/// Derived from Rotation on every read rather than cached like Forward.
		/// </summary>
		public Vector3D Up
		{
			get { return Rotation * Vector3D.up; }
		}

        public Vector3D Right
        {
            get { return Rotation * Vector3D.right; }
        }

        /// <summary>
        /// Returns the current camera FOV whatever object is passed in.
        /// </summary>
        public double TargetFov(SkyObject obj)
        {
            return FieldOfView;
        }

        #endregion
        /// <summary>
        /// FovByScale returns 30 for every input, so MinFov and MaxFov are both 30 degrees. These
        /// static values seed the instance FOV fields below.
        /// </summary>
        public static float MinFov = FovByScale(1.0);

        public static float MaxFov = FovByScale(0.0);
        // value for OpenGL FOV, but another real FOV = 114.59155902616465 * Math.Atan(pixelHeight/pixelWidth*Math.Tan(fieldOfView * 0.017453292519943295 / 2));
        private float innerUniversalFov = MaxFov;//different measure FOV than Unity's FOV
        /// <summary>
        /// Starts at 0 until Scale or a FOV setter runs, which matters for the Clamp01(Scale * 10 -
        /// 1) fallback in GetPixelSize.
        /// </summary>
        private float innerScale;
        /// <summary>
        /// Cosine and tangent of half the universal FOV, and tangent of half the camera FOV, with
        /// 0.017453292519943295 converting degrees to radians. UpdateFOV refreshes all three. Until
        /// then innerTan is taken from the universal value, not the camera's.
        /// </summary>
        private double innerUniversalCos = Math.Cos(MaxFov / 2 * 0.017453292519943295);
        private double innerUniversalTan = Math.Tan(MaxFov / 2 * 0.017453292519943295);
        private double innerTan = Math.Tan(MaxFov / 2 * 0.017453292519943295);
        /// <summary>
        /// Radius given to every star in pixel-size and surface-radius math, and the fallback
        /// radius for objects of other types.
        /// </summary>
        static private float StarRadius = StarSurface.BaseStarSize;

        private Action<float> animationProgressChanged;

        /// <summary>
        /// Optional. When it is null both fade methods return false without calling back.
        /// </summary>
        [SerializeField]
        private SolarFadeScript _fadeScript;
        private SkyObject _trackedObject;

        private TaggedSkyObject _followObject;
        private TaggedSkyObject _prevFollowObject;

        /// <summary>
        /// Public stage request read by UpdateFollowedObject: 0 runs the automatic mission check,
        /// -1 steps down, 1 steps up. This class never resets it.
        /// </summary>
        public int followStageDelta = 0;

        private AnimatedVector4D animatedDirection = new AnimatedVector4D();
        private AnimatedFloat animatedScale = new AnimatedFloat();

        /// <summary>
        /// Stage 0 is the selection after a selection change, and later entries are wider follow
        /// targets.
        /// </summary>
        List<TaggedSkyObject> followStack = new List<TaggedSkyObject>();

        /// <summary>
        /// Scaled real position of the tracked object at the current JD. Star positions are stored
        /// relative to it.
        /// </summary>
        private Vector3D _zeroPoint;
        private QuaternionD _observerCameraExtRotation = QuaternionD.identity;
        private QuaternionD _observerCameraRotation = QuaternionD.identity;
        private Vector3D _observerCameraDirection = Vector3D.forward;
        private Vector3D _observerCameraPosition = Vector3D.zero;
        
        /// <summary>
        /// Created in Awake with lambdas that ignore the frame argument and call the uncached
        /// getters. Lookups pass Time.frameCount, and InvalidateCaches resets all four.
        /// </summary>
        CacheEx<SkyObject, int, float> pixelSizeCached;
        CacheEx<SkyObject, int, float> pixelOrbitSizeCached;
        CacheEx<SkyObject, int, double> surfaceRadiusCached;
        CacheEx<SkyObject, int, bool>  visibleCached;

        //only for fastening
        Vector3D WTSCPVector = Vector3D.forward;

        /// <summary>
        /// Static, so the first Init builds it and later instances reuse the same delegate.
        /// </summary>
        static Evrerel.Sky.SolarObject.ExternalAlphaDelegate orbitAlphaDelegate;


        /// <summary>
        /// Example for a 1080×1920 screen: sizeByScreen is 1080, so SMALL_OBJECT_SIZE is 10.8 and
        /// BIG_OBJECT_SIZE is 108. The fade script is disabled until FadeSpaceOutAnimated turns it
        /// on.
        /// </summary>
        public void Awake()
        {
            pixelSizeCached = new CacheEx<SkyObject, int, float>((x, f) => GetPixelSize(x));
            pixelOrbitSizeCached = new CacheEx<SkyObject, int, float>((x, f) => GetPixelOrbitSize(x));
            visibleCached = new CacheEx<SkyObject, int, bool>((x, f) => GetVisibility(x));
            surfaceRadiusCached = new CacheEx<SkyObject, int, double>((x, f) => GetSurfaceRadius(x));

            float sizeByScreen = Math.Min(Screen.width, Screen.height);
            float pixelScale = Utils.PixelScale(1);
            SMALL_ORBIT_SIZE = 20f * pixelScale;
            BIG_ORBIT_SIZE = 100f * pixelScale;
            SMALL_OBJECT_SIZE = sizeByScreen * 0.01f;
            BIG_OBJECT_SIZE = sizeByScreen * 0.1f;
            SMALL_ORBIT_SCREEN_ANGLE = 60d * Math.PI / 180; 
            BIG_ORBIT_SCREEN_ANGLE = 89d * Math.PI / 180; 

            if (_fadeScript != null)
            {
                _fadeScript.enabled = false;
            }
        }


        /// <summary>
        /// Sets the start orientation and places the camera CameraDistance behind the origin along
        /// Forward, so it looks at the origin. Position depends on Forward, so the Rotation
        /// assignment must come first.
        /// </summary>
        public void Init()
        {
            Rotation = QuaternionD.AngleAxis(Math.PI / 2, Vector3D.up);

            cameraManager.CameraDistance = 49999998976.0;
            
            Position = -Forward * cameraManager.CameraDistance;
            SkyCore.selection.UpdateSelection += OnUpdateSelection;
            
            
            //ORBIT ALPHA here
            if (orbitAlphaDelegate == null)
            {
                // Satellites fade with sp, the time speed divided by the period. Example: JDspeed
                // 0.1 and period 1 give sp 0.1 and alpha 0.8, and sp ≥ 0.5 hides the orbit.
                // Missions count only with a nonzero period below Trajectory.MaxPeriod, and their
                // factor of 0.5 reaches 0 at sp 2. All other types get 1.
                orbitAlphaDelegate = obj =>
                {
                    if (obj.type == SkyObjectType.Satellite)
                    {
                        double sp = Math.Abs(TimeManager.Instance.JDspeed) / obj.TrajectoryObject.TrajectoryPeriod(TimeManager.Instance.JD);
                        return 1f - Mathf.Clamp01((float)sp * 2f);
                    }
                    else if (obj.type == SkyObjectType.Mission)
                    {
                        double period = obj.TrajectoryObject.TrajectoryPeriod(TimeManager.Instance.JD);
                        if (period != 0 && period < Evrerel.Sky.Trajectory.MaxPeriod)
                        {
                            double sp = Math.Abs(TimeManager.Instance.JDspeed) / period;
                            return 1f - Mathf.Clamp01((float)sp * 0.5f);
                        }
                    }

                    return 1f;
                };
            }
            // Installed on every Init call, so SolarObject reads orbit alpha through this
            // delegate.
            SolarObject.ExternalAlphaFunction = orbitAlphaDelegate;
        }

        /// <summary>
        /// Reapplies the stored universal FOV, recomputing the camera FOV for the current screen
        /// shape.
        /// </summary>
        public void RefreshFov()
        {
            UniversalFieldOfView = innerUniversalFov;
        }

        /// <summary>
        /// Takes two touch positions and their deltas. It measures the current and the previous
        /// finger distance and returns when either is zero.
        /// </summary>
        public void OnMove2(Vector2[] pos, Vector2[] deltaPos)
        {

            var dist = pos[1] - pos[0];
            float oldZoom = dist.magnitude;
            float prevOldZoom = (pos[1] - deltaPos[1] - pos[0] + deltaPos[0]).magnitude;
            if(oldZoom == 0f || prevOldZoom == 0f)
            {
                return;
            }
            else//zoom
            {
                // Both distances are raised by the same amount so the smaller one is at least
                // minDist. Example at 160 dpi: minDist is max(20, 64) = 64, and distances 30 and
                // 40 become 64 and 74.
                float minDist = Mathf.Max(20f, Screen.dpi / 2.5f);
                float ratio = Mathf.Max(0f, minDist - Mathf.Min(oldZoom, prevOldZoom));
                oldZoom += ratio;
                prevOldZoom += ratio;
            }
        }

        /// <summary>
        /// Returns 30 for any scale.
        /// </summary>
        public static float FovByScale(double scale)
        {
            return 30;
        }

        /// <summary>
        /// Returns 1 for any FOV, so every FOV setter leaves Scale at 1.
        /// </summary>
        public static float ScaleByFov(double fov)
        {
            return 1f;
        }

        /// <summary>
        /// The setter derives the universal FOV from the scale, then the camera FOV from that.
        /// </summary>
        public float Scale
        {
            get
            {
                return innerScale;
            }
            set
            {
                innerScale = value;
                innerUniversalFov = FovByScale(value);
                UpdateFOV(cameraFOVbyUniversal(innerUniversalFov));
            }
        }

        /// <summary>
        /// Camera pixel height; Tan and all PixelSizeByRadius calls pair with this vertical
        /// measure.
        /// </summary>
        public float Height
        {
            get
            {
                return cameraManager.MainCamera.pixelHeight;
            }
        }

        /// <summary>
        /// The longer side of the camera viewport, matching the universal FOV measure.
        /// </summary>
        public float UniversalHeight
        {
            get
            {
                return Mathf.Max(cameraManager.MainCamera.pixelHeight, cameraManager.MainCamera.pixelWidth);
            }
        }

        /// <summary>
        /// In landscape the camera's vertical FOV is widened to the horizontal one through the
        /// tangent ratio. Example, 1920×1080 at 30°: tan 15° = 0.268, × 1.778 = 0.476, atan =
        /// 25.5°, giving 50.9°. In portrait the vertical side is already the longer one, so the
        /// value passes through.
        /// </summary>
        public static float universalFOVbyCamera(double cameraFOV)
        {
            if(Screen.width > Screen.height)//landscape
                return (float)(2.0 * 180 * Math.Atan((Math.Tan(cameraFOV * Math.PI / 360.0)) * ((double)Screen.width / (double)Screen.height)) / Math.PI);

            else//portrait
                 return (float)cameraFOV;
        }

        /// <summary>
        /// Inverse of universalFOVbyCamera; 114.59155902616465 is 360/π, so this is twice the
        /// half-angle arctangent in degrees. Example: 50.9° in a 1920×1080 landscape returns 30°.
        /// </summary>
        public static float cameraFOVbyUniversal(double universalFOV)
        {
            if(Screen.width > Screen.height)//landscape
                return (float)(114.59155902616465 * Math.Atan(Math.Tan(universalFOV * 0.017453292519943295 / 2) * (float)Screen.height / (float)Screen.width));

            else//portrait
               return (float)universalFOV;
        }

        /// <summary>
        /// The setter stores the universal value, resets Scale and pushes the converted camera FOV.
        /// </summary>
        public float UniversalFieldOfView
        {
            get
            {
                return innerUniversalFov;
            }
            set
            {
                innerUniversalFov = value;
                innerScale = ScaleByFov(innerUniversalFov);
                UpdateFOV(cameraFOVbyUniversal(value));
            }
        }

        /// <summary>
        /// GetFastVisibility compares against this half-angle cosine.
        /// </summary>
        public double UniversalCos
        {
            get
            {
                
                return innerUniversalCos;
            }
        }
		
        public double UniversalTan
        {
            get
            {
                return innerUniversalTan;
            }
        }
		
        /// <summary>
        /// Tangent of half the camera's vertical FOV. It sets the pixel scale in
        /// WorldToScreenCenteredPoint and in the pixel-size helpers.
        /// </summary>
        public double Tan
        {
            get
            {
                return innerTan;
            }
        }

        /// <summary>
        /// Reads straight from the main camera. The setter takes a camera FOV and back-computes the
        /// universal value before updating.
        /// </summary>
        public float FieldOfView
        {
            get
            {
                return cameraManager.MainCamera.fieldOfView;
            }
            set
            {
                innerUniversalFov = universalFOVbyCamera(value);
                
                innerScale = ScaleByFov(innerUniversalFov);
                UpdateFOV(value);
            }
        }

        /// <summary>
        /// Reads innerUniversalFov, so callers must store the new universal value before calling.
        /// value is the camera FOV in degrees and goes on to CameraManager.
        /// </summary>
        protected virtual void UpdateFOV(float value)
        {
            innerUniversalCos = Math.Cos(innerUniversalFov / 2 * 0.017453292519943295);
            innerUniversalTan = Math.Tan(innerUniversalFov / 2 * 0.017453292519943295);
            innerTan = Math.Tan(value / 2 * 0.017453292519943295);
            cameraManager.SetFieldOfView(value);
        }

        public float MaxFOV
        {
            get
            {
                return MaxFov;
            }
        }

        /// <summary>
        /// Chooses the object the world origin is anchored to. With no flight it is the follow
        /// target. Flying to a star switches to that star, and flying away from one keeps the
        /// current choice. Any other flight switches to the follow target only once the camera is
        /// at least as close to it as to the old tracked object. _trackedObject must end up
        /// non-null because it is dereferenced afterwards.
        /// </summary>
        public void UpdateZeroPoint()
        {
            SkyObject lastTrackedObject = _trackedObject;
            double minDistanceToTracked = double.MaxValue;

            //NOTE Try to calc distance to _trackedObject
            if (lastTrackedObject != null)
            {
                minDistanceToTracked = Vector3D.Distance(Position, lastTrackedObject.GetPositionForZeroPoint());
            }

            double minDistanceToFollow = double.MaxValue;
            
            if (FollowTaggedObject != null)
            {
                minDistanceToFollow = Vector3D.Distance(Position, FollowObject.GetPositionForZeroPoint());
            }

            SkyObject flyTo = cameraManager.FlyToObject;
            SkyObject flyFrom = cameraManager.FlyFromObject;
            // zeropoint change from world to star
            if (flyFrom == null && flyTo == null)
            {
                _trackedObject = FollowObject;
            }
            else if (flyTo != null && (flyTo.type == SkyObjectType.Star))
            {
                if (_trackedObject != flyTo)
                {
                    _trackedObject = flyTo;
                    Debug.Log("Set STAR trackedObject: " + _trackedObject.Title);
                }
            }
            else if (flyFrom != null && (flyFrom.type == SkyObjectType.Star))
            {

            }
            else
            {
                if (minDistanceToFollow <= minDistanceToTracked)
                {
                    _trackedObject = FollowObject;
                }
            }

            _zeroPoint = _trackedObject.GetScaledRealPosition(TimeManager.Instance.JD);

            //update star positions if zeropoint = world
            if (lastTrackedObject != TrackedObject)
            {
                foreach (Star star in Objects.Instance.map[SkyObjectType.Star])
                {
                    star.position = star.realPosition - _zeroPoint;
                }
                SkyCore.starsScript.UpdateStarsPositions(_zeroPoint);
            }
        }

        public Vector3D ZeroPoint
        {
            get
            {
                return _zeroPoint;
            }
        }

        public double Near
        {
            get
            {
                return cameraManager.MainCamera.nearClipPlane;
            }
        }

        public double Far
        {
            get
            {
                return cameraManager.MainCamera.farClipPlane;
            }
        }

        /// <summary>
        /// Span of the camera's clip range.
        /// </summary>
        public double FarMNear
        {
            get
            {
                return Far - Near;
            }
        }

        #region WorldToScreenCenteredPoint

        /// <summary>
        /// Rotates a world-space vector into camera space with the camera rotation's inverse,
        /// expanded by hand, and projects it to pixels from the screen centre. With the identity
        /// rotation (0,0,0,1), f_ is world.z (depth), f is world.x and f2 is world.y. ref avoids
        /// copying; world is not modified.
        /// </summary>
        public Vector3D WorldToScreenCenteredPoint(ref Vector3D world)
        {
            double iz = _observerCameraRotation.x * world.x + _observerCameraRotation.y * world.y + _observerCameraRotation.z * world.z;
            double iw = _observerCameraRotation.w * world.x - _observerCameraRotation.y * world.z + _observerCameraRotation.z * world.y;
            double ix = _observerCameraRotation.w * world.y - _observerCameraRotation.z * world.x + _observerCameraRotation.x * world.z;
            double iy = _observerCameraRotation.w * world.z - _observerCameraRotation.x * world.y + _observerCameraRotation.y * world.x;
            // f=rwi.qv
            double f_ = iz * _observerCameraRotation.z + iy * _observerCameraRotation.w + iw * _observerCameraRotation.y - ix * _observerCameraRotation.x;
            
            
            // Points at or behind the camera plane return Vector3D.back, whose negative z
            // GetVisibility tests.
            if (f_ <= 0.0)
            {
                return Vector3D.back;
            }

            double f = iz * _observerCameraRotation.x + iw * _observerCameraRotation.w + ix * _observerCameraRotation.z - iy * _observerCameraRotation.y;
            double f2 = iz * _observerCameraRotation.y + ix * _observerCameraRotation.w + iy * _observerCameraRotation.x - iw * _observerCameraRotation.z;
            // Pixels per unit at depth f_. Example: Screen.height 1000 and Tan 0.268 (30° FOV)
            // give 1866, so a point at depth 1 and 0.1 to the side lands about 187 px from the
            // centre.
            double f3 = Screen.height / 2.0 / Tan / f_;
            double sx = f * f3;
            double sy = f2 * f3;
            // Only x and y are written. z keeps the value from Vector3D.forward, which separates
            // projected points from the behind-camera result.
            WTSCPVector.x = sx;
            WTSCPVector.y = sy;
            return WTSCPVector;
        }
        #endregion

        public void InvalidateCaches()
        {
            pixelSizeCached.Invalidate();
            pixelOrbitSizeCached.Invalidate();
            visibleCached.Invalidate();
            surfaceRadiusCached.Invalidate();
        }

        /// <summary>
        /// Objects with no orbit radius report 0. Otherwise the orbit is sized at the camera's
        /// distance from the object.
        /// </summary>
        float GetPixelOrbitSize(SkyObject obj)
        {
            double r = OrbitRadius(obj);
            if (r == 0) return 0;

            double dist = Vector3D.Distance(obj.position, Position);
            return SkyUtils.PixelSizeByRadius(Height, Tan, r, dist);
        }

        /// <summary>
        /// Rules apply in order. Stars use StarRadius. Non-solar objects get 0, and elliptical
        /// bodies that aren't selected or followed get 0 unless a mission is selected. Missions and
        /// satellites show their true size only when selected and above the minimum, else the
        /// minimum. Other bodies show their true size above the minimum.
        /// </summary>
        float GetPixelSize(SkyObject obj)
        {
            if (obj is Star)
            {
                double dist = Vector3D.Distance(obj.position, Position);
                return SkyUtils.PixelSizeByRadius(Height, Tan, StarRadius, dist);
            }

            SolarObject sobj = obj as SolarObject;

            if (sobj == null)
            {
                return 0;
            }
            
            if (obj.IsElliptical && !IsNeeded(sobj) && SkyCore.selection.SelectedObjectType != SkyObjectType.Mission)
            {
                return 0;
            }

            double dist2 = Vector3D.Distance(sobj.position, Position);
            double radius = SurfaceRadius(sobj);
            float pixelSize = SkyUtils.PixelSizeByRadius(Height, Tan, radius, dist2);
            
            if (obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Satellite)
            {
                if (pixelSize >= sobj.MinAllowablePixelSize)
                {
                    if (obj == SkyCore.selection.SelectedObject ||
                        obj == SkyCore.selection.PreviousSelectedObject)
                    {
                        return pixelSize;
                    }
                }

                return sobj.MinAllowablePixelSize;
            }
            
            if (pixelSize >= sobj.MinAllowablePixelSize)
            {
                return pixelSize;
            }
            
            // Undersized planets, comets whose realPosition magnitude is under
            // MaxCometTailDistance, and needed or tracked objects keep the minimum size.
            if (obj.type == SkyObjectType.Planet)
            {
                return sobj.MinAllowablePixelSize;
            }
            else if (obj.type == SkyObjectType.Comet)
            {
                Vector3D sourceDir = sobj.realPosition;
                if (sourceDir.magnitude < SolarObject.MaxCometTailDistance)
                {
                    return sobj.MinAllowablePixelSize;
                }
            }
            
            if (IsNeeded(sobj) || TrackedObject == sobj)
            {
                return sobj.MinAllowablePixelSize;
            }

            // Other small objects scale with Scale: 0.1 gives 0, 0.15 half the minimum, 0.2 and
            // above the full minimum. While innerScale is still 0 the result is 0.
            return Mathf.Clamp01(Scale * 10 - 1) * sobj.MinAllowablePixelSize;
        }

        public float PixelSize(SkyObject obj)
        {
            return pixelSizeCached.CachedData(obj, Time.frameCount);
        }

        public float PixelOrbitSize(SkyObject obj)
        {
            return pixelOrbitSizeCached.CachedData(obj, Time.frameCount);
        }

        /// <summary>
        /// Types are tested in this order: Santa, Constellation, Star, then SolarObject. A solar
        /// body with base radius 0 uses currentRadiusScale itself as the radius. Otherwise radius ×
        /// scale, e.g. 2 × 3 = 6.
        /// </summary>
        public double GetSurfaceRadius(SkyObject obj)
        {
            if (obj is Santa)
            {
                return ((Santa)obj).SurfaceRadius;
            }
            else if (obj is Constellation)
            {
                Constellation constellation = obj as Constellation;
                return constellation.RadiusInScene;
            }
            else if (obj is Star)
            {
                return StarRadius;
            }

            if (obj is SolarObject)
            {
                SolarObject solarObject = obj as SolarObject;
                if (solarObject.baseObject.Radius == 0)
                {
                    return solarObject.currentRadiusScale;
                }
                return solarObject.baseObject.Radius * solarObject.currentRadiusScale;
            }

            return StarRadius;
        }

        public double SurfaceRadius(SkyObject obj)
        {
            return surfaceRadiusCached.CachedData(obj, Time.frameCount);
        }

        /// <summary>
        /// True only for the three ellipse body-math types; OrbitRadius uses it to find orbits with
        /// a fixed radius.
        /// </summary>
        private bool IsFixedRadiusOrbit(SolarOrbit orbit)
        {
           IBodyMath math = orbit.bodyMath;
           return math is MultiEllipseBodyMath ||
                  math is DynamicEllipseBodyMath ||
                  math is MergeEllipseBodyMath;
        }

        /// <summary>
        /// Visible when the disc of the given pixel size overlaps the screen. 2|x| − width &lt;
        /// pixelSize means |x| &lt; width/2 + pixelSize/2. Example: width 1000 and size 20 accept
        /// |x| below 510.
        /// </summary>
        public bool GetVisibility(Vector3D direction, double pixelSize)
        {
            Vector3D viewDir = WorldToScreenCenteredPoint(ref direction);

            if (viewDir.z <= 0.0)
            {
                return false;
            }

            bool visible = (2.0 * Math.Abs(viewDir.x) - Screen.width < pixelSize) &&
                           (2.0 * Math.Abs(viewDir.y) - Screen.height < pixelSize);
            return visible;
        }


        public bool GetScreenVisibility(SkyObject obj)
        {
            return GetVisibility(obj.GetDirection(this), PixelSize(obj));
        }
        /// <summary>
        /// Cone test against half the universal FOV. In landscape that cone is wider than the
        /// camera's vertical FOV, so this is a coarser check than GetScreenVisibility.
        /// </summary>
        public bool GetFastVisibility(SkyObject obj)
        {
           
            Vector3D obRd = obj.GetDirection(this);

            if (Vector3D.Dot(Forward, obRd) < UniversalCos)
            {
                return false;
            }
            else return true;
            
        }

        /// <summary>
        /// Same rules as the cached check, without the selected/followed shortcut.
        /// </summary>
        public bool GetRealVisibility(SkyObject obj)
        {
            return GetVisibility(obj, false);
        }

        /// <summary>
        /// Rules apply in order, with the first match deciding. IsVisible memoizes the result per
        /// frame.
        /// </summary>
        bool GetVisibility(SkyObject obj, bool useSelection = true)
        {
            
            
            if (useSelection && IsNeeded(obj))
            {
                return true;
            }

            // While FakeSizeProgress is nonzero only planets and stars can show.
            if (Objects.Instance.FakeSizeProgress != 0f)
            {
                if (obj.type != SkyObjectType.Planet && obj.type != SkyObjectType.Star)
                {
                    return false;
                }
            }

            if (obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Satellite)
            {
                
                MissionSolarObject missionObject = obj as MissionSolarObject;
                
                // With artificial objects turned off only the selected mission or satellite
                // remains, and only between its launch and stop JD.
                if (!States.isArtificialObjects && obj != SkyCore.selection.SelectedObject)
                {
                    return false;
                }
                
                
                if (TimeManager.Instance.JD < missionObject.LaunchJD)
                {
                    return false;
                }

                if (TimeManager.Instance.JD > missionObject.StopJD)
                {
                    return false;
                }

                // An ExternalAlpha of 0.2 or less hides the object unless it is selected.
                if (!(missionObject.ExternalAlpha > 0.2f) && (obj != SkyCore.selection.SelectedObject))
                {
                    return false;
                }
                
                BaseSolarObject parent = missionObject.baseObject.Parent(TimeManager.Instance.JD);
                SolarObject parentSolarObject = SkyCore.solar.GetSolarObjectFromBase(parent);
                
                // When the parent body is visible, the object is hidden if the camera lies within
                // parent.Radius of the segment from the parent's position to the object.
                if (IsVisible(parentSolarObject))
                {

                    Vector3D start = parent.GetPosition(TimeManager.Instance.JD, ZeroPoint);
                    Vector3D end = obj.position;
                    double distance = Vector3D.DistanceToSegment(start, end, Position);
                    bool visible = distance >= parent.Radius;
                    if (!visible) return false;
                }

                // Point missions hide when within 2 × SMALL_ORBIT_SIZE pixels of any non-moon
                // planet, i.e. 40 px with a pixel scale of 1.
                if (missionObject.IsPoint)
                {
                    for (int i = 0, count = Objects.Instance.planets.Count; i != count; ++i)
                    {
                        SolarObject planet = Objects.Instance.planets[i] as SolarObject;
                        if (planet == null || planet.IsMoon) continue;
                        double distance = Vector3D.Distance(planet.position, missionObject.position);
                        double pixelDistance = SkyUtils.PixelSizeByRadius(Height, Tan, distance, (Position - planet.position).magnitude);
                        if (pixelDistance < SMALL_ORBIT_SIZE * 2)
                        {
                            return false;
                        }
                    }
                }

                //NOTE if the parent of satellites and mission objects is zoomed in closely, keep them visible
                double objectSize = PixelSize(parentSolarObject);

                // Beyond the close-up rule in the note above, the object is shown when its orbit's
                // pixel size, or its offset from the follow target sized at CameraDistance,
                // exceeds BIG_ORBIT_SIZE.
                if ((objectSize > BIG_OBJECT_SIZE) && (missionObject.baseObject.OrbitLocalMultiplier != 0))
                {
                    return true;
                }
                //Вычисляем размер орбиты относительно цели игрока

                double orbitSize = PixelOrbitSize(obj);
                double pxDist = SkyUtils.PixelSizeByRadius(Height, Tan, (obj.position - FollowObject.position).magnitude, cameraManager.CameraDistance);

                return Math.Max(pxDist, orbitSize) > BIG_ORBIT_SIZE;

            }

            // Margin around a body's surface radius: 1.00005 while a mission is selected, 1.1 for
            // the sun, 1.01 otherwise. Example: radius 1000 with 1.01 hides the body once Position
            // − ZNear distance is 1010 or less, except for the listed pairs.
            double coefX = (SkyCoreBase.SelectedObject is MissionSolarObject) ? 1.00005 : ((obj == Objects.sun) ? 1.1 : 1.01);

            if (Vector3D.Distance(Position, obj.position) - cameraManager.ZNear <= coefX * SurfaceRadius(obj))
            {
                //NOTE visibility exceptions for: 2009 TU (1000012), Earth, New Horizons (200400603)
                bool isException = (obj.id == 1000012 && SkyCoreBase.SelectedObject.id == 200400603)
                    || (obj.id == 3 && obj.type == SkyObjectType.Planet)
                    || (SkyCoreBase.SelectedObject.id == 199600801 && obj.id == 2000433);

                if (!isException)
                {
                    return false;
                }
            }

            //NOTE fix 2009TU (1000012) moving around New Horizons (200400603) with ultra closeups
            if (SkyCoreBase.SelectedObject is MissionSolarObject && SkyCoreBase.SelectedObject.id == 200400603 && obj.type == SkyObjectType.Comet && obj.id == 1000012 && SkyCoreBase.SelectedObject.IsStationar())
            {
                // Hidden at camera distances under 0.0002, and whenever the camera is not flying
                // and the selection is the follow target.
                double current_zoom_cam_dist = cameraManager.CameraDistance;
                if (current_zoom_cam_dist < 0.0002)
                {
                    return false;
                }

                if (cameraManager.Flying == false && SkyCoreBase.SelectedObject == FollowObject)
                {
                    return false;
                }
            }

            //NOTE if isElliptical ("flying" orbit b/w other objects) we need to leave only selected/parent/followed
            if (obj is SolarObject)
            {
                if (obj.IsElliptical)
                {
                    bool foundException = false;

                    if (SkyCore.selection.SelectedObject is MissionSolarObject)
                    {
                        SkyObject parent = SkyCore.selection.SelectedObject.GetParent(TimeManager.Instance.JD);
                        if (parent == obj)
                        {
                            foundException = true;
                        }
                    }

                    // Elliptical bodies stay only when selected, previously selected, or the
                    // current parent of a selected mission.
                    if (!foundException && SkyCore.selection.SelectedObject != obj && SkyCore.selection.PreviousSelectedObject != obj)
                    {
                        return false;
                    }
                }

                // Solar bodies need an orbit larger than SMALL_ORBIT_SIZE pixels. Those with zero
                // orbit size and zero period stay visible.
                float pixelOrbitSize = PixelOrbitSize(obj);
                return pixelOrbitSize > SMALL_ORBIT_SIZE || pixelOrbitSize == 0 && (obj as SolarObject).baseObject.Period(TimeManager.Instance.JD) == 0;
            }

            // Any other object must have a positive pixel size and overlap the screen.
            float pixelSize = PixelSize(obj);
            return (pixelSize > 0) && GetVisibility(obj.GetDirection(this), pixelSize);
        }

        public bool IsVisible(SkyObject obj)
        {
            
            
            return visibleCached.CachedData(obj, Time.frameCount);
        }

        /// <summary>
        /// Selected and followed objects count as needed, plus one hard-coded mission and asteroid
        /// pair.
        /// </summary>
        public bool IsNeeded(SkyObject obj)
        {
            return (SkyCore.selection.SelectedObject == obj)	||
            (FollowObject == obj)
            || ((SkyCoreBase.SelectedObject is MissionSolarObject) && (SkyCoreBase.SelectedObject.id == 201605701) && obj.type== SkyObjectType.Asteroid && obj.id == 2101955); 
						//hardcode for mission 2016JO2

        }
            
        /// <summary>
        /// Missions get level 0, except a satellite that is selected or previously selected, which
        /// gets 2.
        /// </summary>
        public int LODNumber(SolarObject solarObject)
        {
            if(solarObject is MissionSolarObject){
                if(solarObject is SatelliteSolarObject){
                    if(SkyCore.selection.SelectedObject == solarObject || SkyCore.selection.PreviousSelectedObject == solarObject){
                        return 2;
                    }
                }
                return 0;
            }

            double tan = Math.Tan(TargetFov(solarObject) / 2 * 0.017453292519943295);
            float height = UniversalHeight; //there are no distort or lock consept anymore
            float pixelSize = PixelSize(solarObject);
            int value = 0;
            // The level comes from the cached PixelSize: under 32 px gives 0 and 1536 px or more
            // gives 5. Example: 500 px gives 3. The result is capped at
            // FeatureAvailability.TextureMaxLod.
            if (pixelSize < 32)
                value = 0;
            else if (pixelSize < 64)
                value = 1;
            else if (pixelSize < 384)
                value = 2;
            else if (pixelSize < 768)
                value = 3;
            else if (pixelSize < 1536)
            {
                value = 4;
            }
            else
            {
                value = 5;
            }
            if (value > FeatureAvailability.TextureMaxLod)
            {
                value = FeatureAvailability.TextureMaxLod;
            }
            return value;
        }

        /// <summary>
        /// Sizes the body with UniversalHeight at SkyCore.InfoTargetDistance instead of the camera
        /// distance. It then maps log2(2 × px) − 6, clamped to [minLOD, maxLOD], onto 0..1.
        /// Example: 64 px gives 7 − 6 = 1, which is 0.25 with minLOD 0 and maxLOD 4.
        /// </summary>
        public float LODCoef(SolarObject solarObject, float minLOD, float maxLOD)
        {
            double fov = TargetFov(solarObject) / 2;
            double tan = Math.Tan(fov * 0.017453292519943295);
            float height = UniversalHeight;
            float pixelSize = SkyUtils.PixelSizeByRadius(height, tan, SkyCoreBase.Viewer.SurfaceRadius(solarObject), SkyCore.InfoTargetDistance(solarObject));
            float coef = Mathf.Clamp(Mathf.Log(pixelSize * 2.0f, 2.0f) - 6, minLOD, maxLOD);
            coef = (coef - minLOD) / (maxLOD - minLOD);
            return coef;
        }

        public float TrajectoryAlpha(ITrajectoryObject obj)
        {
            //NOTE: antialiasing behavior debug mode
            if (SkyCore.Instance.TrajectoryAlphaOneForInspector)
            {
                return 1.0f;
            }
            
            // Combines four factors (orbit size, object size, viewing angle and body visibility)
            // into a target alpha.
            double t = TimeManager.Instance.JD + obj.TrajectoryTimeShift;

            Vector3D viewDir = obj.TrajectoryFocus(t, this) - Position;

            double viewDist = viewDir.magnitude;

            double orbitSize = obj.TrajectorySize(t);

            double orbitPixelSize = SkyUtils.PixelSizeByRadius(Height, Tan, orbitSize, viewDist);

            // 0 at SMALL_ORBIT_SIZE pixels or fewer, 1 at BIG_ORBIT_SIZE or more. With a pixel
            // scale of 1, a 60 px orbit gives 0.5.
            double orbitAlpha = MathEx.clamp01((orbitPixelSize - SMALL_ORBIT_SIZE) / (BIG_ORBIT_SIZE - SMALL_ORBIT_SIZE));

            double objectAlpha = 1;
            SolarTrajectoryObject solarObject = obj as SolarTrajectoryObject;

            if (orbitAlpha > 0)
            {
                // Large bodies hide their own orbit: alpha falls from 1 to 0 as the body grows
                // from SMALL_OBJECT_SIZE to BIG_OBJECT_SIZE pixels. Point solar objects skip this.
                if (solarObject == null || !solarObject.solar.IsPoint)
                {
                    Vector3D objectPosition = obj.TrajectoryPosition(t, true);
                    Vector3D viewPos = objectPosition + viewDir;
                    double viewPosDist = viewPos.magnitude;
                    double objectSize = obj.TrajectoryObjectSize(true);
                    double objectPixelSize = SkyUtils.PixelSizeByRadius(Height, Tan, objectSize, viewPosDist);
                    objectAlpha = MathEx.clamp01((BIG_OBJECT_SIZE - objectPixelSize) / (BIG_OBJECT_SIZE - SMALL_OBJECT_SIZE));
                }
            }

            double angleAlpha = 1;
            if (orbitAlpha * objectAlpha > 0 && solarObject != null && !(solarObject.solar is MissionSolarObject))
            {
                // check orthogonality of the orbit plane to the view direction
                Vector3D p0 = obj.TrajectoryPosition(t, true);
                // Two positions a thousandth of a period apart give the orbit-plane normal. If
                // they coincide the earlier point t − dt is used instead.
                double dt = obj.TrajectoryPeriod(t) / 1000.0;
                Vector3D p1 = obj.TrajectoryPosition(t + dt, true);
                if (p1 == p0)
                {
                    p0 = obj.TrajectoryPosition(t - dt, true);
                }
                Vector3D nn = Vector3D.Cross(p0, p1 - p0).normalized;
                double acn = Math.Acos(Math.Abs(Vector3D.Dot(Forward, nn)));
                // acn is the angle between Forward and the normal, from 0 to 90°. Alpha is 1 up to
                // 60°, 0 from 89°, and 0.5 at 74.5°.
                angleAlpha = MathEx.clamp01((BIG_ORBIT_SCREEN_ANGLE - acn) / (BIG_ORBIT_SCREEN_ANGLE - SMALL_ORBIT_SCREEN_ANGLE));
            }

            double objAlpha = 1;
            if (orbitAlpha * objectAlpha * angleAlpha > 0)
            {
                double followObjectSize = PixelSize(FollowObject) / Screen.height;
                if (solarObject != null && !(solarObject.solar is MissionSolarObject))
                {
                    if (!IsVisible(solarObject.solar) || (!GetScreenVisibility(solarObject.solar)))
                    {
                        // When the orbiting body itself is hidden or off screen, the trajectory
                        // fades with the follow target's share of screen height, remapped from
                        // 0.1..0.5 and subtracted from 1.
                        objAlpha = 1 - MathEx.RemapToRange(followObjectSize, StarNearClipPlane, 0.5, 0, 1);
                    }
                }
            }

            if (SkyCore.Instance.LogSelectedObjectTrajectoryAlphaForInspector && solarObject != null && solarObject.solar == SkyCore.selection.SelectedObject)
            {
                Debug.Log("Trajectory alpha " + orbitAlpha + " " + objectAlpha + " " + angleAlpha + " " + objAlpha);
            }
            float alpha = (float)(orbitAlpha * objectAlpha * angleAlpha * objAlpha);
            float alphaResult = TrajectoryManager.Instance.GetTrajectory(obj, this).Alpha;
            // The product is not returned directly. MathEx.go_to is applied to the trajectory's
            // current Alpha with the target and a step of Time.deltaTime * 5, and that result is
            // returned.
            MathEx.go_to(ref alphaResult, alpha, Time.deltaTime * 5.0f);

            return alphaResult;
        }

        /// <summary>
        /// Returns false when there is no fade script. Otherwise it returns true at once and later
        /// passes the finished flag to completion, disabling the fade script first when the fade
        /// finished.
        /// </summary>
        public bool FadeSpaceInAnimated(Action<bool> completion)
        {
            if (_fadeScript == null)
            {
                return false;
            }
            _fadeScript.FadeSpaceInAnimated((bool finished) =>
            {
                if (finished)
                {
                    _fadeScript.enabled = false;
                }
                if (completion != null)
                {
                    completion(finished);
                }
                
            });

            return true;
        }

        /// <summary>
        /// The fade script is enabled before the fade starts, since Awake and a finished fade-in
        /// leave it disabled.
        /// </summary>
        public bool FadeSpaceOutAnimated(Action<bool> completion)
        {
            if (_fadeScript == null)
            {
                return false;
            }
            if (!_fadeScript.enabled)
            {
                _fadeScript.enabled = true;
            }
            _fadeScript.FadeSpaceOutAnimated((bool finished) =>
            {
                if (completion != null)
                {
                    completion(finished);
                }

            });

            return true;
        }

        /// <summary>
        /// Objects without a trajectory get 0. Only the selected mission gets the special sizing
        /// below; any other object uses its trajectory size, or 0 when its period is 0.
        /// </summary>
        public double OrbitRadius(SkyObject obj)
        {
            if ((obj.TrajectoryObject == null))
            {
                return 0;
            }

            double jd = TimeManager.Instance.JD;
            double period = obj.TrajectoryObject.TrajectoryPeriod(jd);
            MissionSolarObject missionObject = obj as MissionSolarObject;
            SolarObject followedSolarObject = FollowObject as SolarObject;
            
            if ((missionObject != null) && (missionObject == SkyCore.selection.SelectedObject))
            {
                bool isParentObject = false;
                BaseSolarObject baseSolarObject = missionObject.baseObject;
                int orbitIndex = baseSolarObject.OrbitIndexByJD(jd);
                SolarOrbit solarOrbit = baseSolarObject.orbits[orbitIndex];
                SolarOrbit fixedRadiusOrbit = null;                    
                // Looks ahead through later orbits for the first one around the followed body
                // whose body math has a fixed radius.
                for (int i = orbitIndex; i < baseSolarObject.orbits.Count - 1; i++)
                {                        
                    SolarOrbit nextSolarOrbit = baseSolarObject.orbits[i + 1];
                    if (followedSolarObject != null && (nextSolarOrbit.parent == followedSolarObject.baseObject) && (IsFixedRadiusOrbit(nextSolarOrbit) == true))
                    {
                        fixedRadiusOrbit = nextSolarOrbit;
                        break;
                    }
                }

                bool isOrbitFixedRadius = IsFixedRadiusOrbit(solarOrbit);
                // Unless the current orbit is a fixed-radius orbit around the followed body, the
                // radius is 1.2 × the mission's heliocentric distance from the followed body. It
                // is raised to 1.2 × the upcoming fixed orbit's size if that is larger. Example: 5
                // units away gives 6, and an upcoming orbit of size 10 gives 12.
                isParentObject = !isOrbitFixedRadius || followedSolarObject == null || solarOrbit.parent != followedSolarObject.baseObject;
                if (isParentObject)
                {
                    Vector3D heliocentricEclipticPosition = missionObject.baseObject.GetHeliocentricEclipticPosition(jd);
                    
                    Vector3D startHCPosition;
                    if (followedSolarObject != null && followedSolarObject != missionObject)
                    {
                        startHCPosition = followedSolarObject.baseObject.GetHeliocentricEclipticPosition(jd);
                        heliocentricEclipticPosition -= startHCPosition;
                    }
                    double radius = heliocentricEclipticPosition.magnitude * 1.2;
                    
                    if (fixedRadiusOrbit != null)
                    {
                        radius = Math.Max(fixedRadiusOrbit.orbit.OrbitSize(jd) * 1.2, radius);
                    }

                    return radius;                        
                }
                else
                {
                    if (period == 0) return 0;
                    // Inside a fixed-radius orbit around the followed body, the trajectory size
                    // gets the same 1.2 margin.
                    return obj.TrajectoryObject.TrajectorySize(jd) * 1.2;
                }
            }
            
            if (period == 0) return 0;

            return obj.TrajectoryObject.TrajectorySize(jd);
            
        }

        /// <summary>
        /// Same alpha rule as the delegate built in Init: satellites fade at sp × 2, missions with
        /// a finite nonzero period at sp × 0.5, and everything else gets 1.
        /// </summary>
        static float OrbitAlpha(SolarObject obj)
        {
            if (obj.type == SkyObjectType.Satellite)
            {
                double sp = Math.Abs(TimeManager.Instance.JDspeed) / obj.TrajectoryObject.TrajectoryPeriod(TimeManager.Instance.JD);
                return 1 - Mathf.Clamp01((float)sp * 2);
            }
            else if (obj.type == SkyObjectType.Mission)
            {
                double period = obj.TrajectoryObject.TrajectoryPeriod(TimeManager.Instance.JD);
                if (period != 0 && period < Trajectory.MaxPeriod)
                {
                    double sp = Math.Abs(TimeManager.Instance.JDspeed) / period;
                    return 1 - Mathf.Clamp01((float)sp * 0.5f);
                }
            }
            
            return 1;
        }
    }
}
