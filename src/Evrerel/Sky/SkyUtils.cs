/*
 * Converts between astronomical quantities and the scene's world space and display values. Star
 * colour and class both come from a B-V index. Colour indexes a table through a clamped linear
 * mapping, and class turns a polynomial temperature estimate into a spectral band. Right ascension
 * and declination map to world vectors through the inverse of the J2000 equator frame rotation,
 * and WorldToRaDec applies that rotation to go back. The other angle helpers rotate a position
 * into an observer or planet frame before taking atan2, asin or an angle. Two methods reuse static
 * scratch vectors that every call overwrites.
 */
using System;
using UnityEngine;

using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky {
    public static class SkyUtils {
        public const float ALTITUDE = 6300f;
        public const short FACTOR = 16384;
        public const float MAX_SCALE = 4.0f;
        public const float LARGE_SCALE = 6;
        /// <summary>
        /// One hour of right ascension is 15 degrees, so Hour2Rad is 15 degrees in radians and
        /// Rad2Hour is its reciprocal.
        /// </summary>
        public const float Hour2Rad = 15.0f * Mathf.Deg2Rad;
        public const float Rad2Hour = 1 / Hour2Rad;

        /// <summary>
        /// For a unit quaternion the conjugate is the inverse, so RaDecToWorld undoes the rotation
        /// that WorldToRaDec applies. It is computed once here.
        /// </summary>
        private static QuaternionD ConjugateJ2000EquatorFrameRot = QuaternionD.Conjugate(AstroConstants.J2000EquatorFrameRotD);

        //Color
        public static Color[] ColorTableBV = new Color[] { new Color(0.602745f,0.713725f,1.0f,1f),new Color(0.604902f,0.715294f,1.0f,1f),
            new Color(0.607059f,0.716863f,1.0f,1f),new Color(0.609215f,0.718431f,1.0f,1f),new Color(0.611372f,0.72f,1.0f,1f),
            new Color(0.613529f,0.721569f,1.0f,1f),new Color(0.63549f,0.737255f,1.0f,1f),new Color(0.651059f,0.749673f,1.0f,1f),
            new Color(0.666627f,0.762092f,1.0f,1f),new Color(0.682196f,0.77451f,1.0f,1f),new Color(0.697764f,0.786929f,1.0f,1f),
            new Color(0.713333f,0.799347f,1.0f,1f),new Color(0.730306f,0.811242f,1.0f,1f),new Color(0.747278f,0.823138f,1.0f,1f),
            new Color(0.764251f,0.835033f,1.0f,1f),new Color(0.781223f,0.846929f,1.0f,1f),new Color(0.798196f,0.858824f,1.0f,1f),
            new Color(0.812282f,0.868236f,1.0f,1f),new Color(0.826368f,0.877647f,1.0f,1f),new Color(0.840455f,0.887059f,1.0f,1f),
            new Color(0.854541f,0.89647f,1.0f,1f),new Color(0.868627f,0.905882f,1.0f,1f),new Color(0.884627f,0.916862f,1.0f,1f),
            new Color(0.900627f,0.927843f,1.0f,1f),new Color(0.916627f,0.938823f,1.0f,1f),new Color(0.932627f,0.949804f,1.0f,1f),
            new Color(0.948627f,0.960784f,1.0f,1f),new Color(0.964444f,0.972549f,1.0f,1f),new Color(0.980261f,0.984313f,1.0f,1f),
            new Color(0.996078f,0.996078f,1.0f,1f),new Color(1.0f,1.0f,1.0f,1f),new Color(1.0f,0.999643f,0.999287f,1f),
            new Color(1.0f,0.999287f,0.998574f,1f),new Color(1.0f,0.99893f,0.997861f,1f),new Color(1.0f,0.998574f,0.997148f,1f),
            new Color(1.0f,0.998217f,0.996435f,1f),new Color(1.0f,0.997861f,0.995722f,1f),new Color(1.0f,0.997504f,0.995009f,1f),
            new Color(1.0f,0.997148f,0.994296f,1f),new Color(1.0f,0.996791f,0.993583f,1f),new Color(1.0f,0.996435f,0.99287f,1f),
            new Color(1.0f,0.996078f,0.992157f,1f),new Color(1.0f,0.99114f,0.981554f,1f),new Color(1.0f,0.986201f,0.970951f,1f),
            new Color(1.0f,0.981263f,0.960349f,1f),new Color(1.0f,0.976325f,0.949746f,1f),new Color(1.0f,0.971387f,0.939143f,1f),
            new Color(1.0f,0.966448f,0.92854f,1f),new Color(1.0f,0.96151f,0.917938f,1f),new Color(1.0f,0.956572f,0.907335f,1f),
            new Color(1.0f,0.951634f,0.896732f,1f),new Color(1.0f,0.946695f,0.886129f,1f),new Color(1.0f,0.941757f,0.875526f,1f),
            new Color(1.0f,0.936819f,0.864924f,1f),new Color(1.0f,0.931881f,0.854321f,1f),new Color(1.0f,0.926942f,0.843718f,1f),
            new Color(1.0f,0.922004f,0.833115f,1f),new Color(1.0f,0.917066f,0.822513f,1f),new Color(1.0f,0.912128f,0.81191f,1f),
            new Color(1.0f,0.907189f,0.801307f,1f),new Color(1.0f,0.902251f,0.790704f,1f),new Color(1.0f,0.897313f,0.780101f,1f),
            new Color(1.0f,0.892375f,0.769499f,1f),new Color(1.0f,0.887436f,0.758896f,1f),new Color(1.0f,0.882498f,0.748293f,1f),
            new Color(1.0f,0.87756f,0.73769f,1f),new Color(1.0f,0.872622f,0.727088f,1f),new Color(1.0f,0.867683f,0.716485f,1f),
            new Color(1.0f,0.862745f,0.705882f,1f),new Color(1.0f,0.858617f,0.695975f,1f),new Color(1.0f,0.85449f,0.686068f,1f),
            new Color(1.0f,0.850362f,0.676161f,1f),new Color(1.0f,0.846234f,0.666254f,1f),new Color(1.0f,0.842107f,0.656346f,1f),
            new Color(1.0f,0.837979f,0.646439f,1f),new Color(1.0f,0.833851f,0.636532f,1f),new Color(1.0f,0.829724f,0.626625f,1f),
            new Color(1.0f,0.825596f,0.616718f,1f),new Color(1.0f,0.821468f,0.606811f,1f),new Color(1.0f,0.81734f,0.596904f,1f),
            new Color(1.0f,0.813213f,0.586997f,1f),new Color(1.0f,0.809085f,0.57709f,1f),new Color(1.0f,0.804957f,0.567183f,1f),
            new Color(1.0f,0.80083f,0.557275f,1f),new Color(1.0f,0.796702f,0.547368f,1f),new Color(1.0f,0.792574f,0.537461f,1f),
            new Color(1.0f,0.788447f,0.527554f,1f),new Color(1.0f,0.784319f,0.517647f,1f),new Color(1.0f,0.784025f,0.520882f,1f),
            new Color(1.0f,0.783731f,0.524118f,1f),new Color(1.0f,0.783436f,0.527353f,1f),new Color(1.0f,0.783142f,0.530588f,1f),
            new Color(1.0f,0.782848f,0.533824f,1f),new Color(1.0f,0.782554f,0.537059f,1f),new Color(1.0f,0.782259f,0.540294f,1f),
            new Color(1.0f,0.781965f,0.543529f,1f),new Color(1.0f,0.781671f,0.546765f,1f),new Color(1.0f,0.781377f,0.55f,1f),
            new Color(1.0f,0.781082f,0.553235f,1f),new Color(1.0f,0.780788f,0.556471f,1f),new Color(1.0f,0.780494f,0.559706f,1f),
            new Color(1.0f,0.7802f,0.562941f,1f),new Color(1.0f,0.779905f,0.566177f,1f),new Color(1.0f,0.779611f,0.569412f,1f),
            new Color(1.0f,0.779317f,0.572647f,1f),new Color(1.0f,0.779023f,0.575882f,1f),new Color(1.0f,0.778728f,0.579118f,1f),
            new Color(1.0f,0.778434f,0.582353f,1f),new Color(1.0f,0.77814f,0.585588f,1f),new Color(1.0f,0.777846f,0.588824f,1f),
            new Color(1.0f,0.777551f,0.592059f,1f),new Color(1.0f,0.777257f,0.595294f,1f),new Color(1.0f,0.776963f,0.59853f,1f),
            new Color(1.0f,0.776669f,0.601765f,1f),new Color(1.0f,0.776374f,0.605f,1f),new Color(1.0f,0.77608f,0.608235f,1f),
            new Color(1.0f,0.775786f,0.611471f,1f),new Color(1.0f,0.775492f,0.614706f,1f),new Color(1.0f,0.775197f,0.617941f,1f),
            new Color(1.0f,0.774903f,0.621177f,1f),new Color(1.0f,0.774609f,0.624412f,1f),new Color(1.0f,0.774315f,0.627647f,1f),
            new Color(1.0f,0.77402f,0.630883f,1f),new Color(1.0f,0.773726f,0.634118f,1f),new Color(1.0f,0.773432f,0.637353f,1f),
            new Color(1.0f,0.773138f,0.640588f,1f),new Color(1.0f,0.772843f,0.643824f,1f),new Color(1.0f,0.772549f,0.647059f,1f)};

        /// <summary>
        /// Each value is the exclusive upper temperature bound of the band that SpectralTypeByBV
        /// returns, except O, which covers everything from 30000 up.
        /// </summary>
        public enum SpectralType {
            O = 60000,
            B = 30000,
            A = 10000,
            F = 7500,
            G = 6000,
            K = 5000,
            M = 3500
        }

        /// <summary>
        /// Example: bv 0 leaves only the constant term, and 10 to the power 3.979145 rounds to
        /// about 9530, which is below 10000, so the result is A.
        /// </summary>
        public static SpectralType SpectralTypeByBV(float bv) {
            float temperature = CalculateTemperatureByBV(bv);
            if (temperature < 3500.0f)
                return SpectralType.M;
            if (temperature < 5000.0f)
                return SpectralType.K;
            if (temperature < 6000.0f)
                return SpectralType.G;
            if (temperature < 7500.0f)
                return SpectralType.F;
            if (temperature < 10000.0f)
                return SpectralType.A;
            if (temperature < 30000.0f)
                return SpectralType.B;
            return SpectralType.O;
        }

        /// <summary>
        /// Raises 10 to a seventh-degree polynomial in bv, computing each term with Mathf.Pow, and
        /// rounds the result to a whole number.
        /// </summary>
        public static float CalculateTemperatureByBV(float bv) {
            float p1 = 3.979145f;
            float p2 = -0.65449923f;
            float p3 = 1.740690f;
            float p4 = -4.608815f;
            float p5 = 6.7925997f;
            float p6 = -5.3969097f;
            float p7 = 2.1929703f;
            float p8 = -0.35949573f;
            float power1 = p1 + p2 * bv + p3 * Mathf.Pow(bv, 2) + p4 * Mathf.Pow(bv, 3) + p5 * Mathf.Pow(bv, 4) + p6 * Mathf.Pow(bv, 5) + p7 * Mathf.Pow(bv, 6) + p8 * Mathf.Pow(bv, 7);
            float power2 = Mathf.Pow(10, power1);
            return Mathf.Round(power2);
        }

        public const double StarDistanceCoef = 5e+7;
        public const double StarMaxDistance = 1e+12;
        /// <summary>
        /// Scales parsecs by StarDistanceCoef and caps the result at StarMaxDistance; a distance of
        /// zero also yields the cap. For example, 10 pc gives 5e8, while 50000 pc would give 2.5e12
        /// and is capped to 1e12.
        /// </summary>
        public static double Star3DDistance(double distanceInParsec) {
            return distanceInParsec != 0 ? Math.Min(distanceInParsec * StarDistanceCoef, StarMaxDistance) : StarMaxDistance;
        }

        /// <summary>
        /// The result has unit length, since its squared components sum to 1. alpha turns about the
        /// y axis and theta lifts toward +y. (0,0) gives (0,0,1), alpha π/2 gives (-1,0,0) and
        /// theta π/2 gives (0,1,0).
        /// </summary>
        public static Vector3D Polar(double alpha, double theta) {
            double sinTheta = Math.Sin(theta);
            double cosTheta = Math.Cos(theta);
            double sinAlpha = Math.Sin(alpha);
            double cosAlpha = Math.Cos(alpha);
            return new Vector3D(cosTheta * -sinAlpha, sinTheta, cosTheta * cosAlpha);
        }

        /// <summary>
        /// Returns 0 up to MAX_SCALE and 1 from LARGE_SCALE, linear in between: scale 5 gives 0.5.
        /// </summary>
        public static float GetBigScaleKoef(float scale) {
            return Mathf.Clamp01((scale - MAX_SCALE) / (LARGE_SCALE - MAX_SCALE));
        }

        /// <summary>
        /// Returns 0 at scale 0 or below and 1 at MAX_SCALE or above: scale 2 gives 0.5.
        /// </summary>
        public static float GetSmallScaleKoef(float scale) {
            return Mathf.Clamp01((scale) / (MAX_SCALE));
        }

        /// <summary>
        /// Shared scratch vector that each RaDecToWorld call overwrites before rotating it.
        /// </summary>
        private static Vector3D raDecToWorldVector = Vector3D.zero;
        public static Vector3D RaDecToWorld(float ra, float dec) {
            // Hours become radians (6h gives π/2), and dec becomes the angle from +y: 90 gives 0,
            // 0 gives π/2 and -90 gives π. Before rotation, ra 0 with dec 0 gives (-1,0,0), and ra
            // 6 with dec 0 gives (0,0,-1).
            double rar = ra / 24.0 * Math.PI * 2;
            double decr = (1 - dec / 90) * Math.PI / 2;
            double sinra = Math.Sin(rar);
            double cosra = Math.Cos(rar);
            double sindec = Math.Sin(decr);
            double cosdec = Math.Cos(decr);
            raDecToWorldVector.x = -cosra * sindec;
            raDecToWorldVector.y = cosdec;
            raDecToWorldVector.z = -sinra * sindec;
            return ConjugateJ2000EquatorFrameRot * raDecToWorldVector;
        }

        /// <summary>
        /// Shared scratch vector that each WorldToRaDec call overwrites.
        /// </summary>
        private static Vector2 worldToRaDecVector = Vector2.zero;
        public static Vector2 WorldToRaDec(Vector3D position) {
            Vector3D local = (AstroConstants.J2000EquatorFrameRotD * position);
            // Mirrors RaDecToWorld. Local (-1,0,0) gives atan2(1,0) = π/2, which the shift turns
            // into 0. Local (0,0,-1) gives 0, which is shifted to -π/2 and wrapped to 3π/2.
            double ra = Math.Atan2(-local.x, -local.z);
            ra = ra - Math.PI / 2;
            if (ra < 0)
                ra += Math.PI * 2;

            // This is the angle from +y, in [0, π]. For positive angles the declination is 90
            // degrees minus it, so π/2 gives 0 and π gives -90.
            double dec = Math.Atan2(Math.Sqrt(local.x * local.x + local.z * local.z), local.y);
            if (dec > 0)
                dec = Math.PI / 2 - dec;
            else
                dec = -Math.PI / 2 - dec;
            // Hours are 24 minus ra in degrees over 15, giving the range (0, 24]: the 3π/2 case
            // above gives 6, and ra 0 gives 24 rather than 0.
            worldToRaDecVector.x = (float)(24 - ra * GMath.Rad2Deg / 15.0);
            worldToRaDecVector.y = (float)(dec * GMath.Rad2Deg);
            return worldToRaDecVector;
        }

        /// <summary>
        /// Rotates into the observer's frame and measures from local +z toward +x, in degrees
        /// within -180 to 180.
        /// </summary>
        public static double Azimuth(Vector3D position, QuaternionD observerRot) {
            Vector3D local = QuaternionD.Inverse(observerRot) * position;
            return Math.Atan2(local.x, local.z) * GMath.Rad2Deg;
        }

        /// <summary>
        /// Returns 90 minus the angle to the up vector, with that angle taken in radians: a
        /// position along up gives 90, perpendicular gives 0 and opposite gives -90.
        /// </summary>
        public static double Altitude(Vector3D position, Vector3D observerUp) {
            return 90 - Vector3D.Angle(position, observerUp) * GMath.Rad2Deg;
        }

        /// <summary>
        /// Measured in the planet frame from local +x toward +z, in degrees.
        /// </summary>
        public static double Longitude(Vector3D position, QuaternionD planetLocalRotation) {
            Vector3D local = QuaternionD.Inverse(planetLocalRotation) * position;
            return Math.Atan2(local.z, local.x) * GMath.Rad2Deg;
        }

        /// <summary>
        /// The arcsine of the normalized local y, so the result lies between -90 and 90 degrees.
        /// </summary>
        public static double Latitude(Vector3D position, QuaternionD planetLocalRotation) {
            Vector3D local = QuaternionD.Inverse(planetLocalRotation) * position;
            return Math.Asin(local.normalized.y) * GMath.Rad2Deg;
        }

        /// <summary>
        /// The angular size radius/distance is scaled by cameraHeight/cameraTan: height 1080, tan
        /// 1, radius 1 and distance 100 give 10.8 pixels. RadiusByPixelSize inverts this and turns
        /// 10.8 back into 1.
        /// </summary>
        public static float PixelSizeByRadius(double cameraHeight, double cameraTan, double radius, double distance) {
            double size = (radius / distance) * cameraHeight / cameraTan;
            return (float)size;
        }

        public static float RadiusByPixelSize(float cameraHeight, double cameraTan, double distance, double pixelSize) {
            double size = cameraTan * pixelSize / cameraHeight * distance;
            return (float)size;
        }

        /// <summary>
        /// Points with z at or below 0 are rejected first. Otherwise the screen-centered position
        /// passes when it lies within half the screen plus half of pixelSize on both axes. For
        /// example, |x| must be under 970 for width 1920 and pixelSize 20.
        /// </summary>
        public static bool IsVisible(Vector3D direction, QuaternionD rotation, double tan, double pixelSize) {
            Vector3D pos = MathEx.WorldToScreenCenteredPoint(direction, rotation, tan);
            if (pos.z <= 0)
                return false;
            double sizeBorder = pixelSize / 2;
            return Math.Abs(pos.x) - Screen.width / 2.0 < sizeBorder && Math.Abs(pos.y) - Screen.height / 2.0 < sizeBorder;
        }

        public static Color ColorFromBV(float bv) {
            int index = (int)ColorIndexFromBV(bv);
            return ColorTableBV[index];
        }

        /// <summary>
        /// Maps bv linearly so that -0.5 gives 0 and 3.5 gives 127, then clamps to that range and
        /// truncates: bv 0.65 gives 36.51, hence index 36. ColorFromBV therefore relies on
        /// ColorTableBV holding at least 128 entries.
        /// </summary>
        public static byte ColorIndexFromBV(float bv) {
            return (byte)Mathf.Clamp(127.0f * (bv + 0.5f) / 4.0f, 0.0f, 127.0f);
        }

        /// <summary>
        /// Hue in degrees is split into 60-degree sectors, with a fraction inside each sector. Hue
        /// 90 with saturation and value 1 gives section 1, fraction 0.5 and colour (0.5,1,0). The
        /// default branch takes sector 5 and any hue below 0 or from 360 up. The grey branch also
        /// multiplies alpha by value, while the other branches leave alpha at 1.
        /// </summary>
        public static Color HSV2Color(float hue, float saturation, float value) {
            if (saturation == 0) {
                return Color.white * value;
            }
            else {
                hue /= 60.0f;
                int section = Mathf.FloorToInt(hue);
                float fraction = hue - section;
                float vsaturation = value * (1.0f - saturation);
                float alpha = value * (1.0f - saturation * fraction);
                float beta = value * (1.0f - saturation * (1.0f - fraction));
                switch (section) {
                    case 0:
                        return new Color(value, beta, vsaturation);
                    case 1:
                        return new Color(alpha, value, vsaturation);
                    case 2:
                        return new Color(vsaturation, value, beta);
                    case 3:
                        return new Color(vsaturation, alpha, value);
                    case 4:
                        return new Color(beta, vsaturation, value);
                    default:
                        return new Color(value, vsaturation, alpha);
                }
            }
        }
    }
}
