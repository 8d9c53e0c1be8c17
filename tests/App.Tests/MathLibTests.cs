/*
 * Checks the math the sky relies on: turning right ascension and declination into world directions
 * and back, a body's self-rotation, orbit caching, spline interpolation, and the helpers that step
 * animated values. FakeBody gives SolarOrbit and OrbitCache exact inputs: a circular orbit of one
 * AU radius, Earth's tilt and a settable spin. The tests share no state, since each one builds its
 * own objects. Near compares two vectors by the length of their difference.
 */
using System;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;
using Xunit;

namespace App.Tests {
    public class MathLibTests {
        /// <summary>
        /// Earth's axial tilt of 23.439291 degrees in radians (about 0.4091), used both for
        /// FakeBody's tilt and for the pole that RaDecToWorld is expected to give.
        /// </summary>
        const double Obliquity = 23.439291 * Math.PI / 180.0;

        static void Near(Vector3D expected, Vector3D actual, double tolerance) {
            // Fails once the distance between the vectors reaches the tolerance, so one bound
            // covers all three components together.
            Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
        }

        // A body whose rotation is given the Celestia way (right-handed, ecliptic X, ecliptic
        // pole, -ecliptic Y): Earth's tilt and a spin of `spinDeg` degrees, moving in a circle.
        class FakeBody : IBodyMath {
            /// <summary>
            /// spinDeg starts at 0; jd 0 puts the body at (radius, 0, 0), and jd 25, a quarter of
            /// the 100-day period, puts it at (0, 0, radius).
            /// </summary>
            public double spinDeg, period = 100, radius = AstroConstants.AU;
            public Vector3D GetPosition(double jd) {
                double a = 2 * Math.PI * jd / period;
                return new Vector3D(radius * Math.Cos(a), 0, radius * Math.Sin(a));
            }
            public double MinValidDate { get { return double.NegativeInfinity; } }
            public double MaxValidDate { get { return double.PositiveInfinity; } }
            public double RotationPeriod { get { return 1; } }
            public bool HasRotation() { return true; }
            // Turns ecliptic vectors into the equator frame: the inverse of "pole to the NCP".
            public QuaternionD GetEquatorOrientation(double jd) { return QuaternionD.AngleAxis(Obliquity, Vector3D.right); }
            /// <summary>
            /// The Longitude check below expects -spinDeg for the equinox, so the sign of this
            /// angle decides which way the test counts as east.
            /// </summary>
            public QuaternionD GetSpin(double jd) { return QuaternionD.AngleAxis(-spinDeg * Math.PI / 180, Vector3D.up); }
            public double Curvature { get { return 1; } }
            public bool Validate(double jd) { return true; }
            public double OrbitPeriod(double jd) { return period; }
            public double OrbitSize(double jd) { return radius; }
            public OrbitCache Cache { get; set; }
        }

        [Fact]
        public void RaDecToWorld_PutsEquinoxSolsticeAndPoleWhereTheEclipticFrameHasThem() {
            // Vernal equinox along -x; the June solstice (6h, +23.44 deg) lies on the ecliptic at
            // longitude 90 deg, i.e. along -z; the celestial pole is tilted away from it.
            Near(new Vector3D(-1, 0, 0), SkyUtils.RaDecToWorld(0, 0), 1e-6);
            Near(new Vector3D(0, 0, -1), SkyUtils.RaDecToWorld(6, 23.439291f), 1e-6);
            // At declination 90 the right ascension drops out, so any hour gives the pole, about
            // (0, 0.917, -0.398).
            Near(new Vector3D(0, Math.Cos(Obliquity), -Math.Sin(Obliquity)), SkyUtils.RaDecToWorld(12, 90), 1e-6);
        }

        [Fact]
        public void WorldToRaDec_InvertsRaDecToWorld() {
            // Right ascension in hours and declination in degrees, one pair in each quarter of the
            // day and in both hemispheres; the round trip must hold to three decimal places.
            float[,] points = { { 1.5f, 40f }, { 10.25f, -65f }, { 18.75f, 5f }, { 23.5f, -12f } };
            for (int i = 0; i < points.GetLength(0); i++) {
                Vector2 back = SkyUtils.WorldToRaDec(SkyUtils.RaDecToWorld(points[i, 0], points[i, 1]));
                Assert.Equal(points[i, 0], back.x, 3);
                Assert.Equal(points[i, 1], back.y, 3);
            }
        }

