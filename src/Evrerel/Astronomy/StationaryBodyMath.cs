using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    /// <summary>
    /// A point fixed on the turning surface of the parent: latitude and longitude in degrees,
    /// radius (distance from the centre) in world units.
    /// </summary>
    public class StationaryBodyMath : BaseBodyMath {
        public double latitude;
        public double longitude;
        double radius;
        IBodyMath parent;

        public StationaryBodyMath(IBodyMath parent, double latitude, double longitude, double radius) {
            this.parent = parent;
            this.latitude = latitude;
            this.longitude = longitude;
            this.radius = radius;
        }

        public override Vector3D GetPosition(double jd) {
            return BodyRotation(parent, jd) * MathEx.LonLatDegToDecart(longitude, latitude) * radius;
        }

        public override double OrbitPeriod(double jd) {
            if (parent == null || !parent.HasRotation() || double.IsInfinity(parent.RotationPeriod))
                return 0;
            return Math.Abs(parent.RotationPeriod);
        }

        public override double OrbitSize(double jd) {
            return radius;
        }
    }
}
