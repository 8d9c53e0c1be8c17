/*
 * Builds the chain of timed orbit segments for a fixed set of Moon lander missions. It picks the
 * script by obj.id and throws for any other id. Each script links segments end to end in Julian
 * days: an Earth launch, then a spline that hands off from the launch math to a lunar segment.
 * Depending on the case, a lunar orbit, a landing and a stationary surface point from
 * CreateStationary follow. Later segments read earlier segments' body math, so each body math must
 * exist before the segment that consumes it. The returned list is in time order.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
    public class MoonLanderOrbitBuilder : OrbitBuilder
    {
        public MoonLanderOrbitBuilder()
        {
        }
        
        /// <summary>
        /// Earth is fetched from Objects, while the Moon is taken from parent, so parent must be
        /// the Moon's SolarObject. Both bodies' positions come from their first orbit entry.
        /// </summary>
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
			var moon = parent.baseObject;
			
			var earthBodyMath = earth.orbits[0].bodyMath;
			var moonBodyMath = moon.orbits[0].bodyMath;
			
			// jdT0 starts every launch segment. The launchSiteLatitude computed below is 56.1 for
			// launch site 1 and 0 otherwise, and is passed to LaunchBodyMath only in the last two
			// cases.
			var jdT0 = missionData.launchJD;

			// launch -- because launch is depedent on the site
			var launchSiteLatitude = missionData.launchSiteID == 1 ? 56.1 : 0.0;
			
            if (obj.id == 201307001) {
                // Orbit altitude is an offset of 100 added to moon.Radius scaled by 6371.0, the
                // same form the last case uses with its own offsets.
                var lunarOrbitAlt = 100 + moon.Radius * 6371.0;
				
                // Period in days; it sets both how long the eccentricity takes to fall and the
                // three-period landing lead.
                var period = 0.15;

                var orbitStartJD = jdT0 + 0.08;
				var insertionJD = 2456632.911805556;
                var orbitFinishJD = 2456641.049305556;
                // Landing starts three periods before the finish: 0.15 × 3 = 0.45 day before
                // orbitFinishJD.
                var landingT0 = orbitFinishJD - period*3;
                    
                // launch orbit 1
                
				// Estimate ecliptic launch		
				var launchBodyMath = new LaunchBodyMath(
					earthBodyMath,
					null,
					jdT0,
					orbitStartJD,
					OrbitBuilder.LaunchLonLatAlt(missionData),
					0
				);
				// The launch axis is corrected against the Moon's body math, as in the last two
				// cases, before the launch is used as a spline start.
				launchBodyMath.SetAxisCorrection(moonBodyMath);

                var launchOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting,
                    launchBodyMath, false, 0);
                launchOrbit.startJD = jdT0;
                launchOrbit.finishJD = orbitStartJD;

                // orbit of highly elliptical cap
                var ellipticalOrbit = new EllipticalOrbit(lunarOrbitAlt, 0.5, 0,0, 0, 180, period, insertionJD, false);

                // The plane normal is the cross product of the Moon's position one day before
                // insertion and at insertion, so it follows the Moon's motion over that day.
                var insertionPosition = moonBodyMath.GetPosition(insertionJD);
                var pastInsertionPosition = moonBodyMath.GetPosition(insertionJD - 1);
                var insertionPlaneNormal = Vector3D.Cross(pastInsertionPosition, insertionPosition).normalized;

                // The start direction is the insertion position turned −75° about that normal, and
                // it is handed to SetPlaneRotation with a 90° angle.
                var planeWorldRotation = QuaternionD.AngleAxis(-75 * MathEx.deg2rad, insertionPlaneNormal);
                var focus2Start = planeWorldRotation * insertionPosition.normalized;
                ellipticalOrbit.SetPlaneRotation (focus2Start, 90 * MathEx.deg2rad);

                const double eccentricity = 0.5;
				
				// t is the fraction of one period since insertion, clamped to [0,1] and eased by
				// sin(πt/2), and the result is 0.5·(1−t). At insertion it is 0.5; half a period
				// later sin(π/4) ≈ 0.707 gives about 0.146. From one period on it stays 0, and
				// before insertion the clamp holds it at 0.5.
				Func<double, double> GetEccentricExt = (double jd) => {
					var t = MathEx.clamp01((jd - insertionJD) / period);
					t = Math.Sin(Math.PI / 2 * t);
					return eccentricity * (1 - t);
				};
				
                var ellipticalBodyMath = new DynamicEllipseBodyMath (ellipticalOrbit, BodyMath.EclipticFrame);
				// Hooking the delegate makes the eccentricity depend on the queried date instead
				// of the fixed 0.5 given to EllipticalOrbit.
				ellipticalBodyMath.GetEccentricity = new DynamicEllipseBodyMath.GetEccentricityDelegate (GetEccentricExt);
				
                var orbitObject = new SolarOrbit(missionData.name +
                    " orbiting", moon, SolarOrbit.OrbitType.Orbiting, ellipticalBodyMath, false, 0);
                orbitObject.startJD = insertionJD;
                orbitObject.finishJD = landingT0;

				// Spline launch orbit 1 --2
				var spline = new ApolloTwoPointBodyMath(
					earthBodyMath,
					launchBodyMath,
					ellipticalBodyMath,
					orbitStartJD,
					insertionJD,
					1.0
				);
				// The spline runs from the launch math at orbitStartJD to the elliptical math at
				// insertionJD, so its ends coincide with the neighbouring segments' time bounds.
				var splineOrbit = new SolarOrbit(obj.name + " spline", earth,
                    SolarOrbit.OrbitType.Passing, spline, false, 0);
				
                splineOrbit.startJD = orbitStartJD;
                splineOrbit.finishJD = insertionJD;
				
                // stationary orbit
                var parentOrbit = CreateStationary(missionData, parent);
                // Only startJD is set on this surface segment; the landing ends exactly where it
                // begins, at orbitFinishJD.
                parentOrbit.startJD = orbitFinishJD;
                // Landing blends from the elliptical orbit into the surface point over [landingT0,
                // orbitFinishJD]. That is why the elliptical segment's finishJD is landingT0.
                var landingBodyMath = new LandingBodyMath(
					moonBodyMath,
					ellipticalBodyMath,
					parentOrbit.bodyMath,
					landingT0,
					orbitFinishJD
				);
                var landingOrbit = new SolarOrbit(obj.name + " landing", moon,
                    SolarOrbit.OrbitType.Orbiting, landingBodyMath, false, 0);
                landingOrbit.startJD = landingT0;
                landingOrbit.finishJD = orbitFinishJD;

                // Segments are added in time order: launch, spline, lunar orbit, landing, surface
                // point.
                var result = new List<SolarOrbit>();
                result.Add(launchOrbit);
                result.Add(splineOrbit);
                result.Add(orbitObject);
                result.Add(landingOrbit);
				result.Add(parentOrbit);
                return result;
            }
            if (obj.id == 195901401)
            {
                // This case has no lunar orbit, landing or surface segment; the spline itself ends
                // on the lunar surface at stopJD.
                var stopJD = missionData.stopJD;
                // The launch phase lasts 1/120 day, which is 12 minutes.
                var launchJD = jdT0 + 1.0 / 120;
                // launchPosition = stationaryOrbit launchPosition
                var stationaryLonLatAlt = OrbitBuilder.StationaryLonLatAlt(missionData, parent);
                // The end point is the stationary site at stopJD. Its lon/lat become a unit
                // vector, which is rotated by the Moon's local rotation at that date. That vector
                // is scaled by the lifted radius in stationaryLonLatAlt.z and added to the Moon's
                // ecliptic position.
                var q = LaunchBodyMath.LocalRotation(moonBodyMath, stopJD);
                var launchSurfacePosition = q * MathEx.LonLatDegToDecart(stationaryLonLatAlt.x, stationaryLonLatAlt.y);
                var moonEclipticPosition = moon.GetEclipticPosition(stopJD);
                var launchPosition = moonEclipticPosition + launchSurfacePosition * stationaryLonLatAlt.z;
                var pov = moonEclipticPosition.normalized;
                // up is normal to the plane of the Moon's positions one day apart, and launchUp is
                // the normalized sum of the Moon direction and up. beforeEcliptic tilts the Moon
                // direction away from up by 0.1 and scales it to length 10.
                var upOffEquatorPosition = Vector3D.Cross(pov, moon.GetEclipticPosition(stopJD-1));
                var up = upOffEquatorPosition.normalized;
                var launchFrame = pov + up;
                var launchUp = launchFrame.normalized;
                var before = pov - up * 0.1;
                var beforeEcliptic = before.normalized * 10;

                // launch orbit 1
                var launchBodyMath = new LaunchBodyMath(
					earthBodyMath,
					OrbitBuilder.LaunchLonLatAlt(missionData),
					launchUp,
					up,
					jdT0,
					launchJD
				);
                var launchOrbit = new SolarOrbit(obj.name + " launch", earth,
                    SolarOrbit.OrbitType.Orbiting, launchBodyMath, false, 0);
                launchOrbit.startJD = jdT0;
                launchOrbit.finishJD = launchJD;

				// The spline starts from the launch math at launchJD and ends at the fixed
				// launchPosition with end vector beforeEcliptic at stopJD.
				var splineBodyMath = new ApolloTwoPointBodyMath(
					earthBodyMath,
					launchBodyMath,
					launchPosition,
					beforeEcliptic,
					launchJD,
					stopJD,
					1.0
				);
                var splineOrbit = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing,
                    splineBodyMath, false, 0);
                splineOrbit.startJD = launchJD;
                splineOrbit.finishJD = stopJD;

                // for small JD error
				splineBodyMath.MaxValidDate = stopJD;
				
                var result = new List<SolarOrbit>();
                result.Add(launchOrbit);
                result.Add(splineOrbit);
                return result;
            }
            // Three missions share one script in which the transfer drops straight onto the
            // surface. The first id uses the defaults; the other two override insertionJD and the
            // launch phase length.
            if (obj.id == 196600601 || obj.id == 196604501 || obj.id == 196800101)
            {
                var insertionJD = 2439160.281597222715778649;

                var orbitStartJD = jdT0 + 0.055;
                
                if (obj.id == 196604501) {
                    insertionJD = 2439278.762222222238779068;
                    orbitStartJD = jdT0 + 0.017;
                } else if (obj.id == 196800101) {
                    insertionJD = 2439865.5455590277;
                    orbitStartJD = jdT0 + 0.03;
                }
                
                // The drop lasts delay = 0.01 day, so the spline ends at parkingJD = insertionJD −
                // 0.01 and the drop covers the last step.
                var delay = 0.01;
                var parkingJD = insertionJD - delay;

                // The surface point runs from insertionJD to stopJD, and its position at
                // insertionJD is also the drop's target.
                var parkingOrbit = CreateStationary(missionData, parent);
                parkingOrbit.startJD = insertionJD;
                parkingOrbit.finishJD = missionData.stopJD;

				// Ecliptic launch
				var launchBodyMath = new LaunchBodyMath(
					earthBodyMath,
					null,
					jdT0,
					orbitStartJD,
					OrbitBuilder.LaunchLonLatAlt(missionData),
					launchSiteLatitude
				);
				// The launch axis is corrected against the Moon's body math, with the site
				// latitude hint passed in.
				launchBodyMath.SetAxisCorrection (moonBodyMath);
                var launchOrbit = new SolarOrbit(obj.name + " launch", earth,
                    SolarOrbit.OrbitType.Orbiting, launchBodyMath, false, 0);
                launchOrbit.startJD = jdT0;
                launchOrbit.finishJD = orbitStartJD;

                var parkingPoint = parkingOrbit.bodyMath.GetPosition(insertionJD);
                // finish is the surface point's direction reversed with length 5, used as the
                // drop's end vector.
                var finish = -parkingPoint.normalized * 5;
                Vector3D parkStart;
                Vector3D parkUp;
                // SetStartXS fills parkStart and parkUp from the Earth and Moon body math at
                // insertionJD; only parkStart is used below.
                TwoPointSplineBodyMath.SetStartXS(earthBodyMath, moonBodyMath, insertionJD, out parkStart, out parkUp);

				// parkStart2 is parkStart turned −30° about the normal of parkStart and the Moon's
				// position a day earlier, then scaled to length 20.
				var planeNormal = Vector3D.Cross(parkStart, moonBodyMath.GetPosition(insertionJD - 1)).normalized;
                var planeWorldRotation = QuaternionD.AngleAxis(-30 * MathEx.deg2rad, planeNormal);
                var parkStart2 = planeWorldRotation * parkStart.normalized * 20;

				// finishS sits back from parkStart + parkingPoint along parkStart2 by delay: 20 ×
				// 0.01 = 0.2 units.
				var finishS = parkStart + parkingPoint - parkStart2 * delay;

                var splineBodyMath = new ApolloTwoPointBodyMath(
					earthBodyMath,
					launchBodyMath,
					finishS,
					parkStart2,
					orbitStartJD,
					parkingJD,
					1
				);
                var splineOrbit = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing,
                    splineBodyMath, false, 0);
					
                splineOrbit.startJD = orbitStartJD;
                splineOrbit.finishJD = parkingJD;

                // The drop runs in the Moon's frame, from the spline's state at parkingJD to
                // parkingPoint with end vector finish. It ends at insertionJD, where the surface
                // segment begins.
                var dropBodyMath = new TwoPointSplineBodyMath(
					moonBodyMath,
					splineBodyMath,
					parkingPoint,
					finish,
					parkingJD,
					insertionJD
				);
                var dropOrbit = new SolarOrbit(obj.name + " drop", moon, SolarOrbit.OrbitType.Passing,
                    dropBodyMath, false, 0);
					
                dropOrbit.startJD = parkingJD;
                dropOrbit.finishJD = insertionJD;

                // Segments are added in time order: launch, spline, drop, surface point.
                var result = new List<SolarOrbit>();
                result.Add(launchOrbit);
                result.Add(splineOrbit);
                result.Add(dropOrbit);
                result.Add(parkingOrbit);
				
                return result;
            }
            // Three missions with a lunar orbit and landing. The first id's values are defaults
            // and the other two override them. Here the inclination changes over time while the
            // ellipse shape stays fixed.
            if (obj.id == 197009501 || obj.id == 197300101 || obj.id == 197408401)
            {
                var landingJD = 2440907.6575231482;
                var finishJD = 2440905.5;
                var lunarOrbitAlt = 85 + moon.Radius * 6371.0;
                var orbitCapAlt = 85 + moon.Radius * 6371.0;
                var period = 0.08055555555555556; // moon period
                var inclination = 141.0;
                var orbitStartJD = jdT0 + 0.055;
                var insertionJD = finishJD - 0.035;
				
				if (obj.id == 197300101)
                {
                    landingJD = 2441698.4409722222;
                    finishJD = 2441694.5;
                    lunarOrbitAlt = 100 + moon.Radius * 6371.0;
                    orbitCapAlt = 90 + moon.Radius * 6371.0;
					period = 0.08194444444444444;
					inclination = 60.0;
					orbitStartJD = jdT0 + 0.056;
					// Insertion sits a whole number of periods before landing plus a small offset:
					// 36 periods and 0.02 day earlier here, and 48 periods minus 0.014 day for the
					// next id.
					insertionJD = landingJD - 36 * period - 0.02;
                } else if (obj.id == 197408401)
                {
                    landingJD = 2442357.5;
                    finishJD = 2442353.5;
                    lunarOrbitAlt = 104 + moon.Radius * 6371.0;
                    orbitCapAlt = 94 + moon.Radius * 6371.0;
					period = 0.08263888888888889;
					inclination = 138;
					orbitStartJD = jdT0 + 0.055;
					insertionJD = landingJD - 48 * period + 0.014;
                }
                // orbitCap equals (lunarOrbitAlt − orbitCapAlt)/(lunarOrbitAlt + orbitCapAlt) and
                // fills EllipticalOrbit's eccentricity slot. Equal altitudes, as for the first id,
                // give 0; altitudes of 110 and 90 would give 20/200 = 0.1.
                var orbitCap = 2 / (orbitCapAlt / lunarOrbitAlt + 1) - 1;
                
				var landingT0 = landingJD - period * 3;
                // Inclinations strictly between 90 and 270 shift the start by 180, so 141 and 138
                // add 180 while 60 adds 0.
                var startInclination = ApolloOrbitBuilder.MoonInclination + (inclination > 90 && inclination < 270 ? 180 : 0);
                
                // The surface point starts at landingJD and lasts until the mission's stopJD.
                var parkingOrbit = CreateStationary(missionData, parent);
                parkingOrbit.startJD = landingJD;
                parkingOrbit.finishJD = missionData.stopJD;

                // launch orbit 1
                
				// Ecliptic launch		
				var launchBodyMath = new LaunchBodyMath(
					earthBodyMath,
					null,
					jdT0,
					orbitStartJD,
					OrbitBuilder.LaunchLonLatAlt(missionData),
					launchSiteLatitude
				);
				launchBodyMath.SetAxisCorrection (moonBodyMath);
                var launchOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting,
                    launchBodyMath, false, 0);
					
                launchOrbit.startJD = jdT0;
                launchOrbit.finishJD = orbitStartJD;

                // orbit of highly elliptical cap
                var ellipticalOrbit = new EllipticalOrbit(orbitCapAlt, orbitCap, startInclination, 0, 0, 0, period, finishJD, false);
                // t is the fraction of one period since insertion, clamped to [0,1] and eased by
                // 0.5 + 0.5·cos(π(t−1)). The eased value is 0 at t=0, 0.5 at t=0.5 and 1 at t=1.
                // The inclination therefore moves from startInclination at insertion to the target
                // one period later.
                Func<double, double> GetInclinationExt = (double jd) => {
					var t = MathEx.clamp01((jd - insertionJD) / period);
					t = Math.Cos(Math.PI * (t - 1)) * 0.5 + 0.5;
					return inclination * t + startInclination * (1 - t);
				};
				var ellipticalOrbitLocal = new DynamicEllipseBodyMath(ellipticalOrbit, BodyMath.EclipticFrame);
				ellipticalOrbitLocal.GetInclination = new DynamicEllipseBodyMath.GetInclinationDelegate(GetInclinationExt);
				
                // This lunar orbit passes true in the slot where CreateOrbiting passes IsRegular.
                var orbitObject = new SolarOrbit(obj.name + " seleno", moon, SolarOrbit.OrbitType.Orbiting,
                    ellipticalOrbitLocal, true, 0);
					
                orbitObject.startJD = insertionJD;
                orbitObject.finishJD = landingT0;
				
				// Landing blends from the lunar orbit at landingT0 = landingJD − 3 periods into
				// the surface point at landingJD.
				var landingBodyMath = new LandingBodyMath(
					moonBodyMath,
					ellipticalOrbitLocal,
					parkingOrbit.bodyMath,
					landingT0,
					landingJD
				);
                var landingOrbit = new SolarOrbit(obj.name + " landing", moon,
                    SolarOrbit.OrbitType.Orbiting, landingBodyMath, false, 0);
					
                landingOrbit.startJD = landingT0;
                landingOrbit.finishJD = landingJD;

                // Spline launch orbit 1 --2
				
				var spline = new ApolloTwoPointBodyMath(
					earthBodyMath,
					launchBodyMath,
					ellipticalOrbitLocal,
					orbitStartJD,
					insertionJD,
					0.7
				);
				
				var splineOrbit = new SolarOrbit(obj.name + " spline", earth,
                    SolarOrbit.OrbitType.Passing, spline, false, 0);
					
                splineOrbit.startJD = orbitStartJD;
                splineOrbit.finishJD = insertionJD;

                var result = new List<SolarOrbit>();
                result.Add(launchOrbit);
                result.Add(splineOrbit);
                result.Add(orbitObject);
                result.Add(landingOrbit);
                result.Add(parkingOrbit);
                return result;
            }
			
            // Any obj.id not matched above ends here.
            throw new InvalidOperationException("Unknown Moon Lander");
        }
    }
}
