namespace Evrerel.MathLib {
    /// <summary>
    /// Observer's place on a body: longitude and latitude in degrees, altitude in metres.
    /// </summary>
    public class Location {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
    }
}
