using System.Collections.Generic;

namespace Evrerel.Sky {
    // One satellite category of catalogs/satellites.json ("name", "localizedName"); its list is
    // filled when the category file is loaded.
    public class SatellitesCategory {
        public string name;
        public string localizedName;
        public List<SatelliteSolarObject> satellites = new List<SatelliteSolarObject>();

        public SatellitesCategory(string name, string localizedName) {
            this.name = name;
            this.localizedName = localizedName;
        }
    }
}
