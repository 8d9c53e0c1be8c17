/*
 * A four-component double vector with mutable public fields, copied by value as a struct.
 */
namespace Evrerel.MathLib {
    public struct Vector4D {
        public double x;
        public double y;
        public double z;
        public double w;

        public Vector4D(double x, double y, double z, double w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
