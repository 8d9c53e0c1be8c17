namespace Evrerel.Astronomy.Missions {
    /// <summary>
    /// Something launched from a site (LaunchSitesProvider id) at a Julian date.
    /// </summary>
    public interface ILaunched {
        int launchSiteID { get; }
        double launchTime { get; }
    }
}