        [Fact]
        public void SelfRotation_KeepsThePoleOnTheNcpAndSpinsEastward() {
            var body = new FakeBody();
            var orbit = new SolarOrbit("Earth", null, body, true);
            Vector3D ncp = SkyUtils.RaDecToWorld(0, 90);
            Vector3D equinox = SkyUtils.RaDecToWorld(0, 0);
            // Running with two spins shows that the pole stays put whatever the spin, while the
            // equinox's longitude follows the spin.
            foreach (double spin in new double[] { 0, 90 }) {
                body.spinDeg = spin;
                QuaternionD rot = orbit.GetSelfRotation(2451545.0).Value;
                Near(ncp, rot * Vector3D.up, 1e-9);
                Assert.Equal(90, SkyUtils.Latitude(ncp, rot), 6);
                // At spin 0 the prime meridian faces the equinox; a quarter turn east later the
                // equinox is over longitude 90 W.
                Assert.Equal(-spin, SkyUtils.Longitude(equinox, rot), 6);
            }
        }

        [Fact]
        public void OrbitCache_InterpolatesBetweenSamplesCloseToTheExactOrbit() {
            var body = new FakeBody();
            var cache = new OrbitCache("Circle", body, null, true, 1.0);
            // Samples dates 0.1, 7.4, 14.7 and so on up to 95.0, fourteen dates spread over one
            // full 100-day orbit.
            for (double jd = 0.1; jd < 100; jd += 7.3) {
                double error = (cache.GetPositionFromCache(jd) - body.GetPosition(jd)).magnitude;
                // The allowed error is a hundred-thousandth of the orbit radius.
                Assert.True(error < 1e-5 * body.radius, "error " + error + " at " + jd);
            }
        }

        [Fact]
        public void SplineD_PassesThroughItsPointsAndFollowsACurveBetweenThem() {
            Func<double, Vector3D> f = t => new Vector3D(t * t, 3 - 2 * t, 0.5 * t * t - t);
            var spline = new SplineD { CalcVal = f, Regular = true, Step = 1 };
            spline.SetEpsilon(0.001);
            spline.SetHashLimit(100);
            // Quarter steps from -3 to 3 check both the whole-number points and the points between
            // them.
            for (double t = -3; t <= 3; t += 0.25)
                Near(f(t), spline.GetValue(t), 1e-9);
        }

        [Fact]
        public void AnimatedFloat_MovesFromSrcToTargetAndFinishesOnce() {
            var linear = new AnimatedFloat();
            int finished = 0;
            linear.OnFinish = () => finished++;
            // Moves from 2 to 10 over one second, so a quarter second gives 2 + 8 × 0.25 = 4.
            linear.StartAnimation(10, 2, Curve.Linear, 1f);
            Assert.Equal(4f, linear.Update(0.25f), 4);
            Assert.True(linear.Processing);
            // Another second runs past the end, and the value stops at the target.
            Assert.Equal(10f, linear.Update(1f), 4);
            Assert.False(linear.Processing);
            // An update after the finish must not call OnFinish again, so the count stays at 1.
            linear.Update(1f);
            Assert.Equal(1, finished);

            var eased = new AnimatedFloat();
            // Moves from 0 to 1 over two seconds; at a quarter of the time the eased value stays
            // under the linear 0.25, and at half time it reaches exactly 0.5.
            eased.StartAnimation(1, 0, Curve.NonLinear, 2f);
            Assert.True(eased.Update(0.5f) < 0.25f);
            Assert.Equal(0.5f, eased.Update(0.5f), 4);
        }

        [Fact]
        public void GoTo_ReturnsFalseWhileMovingAndTrueOnceOnTheTarget() {
            float value = 0;
            // Steps of 0.4 from 0 give 0.4, then 0.8, then 1, which is clamped at the target
            // instead of 1.2.
            Assert.False(MathEx.go_to(ref value, 1, 0.4f));
            Assert.False(MathEx.go_to(ref value, 1, 0.4f));
            // The step that lands on the target still counts as moving (InterfaceScript applies
            // the orrery progress only while go_to returns false).
            Assert.False(MathEx.go_to(ref value, 1, 0.4f));
            Assert.Equal(1f, value);
            // Only a call that starts already on the target returns true.
            Assert.True(MathEx.go_to(ref value, 1, 0.4f));
        }
    }
}
