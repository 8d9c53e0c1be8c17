using System.Collections.Generic;

namespace Evrerel.Sky {
    // A named group of satellite categories (the "sections" of catalogs/satellites.json).
    public class SatellitesSection {
        public string name;
        public List<SatellitesCategory> categories = new List<SatellitesCategory>();

        public SatellitesSection(string name) {
            this.name = name;
        }
    }
}
