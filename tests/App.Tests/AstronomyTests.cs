/*
 * Checks the astronomy code against known physical values by sampling positions over time: the
 * distances and periods of planets and the Moon, Earth's sidereal spin and axial tilt, comets on
 * hyperbolic and parabolic paths, Julian-date conversions in both directions, and a satellite
 * propagated from two-line elements. Distances come from the magnitude of GetPosition. Planet
 * results are divided by AstroConstants.AU, while Moon and satellite results are multiplied by
 * AstroConstants.EarthRadiusKM, so the tests also pin down the unit each body reports in. Angles
 * from Vector3D.Angle and QuaternionD.Angle are in radians, so every degree threshold is converted
 * first.
 */
using System;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;
using Xunit;
using Zeptomoby.OrbitTools;

namespace App.Tests {
    public class AstronomyTests {
        /// <summary>
        /// Julian date of the J2000 epoch. Every sampled time in these tests is an offset from it.
        /// </summary>
        const double J2000 = 2451545.0;

        [Fact]
        public void EarthIsAboutOneAuAndJupiterFiveAuFromTheSun() {
            // Samples every 97 days for 4000 days, about 41 points. This falls on many different
            // phases of Earth's year and covers most of one Jupiter orbit. Each range is wide
            // enough to allow for that planet's eccentric orbit.
            for (double jd = J2000; jd < J2000 + 4000; jd += 97) {
                double earth = PrimaryPlanets.earth.GetPosition(jd).magnitude / AstroConstants.AU;
                double jupiter = PrimaryPlanets.jupiter.GetPosition(jd).magnitude / AstroConstants.AU;
                Assert.InRange(earth, 0.982, 1.018);
                Assert.InRange(jupiter, 4.94, 5.46);
            }
            // OrbitPeriod is read in days here. The sidereal year, about 365.256 days, has to fall
            // inside the range.
            Assert.InRange(PrimaryPlanets.earth.OrbitPeriod(J2000), 365.0, 365.5);
        }

        [Fact]
        public void MoonDistanceAndPeriodAreRight() {
            IBodyMath moon = PrimaryPlanets.moon;
            // min starts at MaxValue and max at zero, so the first sample sets both.
            double min = double.MaxValue, max = 0;
            // Quarter-day steps over 400 days sample every perigee and apogee of about thirteen
            // months. The extremes shift from month to month, so the ranges are broad.
            for (double jd = J2000; jd < J2000 + 400; jd += 0.25) {
                double km = moon.GetPosition(jd).magnitude * AstroConstants.EarthRadiusKM;
                min = Math.Min(min, km);
                max = Math.Max(max, km);
            }
            Assert.InRange(min, 355000, 364000);
            Assert.InRange(max, 404000, 407500);
            // The sidereal month, about 27.32 days.
            Assert.InRange(moon.OrbitPeriod(J2000), 27.30, 27.34);
            // After one sidereal month the Moon is back in the same direction, after half a
            // month it is on the other side.
            Vector3D p = moon.GetPosition(J2000);
            // 27.321661 days is one sidereal month. The Moon must point within 3 degrees of its
            // start after a full month, and more than 160 degrees away after half a month.
            Assert.True(Vector3D.Angle(p, moon.GetPosition(J2000 + 27.321661)) < 3 * Math.PI / 180);
            Assert.True(Vector3D.Angle(p, moon.GetPosition(J2000 + 27.321661 / 2)) > 160 * Math.PI / 180);
        }

        [Fact]
        public void EarthTurnsOnceInASiderealDay() {
            IBodyMath earth = PrimaryPlanets.earth;
            Assert.True(earth.HasRotation());
            // One sidereal day is 86164.0905 s out of 86400 s, which is about 0.997270 of a day.
            Assert.InRange(earth.RotationPeriod, 0.99726, 0.99728);
            double jd = J2000 + 1234.5;
            QuaternionD q0 = BaseBodyMath.BodyRotation(earth, jd);
            double day = 86164.0905 / 86400.0;
            // After a full sidereal day the rotation must be back within 0.01 degrees. After half
            // a day it must be turned between 179.9 degrees and pi radians.
            Assert.True(QuaternionD.Angle(q0, BaseBodyMath.BodyRotation(earth, jd + day)) < 0.01 * Math.PI / 180);
            Assert.InRange(QuaternionD.Angle(q0, BaseBodyMath.BodyRotation(earth, jd + day / 2)), 179.9 * Math.PI / 180, Math.PI);
            // The pole stays put and is tilted 23.44 degrees from the ecliptic pole.
            Vector3D pole = q0 * Vector3D.up;
            Assert.InRange(Vector3D.Angle(pole, Vector3D.up) * 180 / Math.PI, 23.2, 23.7);
        }

