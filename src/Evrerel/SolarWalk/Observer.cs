/*
 * Holds the body an observer stands on and the observer's location. It turns them into queries for
 * body position, rotation and local direction, and raises LocationChanged whenever CurrentLocation
 * is assigned.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class Observer
	{
		private Location _currentLocation;
		private SolarObject solarObject;
		
		public Observer(SolarObject solarObject, Location location)
		{
			this.solarObject = solarObject;
			CurrentLocation = location;
		}
		
		public event Action LocationChanged;
		
		public Location CurrentLocation
		{
			get { return _currentLocation; }
			set
			{
				_currentLocation = value;
				// The constructor's assignment happens before anything can subscribe, so no
				// handler runs then.
				if (LocationChanged != null)
					LocationChanged();
			}
		}
		
		public Vector3D GetCenterVsopPosition(double JD)
		{
			return solarObject.baseObject.GetHeliocentricEclipticPosition(JD, false);
		}

		public double GetDistanceFromHorizon()
		{
			// Altitude is divided by 1000 and by the Earth radius in kilometres; for example,
			// 6371000 gives 1.0.
			return CurrentLocation.Altitude / 1000.0 * AstroConstants.EarthRadiusKMInverse;
		}

		public double GetDistanceFromCenter()
		{
			return solarObject.baseObject.Radius + GetDistanceFromHorizon ();
		}
	
		public BaseSolarObject GetHomeSolarObject()
		{
			return solarObject.baseObject;
		}

		public QuaternionD GetRotationEquatorialToVsop(double JD)
		{
			return solarObject.baseObject.GetRotationEquatorialToVsop (JD);
		}

		public QuaternionD GetBaseObjectLocalRotation(double JD)
		{
			return solarObject.baseObject.GetLocalRotation(JD);
		}

		public Vector3D GetLocalDirection()
		{
			// Degrees are converted to radians before the conversion to a Cartesian direction.
			return MathEx.LonLatRadToDecart(CurrentLocation.Longitude * (Math.PI / 180), CurrentLocation.Latitude * (Math.PI / 180));
		}
	}
}
