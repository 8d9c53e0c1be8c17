using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// The app's controller, on the scene object "SkyCore". It hands the scene's main scripts to
    /// everyone through statics, answers SkyCoreBase's questions, makes the start-up calls that no
    /// other script makes, and runs the sky's part of each frame before every other Update: time,
    /// positions, the camera (its CameraManager is disabled in the scene and updated from here), then
    /// the followed object and the zero point. The first selection starts the opening flight.
    /// </summary>
    public class SkyCore : MonoBehaviour
    {
        public static SkyCore Instance;
        public static SkyViewerScript skyViewer;
        public static SelectionScript selection;
        public static SolarScript solar;
        public static SolarWalkStarsScript starsScript;
        public static Navigator navigator;

        public SkyViewerScript skyViewerScript;
        public SelectionScript selectionScript;
        public SolarScript solarScript;
        public SolarWalkStarsScript stars;

        public bool TrajectoryAlphaOneForInspector;
        public bool LogSelectedObjectTrajectoryAlphaForInspector;

        public event Action<bool> InitialFlightChanged;

        public bool InitialFlight { get; private set; }

        // A view shows one turn of this period in about ten seconds at the top speed.
        const double SecondsPerTurn = 10;

        /// <summary>
        /// Runs when the scene activates this object, after the other scripts have woken up.
        /// </summary>
        void Awake()
        {
            Instance = this;
            skyViewer = skyViewerScript;
            selection = selectionScript;
            solar = solarScript;
            starsScript = stars;

            States.Load();
            PathManagerTune.Init();
            // Downloads and worker threads hand their results back through the Dispatcher's runner.
            Dispatcher.Init();
            // The time manager must be the app's one before anything reads TimeManager.Instance.
            TimeManager.Instance = SolarWalkTimeManager.Instance;

            SkyCoreBase core = SkyCoreBase.Instance;
            core.GetViewer = () => skyViewer;
            core.GetSelectedObject = () => selection.SelectedObject;
            core.GetNavigatorPosition = () => navigator.Position();
            core.GetNavigatorCenter = () => navigator.Center();
            core.GetNavigatorLookRotation = () => navigator.LookRotation();
            core.GetProjectionHighQuality = () => true;
            // The missions surface only reports itself; nothing here depends on it.
            core.OnSurfaceEnabled = surface => { };
            core.OnSurfaceDisabled = surface => { };
            // The sky's colours are the app's style colours: a key, else the fallback key.
            VisualState.GetColorByKey = (key, fallback) => {
                Color color;
                return Styles.Instance.ColorByKey(key, out color) || fallback == null ? color : Styles.Instance.ColorByKey(fallback);
            };
            Styles.Instance.OnModeChanged += VisualState.StyleChanged;

            // The sky's catalogue is built here, before anything looks into it.
            Objects objects = Objects.Instance;
            navigator = new Navigator();
            navigator.JD = TimeManager.Instance.JD;

            skyViewer.Init();
            solar.Init();
            // The deep sky: a game object for each object of the database under the Gala layer, of
            // the kind its data names (a galaxy, a globular cluster, else a nebula with its tomography).
            foreach (SkyObject obj in objects.map[SkyObjectType.DSO])
            {
                string kind = ObjectsDB.GetDSOGalaxyInfo(obj.id) != null ? "Galaxy" : ObjectsDB.GetDSOGlobularInfo(obj.id) != null ? "Globular" : "Nebula";
                GameObject dso = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/DSO/" + kind));
                dso.name = obj.name;
                dso.transform.parent = GameObject.Find("Sky/Gala").transform;
                dso.GetComponent<DeepSpaceGameObject>().dso = (DeepSpaceObject)obj;
            }
            // Earth's craft: the satellite catalogue, the bundled copy first, then the download.
            // Their trajectories are drawn from their orbits like every other body's: the
            // trajectory line and the camera ask for the orbit at a date, which only that kind gives.
            SatelliteSolarObject.UseOrbitTrajectory = false;
            SatellitesCollection.LoadCategory(SolarScript.MainCategoryName, true);
            selection.UpdateSelection += HandleSelectionUpdated;
            // A calendar event's "View": the panels close and its object is selected at its start.
            CalendarProvider.Instance.OnShowEvent = e => {
                GameObject.Find("PanelManager").GetComponent<PanelManager>().CloseAll();
                selection.SelectObjectFromSearch(e.SelectedObject, SelectTime.Exact(e.StartDate.Value));
            };
            // The calendar, like the satellites: the bundled copy (read above), then the download.
            CalendarProvider.Instance.UpdateData(null);

            // The opening flight frames the first body at the saved mode's sizes (orrery or real).
            objects.ResetGlobalMultiplier(States.isOrreryMode);
            objects.FakeSizeProgress = States.isOrreryMode ? 1 : 0;
            skyViewer.InvalidateCaches();

            InitialFlight = true;
            selection.SelectedObject = objects.FindSolarObjectById(3);
            if (InitialFlightChanged != null)
                InitialFlightChanged(true);
        }

        void Update()
        {
            double jd = TimeManager.Instance.Update();
            navigator.JD = jd;
            Objects.Instance.UpdatePositions(jd, skyViewer.ZeroPoint);

            skyViewer.cameraManager.Update();
            // Every frame, so that the slider follows a fixed speed (now or optimal).
            UpdateSpeedForCurrentView(false);
            skyViewer.UpdateFollowedObject();
            skyViewer.UpdateZeroPoint();

            if (InitialFlight && !skyViewer.cameraManager.Flying)
                EndInitialFlight();
        }

        /// <summary>
        /// The user took over during the opening flight: the camera stays where it is.
        /// </summary>
        public void BreakInitialFlight()
        {
            if (!InitialFlight)
                return;
            skyViewer.cameraManager.FixCamera(null, null, true);
            EndInitialFlight();
        }

        void EndInitialFlight()
        {
            InitialFlight = false;
            // The camera starts at the opening view at once; from then on it flies between bodies
            // (only a time change jumps, SelectionScript.SelectObjectFromSearch).
            skyViewer.cameraManager.NoAnimation = false;
            if (InitialFlightChanged != null)
                InitialFlightChanged(false);
        }

        public void SelectSun()
        {
            selection.SelectedObject = Objects.sun;
        }

        public void SelectEarth()
        {
            selection.SelectedObject = Objects.earth;
        }

        /// <summary>
        /// Sets the top time speed for what the camera is going to: the period of the outermost
        /// moon of the followed body, or its own period when it has none.
        /// </summary>
        public void UpdateSpeedForCurrentView(bool optimal)
        {
            double jd = TimeManager.Instance.JD;
            SkyObject target = skyViewer.cameraManager.FlyToObject;
            if (target == null)
                target = skyViewer.FollowObject;
            SolarObject body = target as SolarObject;
            double period = 0;
            if (body != null)
            {
                IList<SolarObject> moons = solar.GetMoons(body);
                SkyObject orbiting = moons.Count > 0 ? moons[moons.Count - 1] : body;
                if (orbiting.TrajectoryObject != null)
                    period = orbiting.TrajectoryObject.TrajectoryPeriod(jd);
            }
            if (period <= 0 || period >= Trajectory.MaxPeriod)
                period = double.PositiveInfinity;
            SolarWalkTimeManager.Instance.UpdateSpeeds(period / SecondsPerTurn);
            if (optimal)
                SolarWalkTimeManager.Instance.IsOptimal(true);
        }

        /// <summary>
        /// The camera distance at which a selected body is framed (see
        /// CameraManager.ChangeCameraOnUpdateFollowObject): its surface radius over 70% of the
        /// screen height, 50% for a stationary one.
        /// </summary>
        public static double InfoTargetDistance(SolarObject obj)
        {
            float share = SkyObjectExtensions.IsStationarSolarObject(obj, TimeManager.Instance.JD) ? 0.5f : 0.7f;
            return skyViewer.SurfaceRadius(obj) / (skyViewer.Tan * share);
        }

        void HandleSelectionUpdated()
        {
            Star star = selection.SelectedObject as Star;
            if (star != null)
                starsScript.UpdateSelectedStar(star);
            // The selected object's time limits: a mission's flight, else those SelectTime.Select
            // gives every other object.
            MissionSolarObject mission = selection.SelectedObject as MissionSolarObject;
            SolarWalkTimeManager.Instance.SetJDLimits(mission != null ? mission.LaunchJD : TimeManager.FromJD, mission != null ? mission.StopJD : TimeManager.ToJD);
        }
    }
}
