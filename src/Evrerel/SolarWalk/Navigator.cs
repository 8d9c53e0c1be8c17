/*
 * Gives an observer's view frame on its home body for a Julian date: the body's center, the
 * observer's up, forward and position, and a look rotation built from these. Each quantity is kept
 * against the last JD it was computed for. The Observer's LocationChanged event clears all those
 * JD keys, so the next call recomputes. Forward relies on Up and NorthPolePosition, and Position
 * relies on Up, so the shared caches keep those chains consistent.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class Navigator : INavigator
	{
		double jd;
		Observer observer;

		double _lastGetCenterVsopPositionJD;
		Vector3D _lastGetCenterVsopPosition;

		double _lastObserverUpDirectionJD;
		Vector3D _lastObserverUpDirection;

		double _lastObserverForwardDirectionJD;
		Vector3D _lastObserverForwardDirection;

		double _lastNorthPolePositionJD;
		Vector3D _lastNorthPolePosition;

		double _lastObserverPositionJD;
		Vector3D _lastObserverPosition;

		public Navigator()
		{
			jd = 2456426.5;
			observer = new Observer(Sky.Objects.earth, new Location ());
			observer.LocationChanged += LocationChanged;
		}

		/// <summary>
		/// Both copy constructors share the other navigator's Observer instance instead of copying
		/// it. They subscribe to its event, so a location change clears the caches of both
		/// navigators.
		/// </summary>
		public Navigator(Navigator other)
		{
			jd = other.JD;
			observer = other.GetObserver();
			observer.LocationChanged += LocationChanged;
		}

		public Navigator(Navigator other, double otherJD)
		{
			jd = otherJD;
			observer = other.GetObserver();
			observer.LocationChanged += LocationChanged;
		}

		public double JD
		{
			get { return jd; }
			set { jd = value; }
		}

		public void SetObserver(Observer observer)
		{
			// Unsubscribing stops the previous observer from clearing this navigator's caches; the
			// final call clears them for the new observer.
			this.observer.LocationChanged -= LocationChanged;
			this.observer = observer;
			this.observer.LocationChanged += LocationChanged;
			LocationChanged();
		}

		public Vector3D Center(double jd)
		{
			if (_lastGetCenterVsopPositionJD != jd)
			{
				_lastGetCenterVsopPositionJD = jd;
				_lastGetCenterVsopPosition = observer.GetCenterVsopPosition(jd);
			}

			return _lastGetCenterVsopPosition;
		}

		public Vector3D Center() 
		{
            return Center(JD);
		}

		public Vector3D Up(double jd) {
			if (_lastObserverUpDirectionJD != jd)
			{
				_lastObserverUpDirectionJD = jd;
				// Up is the observer's longitude/latitude direction rotated by the home body's
				// local rotation at jd.
				_lastObserverUpDirection = observer.GetBaseObjectLocalRotation(jd) * observer.GetLocalDirection ();
			}

			return _lastObserverUpDirection;
		}

		public Vector3D Up()
		{
			return Up(JD);
		}

		public Vector3D Forward(double jd) {
			if (_lastObserverForwardDirectionJD != jd)
			{
				Vector3D o = Up(jd);
				Vector3D np = NorthPolePosition(jd);
				// Projects the rotated north pole onto the plane perpendicular to up, which gives
				// a horizontal vector toward north; at a pole this projection has zero length.
				Vector3D f = np - o * Vector3D.Dot(np, o);
				_lastObserverForwardDirectionJD = jd;
				_lastObserverForwardDirection = f.normalized;
			}

			return _lastObserverForwardDirection;
		}

		public Vector3D Forward()
		{
			return Forward(JD);
		}

		public Vector3D NorthPolePosition(double jd) {
			if (_lastNorthPolePositionJD != jd)
			{
				_lastNorthPolePositionJD = jd;
				_lastNorthPolePosition =  observer.GetBaseObjectLocalRotation(jd) * Vector3D.up;
			}

			return _lastNorthPolePosition;
		}

		public Vector3D NorthPolePosition()
		{
			return NorthPolePosition(JD);
		}

		public QuaternionD LookRotation(double jd) {
			return QuaternionD.LookRotation (Forward (jd), Up (jd));
		}

		public QuaternionD LookRotation()
		{
			return LookRotation(JD);
		}

		public QuaternionD PlanetLocalRotation(double jd) {
			return GetObserver().GetBaseObjectLocalRotation(jd);
		}

		public Vector3D Position(double jd) {
			if (_lastObserverPositionJD != jd)
			{
				// Distance is the body radius plus altitude, read from the observer at each
				// recompute.
				_lastObserverPosition = Up(jd) * observer.GetDistanceFromCenter();
				_lastObserverPositionJD = jd;
			}

			return _lastObserverPosition;
		}

		public Vector3D Position()
		{
			return Position(JD);
		}

		public Observer GetObserver()
		{
			return observer;
		}

		void LocationChanged()
		{
			// Zero marks a slot as empty: any nonzero JD differs from it, so every quantity is
			// recomputed on its next request.
			_lastGetCenterVsopPositionJD = 0;
			_lastObserverUpDirectionJD = 0;
			_lastObserverForwardDirectionJD = 0;
			_lastNorthPolePositionJD = 0;
			_lastObserverPositionJD = 0;
		}
	}
}