        [Fact]
        public void HyperbolicCometMovesAway() {
            double tp = J2000 + 100;
            // At tp the distance is read back as the first argument, 1.2, so that argument is the
            // pericentre distance in AU.
            var orbit = new CometOrbit(1.2, 1.4, 30, 40, 50, tp, 0);
            var comet = new BodyMath(orbit, null, BodyMath.EclipticFrame, PrimaryPlanets.sun);
            double q = comet.GetPosition(tp).magnitude / AstroConstants.AU;
            Assert.InRange(q, 1.1999, 1.2001);
            double last = q;
            // The distance must grow at every 20-day step out to 400 days. Any step where the
            // propagated body comes back inward fails the test.
            for (double t = 20; t <= 400; t += 20) {
                double r = comet.GetPosition(tp + t).magnitude / AstroConstants.AU;
                Assert.True(r > last);
                last = r;
            }
            // Before the pericentre it was coming in.
            Assert.True(comet.GetPosition(tp - 100).magnitude / AstroConstants.AU > q);
            // A parabolic comet moves away too.
            var parabolic = new BodyMath(new CometOrbit(0.5, 1.0, 10, 20, 30, tp, 0), null, BodyMath.EclipticFrame, PrimaryPlanets.sun);
            Assert.True(parabolic.GetPosition(tp + 200).magnitude > parabolic.GetPosition(tp + 100).magnitude);
        }

        [Fact]
        public void DateConvertsToJulianDateAndBack() {
            // AstroDate converts to a Julian date through an explicit cast. The third argument of
            // Assert.Equal is the number of decimal places compared.
            Assert.Equal(2451545.0, (double)new AstroDate(2000, 1, 1, 12, 0, 0), 9);
            // 19:26:24 is 7 h 26 min 24 s after noon, which is 26784 s or 0.31 of a day. Julian
            // days begin at noon, so the fraction is .31.
            Assert.Equal(2436116.31, (double)new AstroDate(1957, 10, 4, 19, 26, 24), 6);
            // These two calendar days are consecutive Julian days, 2299160.5 and 2299159.5.
            // AstroDate must therefore switch from the Julian to the Gregorian calendar between
            // them.
            Assert.Equal(2299160.5, (double)new AstroDate(1582, 10, 15), 9);
            Assert.Equal(2299159.5, (double)new AstroDate(1582, 10, 4), 9);
            // The double constructor goes the other way. A .25 fraction is six hours after noon,
            // which gives hour 18.
            AstroDate back = new AstroDate(2460000.25);
            Assert.Equal(new[] { 2023, 2, 24, 18, 0 }, new[] { back.year, back.month, back.day, back.hour, back.minute });
            // A .75 fraction is 18 hours after noon, which gives 06:00 on the next calendar day.
            DateTime dt = (DateTime)new AstroDate(2457000.75);
            Assert.Equal(new DateTime(2014, 12, 9, 6, 0, 0), dt);
            // Dynamical time runs about 64 s ahead of UTC in 2000.
            double utc = AstroDate.TDBtoUTC(J2000);
            // The gap in days times 86400 gives seconds of dynamical time ahead of UTC.
            Assert.InRange((J2000 - utc) * 86400, 63, 65);
        }

        [Fact]
        public void SatelliteFromTwoLineElementsStaysAtItsAltitude() {
            var tle = new Tle("ISS (ZARYA)",
                "1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927",
                "2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537");
            Assert.Equal(2454730.01782528, tle.EpochJD, 6);
            var iss = new SatelliteBodyMath(new Zeptomoby.OrbitTools.Orbit(tle));
            // OrbitPeriod is in days, so multiplying by 1440 gives minutes.
            Assert.InRange(iss.OrbitPeriod(0) * 1440, 91.0, 92.0);
            // The TLE epoch is in UTC, and it is converted with UTCtoTDB before being passed to
            // GetCoordGeo and GetPosition.
            double start = AstroDate.UTCtoTDB(tle.EpochJD);
            for (double t = 0; t < 1; t += 0.01) {
                CoordGeo geo = iss.GetCoordGeo(start + t);
                // The altitude range is 320 to 380. The latitude is converted from radians to
                // degrees, and its absolute value must stay within 51.9 degrees.
                Assert.InRange(geo.Altitude, 320, 380);
                Assert.InRange(Math.Abs(geo.Latitude) * 180 / Math.PI, 0, 51.9);
                double radiusKm = iss.GetPosition(start + t).magnitude * AstroConstants.EarthRadiusKM;
                // The radius is the distance from Earth's centre, so it equals Earth's radius plus
                // the altitude.
                Assert.InRange(radiusKm, 6690, 6760);
            }
        }
    }
}
