/*
 * Base class for mission orbit builders: each subclass's CreateOrbits returns the timed SolarOrbit
 * segments for one mission. The helpers here build the common single segments: default, Keplerian
 * orbiting, stationary surface point, passing point and launch. They also supply the launch-site
 * and surface coordinate vectors that subclasses feed into custom segments.
 */
using Evrerel.MathLib;
using Evrerel.Astronomy;

using Math = System.Math;
using Debug = UnityEngine.Debug;

using System;
using System.Collections.Generic;

using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
	public abstract class OrbitBuilder
	{
		/// <summary>
		/// Radius multiplier for surface points: 1.01 puts them 1% above the parent's radius. Being
		/// a public static field, any change shifts every stationary segment and
		/// StationaryLonLatAlt together.
		/// </summary>
		public static double MagicStationaryLift = 1.01;
		
		/// <summary>
		/// True for orbits with |eccentricity| < 0.6.
		/// </summary>
		public static bool IsRegular(double eccentricity)
        {
            // For example, 0.5 and −0.5 give true, while 0.6 and −0.7 give false.
            return Math.Abs(eccentricity) < 0.6;
        }
		
		public static Vector3D LaunchLonLatAlt(MissionData missionData)
		{
			var launchSite = LaunchSitesProvider.Instance.GetLaunchSiteById(missionData.launchSiteID);
			// When the site id is not found, fixed fallback longitude and latitude are used; the
			// third component is always 1.
			return new Vector3D(launchSite != null ? launchSite.lon : -80.5, launchSite != null ? launchSite.lat : 28.5, 1);
		}

		public SolarOrbit CreateDefault(MissionData missionData, SolarObject parent)
        {
            // A null parent is logged and replaced by the sun, so the caller still receives an
            // orbit.
            if (parent == null) {
                Debug.LogError("Parent for mission " + missionData.name + " is null");
                parent = Objects.sun;
            }
            var data = missionData.OrbitData;
			// A fixed point at latitude and longitude 0 and twice the parent's radius, tied to the
			// parent's orbit at JD 0.
			var orbit = new StationaryBodyMath(parent.baseObject.OrbitByJD(0).bodyMath, 0, 0, parent.baseObject.Radius * 2);
            var orbitObject = new SolarOrbit(missionData.name, parent.baseObject,
                SolarOrbit.OrbitType.Passing, orbit, false, 1);
            return orbitObject;
        }

		/// <param name="orbitFrame">ICRS frame. Frame relative to earth or moon.</param>
		public SolarOrbit CreateOrbiting(MissionData missionData, SolarObject parent, ReferenceFrame orbitFrame)
        {
            var data = missionData.OrbitData;
            // The ellipse takes the pericenter computed from semi-major axis and eccentricity, and
            // the body math maps from the equator frame into orbitFrame.
            var orbit = new Evrerel.Astronomy.BodyMath(
				new EllipticalOrbit(
					AstroConstants.Pericenter(data.SemiMajorAxis,
                        data.Eccentricity),
                    data.Eccentricity,
                    data.Inclination,
                    data.AscendingNode,
                    data.ArgOfPericenter,
                    data.MeanAnomaly,
					data.Period,
                    data.Epoch,
					false
				),
				null,
				BodyMath.EquatorFrame,
				orbitFrame
			);
            var orbitObject = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Orbiting, orbit, IsRegular(data.Eccentricity), 0);
            return orbitObject;
        }
		
		public SolarOrbit CreateStationary(MissionData missionData, SolarObject parent)
        {
            var data = missionData.OrbitData;
			// The argument order is latitude then longitude, whereas StationaryLonLatAlt returns
			// longitude first.
			var orbit = new StationaryBodyMath(
				parent.baseObject.OrbitByJD(0).bodyMath,
				data.Latitude,
				data.Longitude,
				parent.baseObject.Radius * MagicStationaryLift
			);
            var orbitObject = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, orbit, true, 1);
            return orbitObject;
        }
		
		public static Vector3D StationaryLonLatAlt(MissionData missionData, SolarObject parent)
		{
			// z uses the same lifted radius as CreateStationary, so custom segments built from
			// this vector meet the stationary point.
			return new Vector3D(missionData.OrbitData.Longitude, missionData.OrbitData.Latitude,
				parent.baseObject.Radius * MagicStationaryLift);	
		}

        public SolarOrbit CreatePassing(MissionData missionData, SolarObject parent)
        {
            var data = missionData.OrbitData;
			// Same as CreateStationary except that the radius scales by data.Orbit and the segment
			// type is Passing.
			var orbit = new StationaryBodyMath(
				parent.baseObject.OrbitByJD(0).bodyMath,
				data.Latitude,
				data.Longitude,
				parent.baseObject.Radius * data.Orbit
			);
            var orbitObject = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Passing, orbit, false, 1);
            return orbitObject;
        }

        public SolarOrbit CreateLaunch(MissionData missionData, BaseSolarObject fromObject, IBodyMath next, double finishJD)
        {
            // Site 1 gets a 56.1 latitude hint and any other site gets 0.
            var launchSiteLatitude = missionData.launchSiteID == 1 ? 56.1 : 0.0;
			
            var launchBodyMath = new LaunchBodyMath(
				fromObject.orbits[0].bodyMath,
				next,
				missionData.launchJD,
				finishJD,
				OrbitBuilder.LaunchLonLatAlt(missionData),
				launchSiteLatitude
			);
            // The segment spans from missionData.launchJD to finishJD and is attached to
            // fromObject.
            var launchOrbit = new SolarOrbit(missionData.name + " launch", fromObject, SolarOrbit.OrbitType.Orbiting, launchBodyMath, false, 0);
            launchOrbit.startJD = missionData.launchJD;
            launchOrbit.finishJD = finishJD;
            return launchOrbit;
        }

        public abstract List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent);
	}
}
