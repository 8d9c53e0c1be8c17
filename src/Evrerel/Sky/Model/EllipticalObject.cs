namespace Evrerel.Sky {
    // Row of the EllipticalObject table: an asteroid, dwarf planet or comet with its orbital
    // elements (angles in degrees, semiMajorAxis and pericenterDistance in AU, period in years,
    // epoch and timeOfPericenter as JD, meanMotion in degrees a day, radius in km).
    public class EllipticalObject {
        public int id { get; set; }
        public SkyObjectType type { get; set; }
        public string name { get; set; }
        public double radius { get; set; }
        public int hasModel { get; set; }
        public bool hasTexture { get; set; }
        public float albedo { get; set; }
        public float fakeRadiusScale { get; set; }
        public double epoch { get; set; }
        public double period { get; set; }
        public double semiMajorAxis { get; set; }
        public double eccentricity { get; set; }
        public double inclination { get; set; }
        public double ascendingNode { get; set; }
        public double argOfPericenter { get; set; }
        public double meanAnomaly { get; set; }
        public double meanMotion { get; set; }
        public double pericenterDistance { get; set; }
        public double timeOfPericenter { get; set; }
    }
}
