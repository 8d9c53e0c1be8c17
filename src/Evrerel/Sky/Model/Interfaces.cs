using System;
using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel.Sky {
    // The camera: positions are relative to ZeroPoint; field of view in degrees, Tan = tan(fov/2).
    public interface IViewer {
        Vector3D Position { get; }
        Vector3D ZeroPoint { get; }
        Vector3D Forward { get; }
        QuaternionD Rotation { get; }
        SkyObject TrackedObject { get; }
        float Height { get; }
        float UniversalHeight { get; }
        double Tan { get; }
        double UniversalTan { get; }
        double UniversalCos { get; }
        float UniversalFieldOfView { get; }
        float MaxFOV { get; }
        float Scale { get; }
        double Near { get; }
        double Far { get; }
        double FarMNear { get; }
        bool IsVisible(SkyObject obj);
        bool IsNeeded(SkyObject obj);
        float PixelSize(SkyObject obj);
        double SurfaceRadius(SkyObject obj);
        double TargetFov(SkyObject obj);
        int LODNumber(SolarObject solarObject);
        float TrajectoryAlpha(ITrajectoryObject obj);
    }

    // The observer on a planet's surface: Center is the planet's centre, Position the observer's
    // offset from it.
    public interface INavigator {
        Vector3D Center(double jd);
        Vector3D Position(double jd);
        Vector3D Up(double jd);
        QuaternionD LookRotation(double jd);
    }

    public interface ISelection {
    }

    // Source of an orbit trajectory's geometry.
    public interface ITrajectoryObject {
        SolarOrbit TrajectoryOrbit(double JD);
        Vector3D TrajectoryPosition(double JD, bool scaled);
        Vector3D TrajectoryFocus(double JD, IViewer viewer, bool scaled = false);
        double TrajectoryPeriod(double JD);
        double TrajectorySize(double JD, bool scaled = true);
        double TrajectoryObjectSize(bool scaled);
        double TrajectoryTimeShift { get; }
        BaseSolarObject TrajectoryParent { get; set; }
    }

    // Something the info panel can show.
    public interface IInfoObject {
        string tag { get; }
        string galleryTag { get; }
        bool Allowed3D { get; }
        bool AtlasAvailability { get; }
        string[] GetFactsIdentifiers();
        string GetFiguresKind();
        string GetInfographicsKind();
        string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator);
    }

    // An extra, asynchronous source of search results: the search view starts and stops it with
    // the query, and it reports what it found through Found.
    public interface IExternalSearchSource {
        event Action<IEnumerable<Evrerel.Interface.SearchItem>> Found;
        void StartSearching(string searchText);
        void StopSearching();
    }
}
