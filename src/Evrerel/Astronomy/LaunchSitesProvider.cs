/*
 * Keeps a fixed table of launch pads keyed by integer id, filled once when the static Instance is
 * created. Pads are looked up either by id or by a mission's LaunchSiteID. Lookups never add
 * entries, and an unknown id yields null rather than an exception, so callers must check the
 * result.
 */
using System.Collections.Generic;
using Evrerel.Sky;

namespace Evrerel.Astronomy {
    /// <summary>
    /// One pad: the id that missions refer to, a display name and geographic coordinates.
    /// </summary>
    public class LaunchSite {
        public int id;
        public string name;
        public double lat;   // degrees, north positive
        public double lon;   // degrees, east positive

        public LaunchSite(int id, string name, double lat, double lon) {
            this.id = id;
            this.name = name;
            this.lat = lat;
            this.lon = lon;
        }
    }

    /// <summary>
    /// The launch pads that missions name by id (MissionObject/MissionData launchSiteID).
    /// </summary>
    public class LaunchSitesProvider {
        /// <summary>
        /// The constructor is private, so this shared instance holds the only table.
        /// </summary>
        public static LaunchSitesProvider Instance = new LaunchSitesProvider();

        Dictionary<int, LaunchSite> sites = new Dictionary<int, LaunchSite>();

        LaunchSitesProvider() {
            Add(new LaunchSite(1, "Baikonur Cosmodrome", 45.920, 63.342));
            Add(new LaunchSite(2, "Cape Canaveral", 28.489, -80.578));
            Add(new LaunchSite(3, "Kennedy Space Center", 28.573, -80.649));
            Add(new LaunchSite(4, "Plesetsk Cosmodrome", 62.925, 40.577));
            Add(new LaunchSite(5, "Vandenberg", 34.742, -120.572));
            Add(new LaunchSite(6, "Guiana Space Centre, Kourou", 5.239, -52.768));
            Add(new LaunchSite(7, "Tanegashima Space Center", 30.400, 130.970));
            Add(new LaunchSite(8, "Satish Dhawan Space Centre", 13.720, 80.230));
            Add(new LaunchSite(9, "Jiuquan", 40.958, 100.291));
            Add(new LaunchSite(10, "Xichang", 28.246, 102.027));
            Add(new LaunchSite(11, "Uchinoura Space Center", 31.251, 131.079));
            Add(new LaunchSite(12, "Wenchang", 19.614, 110.951));
            Add(new LaunchSite(13, "Vostochny Cosmodrome", 51.884, 128.334));
        }

        void Add(LaunchSite site) {
            // Assigns through the indexer, so a repeated id replaces the earlier site instead of
            // throwing.
            sites[site.id] = site;
        }

        public LaunchSite GetLaunchSiteById(int id) {
            LaunchSite site;
            return sites.TryGetValue(id, out site) ? site : null;
        }

        public LaunchSite GetLaunchSite(MissionSolarObject mission) {
            // A null mission throws on the property access; an id missing from the table gives
            // null.
            return GetLaunchSiteById(mission.LaunchSiteID);
        }
    }
}
