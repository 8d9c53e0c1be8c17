using System;
using UnityEngine;

namespace Evrerel.MathLib {
    /// <summary>
    /// Numeric and geometric helpers. Body-local spherical coordinates: x = cos lat cos lon,
    /// y = sin lat, z = cos lat sin lon (SkyUtils.Longitude/Latitude). Screen helpers take tan =
    /// tangent of half the vertical field of view and pixels measured from the screen centre.
    /// </summary>
    public static class MathEx {
        public const double deg2rad = Math.PI / 180.0;

        public static double clamp01(double v) {
            return v < 0 ? 0 : (v > 1 ? 1 : v);
        }

        public static double clamp(double v, double min, double max) {
            return v < min ? min : (v > max ? max : v);
        }

        /// <summary>
        /// Moves value towards target by at most step. Returns true when value already equals
        /// target, false while still moving (the step that lands on the target included, so a
        /// caller that applies the value only while moving applies the final one too).
        /// </summary>
        public static bool go_to(ref float value, float target, float step) {
            if (value == target)
                return true;
            if (Math.Abs(target - value) <= step)
                value = target;
            else
                value += value < target ? step : -step;
            return false;
        }

        /// <summary>
        /// Linear map of v from [inMin, inMax] to [outMin, outMax], clamped to the output range.
        /// </summary>
        public static double RemapToRange(double v, double inMin, double inMax, double outMin, double outMax) {
            return outMin + (outMax - outMin) * clamp01((v - inMin) / (inMax - inMin));
        }

        public static float RemapToRange(float v, float inMin, float inMax, float outMin, float outMax) {
            return (float)RemapToRange((double)v, inMin, inMax, outMin, outMax);
        }

        /// <summary>
        /// Modulo with a result in [0, b) for positive b.
        /// </summary>
        public static double Remainder(double a, double b) {
            double r = a % b;
            return r < 0 ? r + b : r;
        }

        public static int Remainder(int a, int b) {
            int r = a % b;
            return r < 0 ? r + b : r;
        }

        /// <summary>
        /// Wraps a position on a loop of the given length into [0, length).
        /// </summary>
        public static float CircleRemainder(float position, float length) {
            return (float)Remainder((double)position, length);
        }

        public static Vector3D LonLatRadToDecart(double lon, double lat) {
            double cosLat = Math.Cos(lat);
            return new Vector3D(cosLat * Math.Cos(lon), Math.Sin(lat), cosLat * Math.Sin(lon));
        }

        public static Vector3D LonLatDegToDecart(double lon, double lat) {
            return LonLatRadToDecart(lon * deg2rad, lat * deg2rad);
        }

        public static void DecartToLonLatDeg(Vector3D v, out double lon, out double lat) {
            lon = Math.Atan2(v.z, v.x) / deg2rad;
            lat = Math.Atan2(v.y, Math.Sqrt(v.x * v.x + v.z * v.z)) / deg2rad;
        }

        /// <summary>
        /// x = longitude, y = latitude, in degrees.
        /// </summary>
        public static Vector2 OldDecartToLonLatDeg(Vector3D v) {
            double lon, lat;
            DecartToLonLatDeg(v, out lon, out lat);
            return new Vector2((float)lon, (float)lat);
        }

        /// <summary>
        /// World direction (camera-space z = 1 before rotation) through the screen pixel.
        /// </summary>
        public static Vector3D ScreenToWorldPoint(Vector3D screen, QuaternionD rotation, double tan) {
            return ScreenCenteredToWorldPoint(new Vector3D(screen.x - Screen.width / 2.0, screen.y - Screen.height / 2.0, 0), rotation, tan);
        }

        public static Vector3D ScreenCenteredToWorldPoint(Vector3D centered, QuaternionD rotation, double tan) {
            double k = tan / (Screen.height / 2.0);
            return rotation * new Vector3D(centered.x * k, centered.y * k, 1);
        }

        /// <summary>
        /// Pixels from the screen centre in x and y, camera-space depth in z; a direction at or
        /// behind the camera plane gives Vector3D.back.
        /// </summary>
        public static Vector3D WorldToScreenCenteredPoint(Vector3D direction, QuaternionD rotation, double tan) {
            Vector3D local = QuaternionD.Inverse(rotation) * direction;
            if (local.z <= 0)
                return Vector3D.back;
            double f = Screen.height / 2.0 / tan / local.z;
            return new Vector3D(local.x * f, local.y * f, local.z);
        }

        public static Vector3D TransformPoint(Vector3D point, Vector3D position, QuaternionD rotation, Vector3D scale) {
            return position + rotation * new Vector3D(point.x * scale.x, point.y * scale.y, point.z * scale.z);
        }

        public static Vector3D InverseTransformPoint(Vector3D point, Vector3D position, QuaternionD rotation, Vector3D scale) {
            Vector3D local = QuaternionD.Inverse(rotation) * (point - position);
            return new Vector3D(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }
    }
}
