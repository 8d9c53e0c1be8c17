using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
    public static class AstroConstants
    {
        // (JD) Greenwich Noon, 01/01/2000 (see http://tf.nist.gov/pubs/bulletin/leapsecond.htm)
        public const double J2000 = 2451545.0;
        public const double J0001 = 1721423.77016;
        public const double J2001 = 2451910.50000;
        public const double P03LpValidCenturies = 5000; // P03 precession based times are valid for +/-5000 years => 5000*365=1.825Mdays
        public const double EarthAxisConstantObliquity = 23.439281;
        public const double G = 6.67200E-11;	//M^3 s^−2 kg^−1
        public const double SolarMass = 1.989E+30; //	kg
        public const double EarthMass = 5.976E+24; //	kg
        public const double LunarMass = 7.354E+22; //	kg
        
        public const double EarthRadiusKM = 6371;
        public const double EarthRadiusKMInverse = 1.0 / EarthRadiusKM;
        public const double KmPerAu = 149597870.7;
        /// <summary>
        /// Equals KmPerAu / EarthRadiusKM, one AU in Earth radii: 149597870.7 / 6371 ≈ 23481.07.
        /// </summary>
        public const double AU = 23481.065876628472;
        /// <summary>
        /// Converts kilometres to Earth radii.
        /// </summary>
        public const double kAU = EarthRadiusKMInverse;
        public const double AuPerLy = 63239.7263;
        public const double AuPerParsec = 206264.806;
        // (degrees) the angle between the ecliptic and equatorial planes
        public const float J2000ObliquityDeg = 23.439291f;

        // Rotates vectors from the original (J2000) equator frame into
        // the original (J2000) Ecliptic frame.
        public static Quaternion J2000EquatorFrameRot 
            = Quaternion.AngleAxis(23.439291f, Vector3.right);

        /// <summary>
        /// Takes the angle in radians, unlike Unity's Quaternion.AngleAxis above, which takes
        /// degrees.
        /// </summary>
        static public QuaternionD J2000EquatorFrameRotD
            = QuaternionD.AngleAxis(23.439291 * Math.PI / 180.0, Vector3D.right);

        // Rotates vectors from the original (J2000) equator frame into
        // the original (J2000) Ecliptic frame.
        public static Quaternion J2000EclipticFrameRot
            = new Quaternion(0, 0, 0, 1);

        static public QuaternionD J2000EclipticFrameRotD = QuaternionD.identity;
        
        // Rotates vectors from galactic coordinates into the equatorial frame:
        public static Quaternion GalaxyRotation
            = Quaternion.AngleAxis(44.47f, Vector3.up)
            * Quaternion.AngleAxis(45.16f, Vector3.right)
            * Quaternion.AngleAxis(120.9f, Vector3.forward);

        // Rotates vectors from the Gala coordinates frame into
        // the original (J2000) equator frame.
        public static Quaternion GalaToScreen = GalaxyRotation *
            Quaternion.AngleAxis(180, Vector3.up) *
            Quaternion.AngleAxis(-90, Vector3.right);
        
        public static float StarDistance = 234550000.0f;

        public static float AsteroidBeltRadius = 70000.0f;

        public static float KuiperBeltRadius = 1000000.0f;
        public static float KuiperBeltRadiusForScale = 1400000.0f;
        
        /// <summary>
        /// Static initializers run in declaration order, so StarDistance must stay declared above
        /// this line. The product is copied once, and later changes to StarDistance do not reach
        /// it.
        /// </summary>
        public static float GalaStarToScreenCoef = 0.6f * StarDistance;
        public static float GalaLabelToScreenCoef = GalaStarToScreenCoef;

        // Returns the JD observable in the year passed as argument.
        // Warning: this function does not take time zone into account.
        public static double YearToJD(int year)
        {
            // Relies on the implicit AstroDate-to-double conversion. The result is 1 January of
            // the year.
            return new AstroDate(year, 1, 1);
        }

        public static float AUtoKilometers(float au)
        {
            // The float literal rounds to 149597872, so results differ slightly from KmPerAu.
            return au * 149597870.7f;
        }
        
        #region Physics
        public static double Pericenter(double semiMajorAxis, double eccentricity)
        {
            // Converts the semi-major axis in AU to a pericentre in km: a = 1 and e = 0.5 give
            // 74798935.35.
            return semiMajorAxis * (1 - eccentricity) * KmPerAu;
        }
        #endregion
    }

}
