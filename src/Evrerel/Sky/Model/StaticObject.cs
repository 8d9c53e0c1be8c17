using Evrerel.MathLib;
using SQLite;

namespace Evrerel.Sky {
    // A fixed object of the celestial sphere, one row of the database (Star, Constellation, Meteor).
    // ra in hours, dec in degrees, distance in parsecs.
    public abstract class StaticObject : SkyObject {
        public double ra { get; set; }
        public double dec { get; set; }
        public virtual float magnitude { get; set; }
        public double distance { get; set; }
        public string constellation { get; set; }

        [Ignore]
        public Vector3D direction {
            get { return SkyUtils.RaDecToWorld((float)ra, (float)dec); }
        }

        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator) {
            return magnitude;
        }
    }
}
