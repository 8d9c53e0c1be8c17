namespace Evrerel.Sky {
    // Row of the PlanetObject table: the Sun, planets and moons. radius in km.
    public class PlanetObject {
        public int id { get; set; }
        public int parentID { get; set; }
        public string name { get; set; }
        public double radius { get; set; }
        public bool selectable { get; set; }
        public bool hasMissions { get; set; }
        public int hasModel { get; set; }
        public float fakeRadiusScale { get; set; }
        public float fakeOrbitScale { get; set; }
        public float fakeGlobalScale { get; set; }
    }
}
