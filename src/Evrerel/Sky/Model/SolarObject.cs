using System;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky {
    // A body, mission or satellite of the solar system: wraps the orbital object baseObject and adds
    // the orrery scaling (fake radius, orbit and global scales blended by FakeSizeProgress), the
    // point/surface rule and the info-panel values.
    public class SolarObject : SkyObject, IInfoObject {
        public delegate float ExternalAlphaDelegate(SolarObject obj);

        public static class ObjectModelPath {
            public static readonly ModelType MATERIAL_TYPE_PLANET = ModelType.Emissive;
        }

        // Comet tails are drawn only nearer than this to the Sun: 5 AU in scene units.
        public static double MaxCometTailDistance = 5 * AstroConstants.AU;

        public static ExternalAlphaDelegate ExternalAlphaFunction;

        public BaseSolarObject baseObject;
        public float currentRadiusScale = 1.0f;
        public bool HideInOrrery;

        protected float _fakeRadiusScale = 1.0f;
        protected float _fakeOrbitScale = 1.0f;
        protected float _fakeGlobalScale = 1.0f;

        private float fakeSizeProgress;

        public SolarObject(int id, SkyObjectType type, string name, BaseSolarObject baseObject, bool isMoon) {
            this.id = id;
            this._type = type;
            this.name = name;
            this.baseObject = baseObject;
            IsMoon = isMoon;
            IsSelectable = true;
            ObjectModelType = ModelType.Default;
            TrajectoryObject = new SolarTrajectoryObject(this);
        }

        public float MinAllowablePixelSize { get; protected set; }
        public bool IsSelectable { get; protected set; }
        public ModelType ObjectModelType { get; protected set; }
        public bool HasMissions { get; protected set; }
        public float Albedo { get; protected set; }
        public bool IsMoon { get; private set; }

        public virtual string TypeIdentifier {
            get { return null; }
        }

        public float FakeOrbitScale {
            get { return _fakeOrbitScale; }
        }

        // 0 shows real sizes, 1 the orrery sizes.
        public float FakeSizeProgress {
            get { return fakeSizeProgress; }
            set {
                fakeSizeProgress = value;
                currentRadiusScale = Mathf.Lerp(1.0f, _fakeRadiusScale, value);
                baseObject.OrbitLocalMultiplier = Mathf.Lerp(1.0f, _fakeOrbitScale, value);
            }
        }

        public void UpdateGlobalMultiplier(float progress) {
            baseObject.OrbitGlobalMultiplier = Mathf.Lerp(1.0f, _fakeGlobalScale, progress);
        }

        public float ExternalAlpha {
            get { return ExternalAlphaFunction != null ? ExternalAlphaFunction(this) : 1.0f; }
        }

        // Key of the object in MissionData.json links: "type-id", as for every other sky object.
        public string objString {
            get { return ((int)type) + "-" + id; }
        }

        public double SurfaceRadiusAtMaximalZoom {
            get { return baseObject.Radius; }
        }

        // Drawn as a point while its true radius covers fewer pixels than its minimum size.
        public bool IsPoint {
            get {
                IViewer viewer = SkyCoreBase.Viewer;
                if (viewer == null)
                    return true;
                double distance = Vector3D.Distance(position, viewer.Position);
                float pixels = SkyUtils.PixelSizeByRadius(viewer.Height, viewer.Tan, viewer.SurfaceRadius(this), distance);
                return pixels < MinAllowablePixelSize;
            }
        }

        public virtual bool IsStationaryMission {
            get { return false; }
        }

        // True when obj is a mission that has landed on this body.
        public bool HasLandingMission(SkyObject obj) {
            MissionSolarObject mission = obj as MissionSolarObject;
            return mission != null && mission.IsStationaryMission && mission.StationaryOrbit.parent == baseObject;
        }

        public virtual Vector3D GetPosition(double JD, Vector3D zeroPoint) {
            return baseObject.GetPosition(JD, zeroPoint);
        }

        protected override Vector3D AbsolutePosition(double JD) {
            return baseObject.GetHeliocentricEclipticPosition(JD);
        }

        // Radians, seen from the navigator's planet centre.
        public double SpheroidAngularSize {
            get {
                Vector3D p = baseObject.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter);
                return Math.Atan2(baseObject.Radius, p.magnitude);
            }
        }

        public virtual double AngularSize {
            get { return SpheroidAngularSize; }
        }

        // Radians added to the horizon altitude for rising and setting.
        protected virtual double RiseSetCorrection {
            get { return 0; }
        }

        // Sun-object-observer angle in radians (0..pi).
        public double UnsignedPhaseAngle(SkyObject sun) {
            Vector3D observer = SkyCoreBase.NavigatorCenter + SkyCoreBase.NavigatorPosition;
            return Vector3D.Angle(sun.realPosition - realPosition, observer - realPosition);
        }

        // Absolute magnitude from diameter and albedo, then distances from the Sun and observer.
        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator) {
            double diameterKm = 2 * baseObject.Radius * AstroConstants.EarthRadiusKM;
            double albedo = Albedo > 0 ? Albedo : 0.15;
            double h = 5 * Math.Log10(1329.0 / (diameterKm * Math.Sqrt(albedo)));
            Vector3D observer = navigator.Center(JD) + navigator.Position(JD);
            double r = Vector3D.Distance(realPosition, sun.realPosition) / AstroConstants.AU;
            double d = Vector3D.Distance(realPosition, observer) / AstroConstants.AU;
            return (float)(h + 5 * Math.Log10(r * d));
        }

        // Near plane and far-minus-near span around the body for the viewer.
        public void GetLocalNearFar(double JD, IViewer viewer, out double near, out double farmnear, bool withNeighbors) {
            double radius = baseObject.Radius * currentRadiusScale;
            double extent = radius * (withNeighbors ? 3.0 : 1.5);
            double distance = Vector3D.Distance(position, viewer.Position);
            near = Math.Max(distance - extent, extent * 0.001);
            farmnear = distance + extent - near;
        }

        public virtual string GetFiguresKind() {
            return null;
        }

        public virtual string galleryTag {
            get { return tag; }
        }

        // The infographics of a body are those of its figures kind (StreamingAssets/Info/Infographics).
        public string GetInfographicsKind() {
            return GetFiguresKind();
        }

        public string[] GetFactsIdentifiers() {
            return new string[] { tag };
        }

        public bool Allowed3D {
            get { return ObjectModelType != ModelType.None; }
        }

        public virtual bool AtlasAvailability {
            get { return false; }
        }

        // Values of the info-panel figures: a localized value for this object wins.
        public virtual string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator) {
            string tagKey = key + "_TAG_VALUE_" + tag;
            string localized = Localization.Localize(tagKey, "info");
            if (localized != tagKey)
                return localized;

            Vector3D observer = navigator.Center(JD) + navigator.Position(JD);
            Vector3D position = baseObject.GetHeliocentricEclipticPosition(JD);
            // Pluto (91), no moon though it orbits the Pluto system's barycentre, has the system's
            // period round the Sun and its moons.
            BaseSolarObject system = id == 91 ? baseObject.Parent(JD) : baseObject;
            switch (key) {
                case "RA":
                    return FormatUtils.HourToString(SkyUtils.WorldToRaDec(position - observer).x);
                case "DEC":
                    return FormatUtils.DegreeToString(SkyUtils.WorldToRaDec(position - observer).y, true);
                case "AZM":
                    return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
                case "ALT":
                    return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
                case "VISUAL_MAGNITUDE":
                    return GetMagnitude(sun, JD, navigator).ToString("0.0");
                case "APPARENT_DIAMETER":
                    return FormatUtils.DegreeToString(2 * AngularSize * Mathf.Rad2Deg, false);
                case "RADIUS":
                    return FormatUtils.FormatKM(baseObject.Radius * AstroConstants.EarthRadiusKM);
                case "PERIOD":
                    return FormatUtils.FormatPeriod(system.Period(JD));
                case "DISTANCE_FROM_SUN":
                    return FormatUtils.FormatDistanceAU(Vector3D.Distance(position, Objects.sun.baseObject.GetHeliocentricEclipticPosition(JD)) / AstroConstants.AU);
                case "DISTANCE_FROM_EARTH":
                    // Below a hundredth of an AU (the Moon) the two decimals of AU say nothing: km.
                    double distance = Vector3D.Distance(position, observer);
                    return distance < AstroConstants.AU / 100 ? FormatUtils.FormatKM(distance * AstroConstants.EarthRadiusKM) : FormatUtils.FormatDistanceAU(distance / AstroConstants.AU);
                case "SATELLITES":
                    int count = Objects.Instance.solarObjects.FindAll(x => x.IsMoon && x.baseObject.Parent(JD) == system).Count;
                    return count > 0 ? count.ToString() : null;
            }
            return null;
        }
    }
}
