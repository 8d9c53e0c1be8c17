using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class BaseSolarObject
	{
		/// <summary>
		/// Not a ObservableCollection because don't modifies during run sky
		/// </summary>
		/// <value>The orbits.</value>
		public List<SolarOrbit> orbits;
		SolarOrbit currentOrbit;
		public BaseSolarObject(string name, IBodyMath body, BaseSolarObject parent, double radius, bool isRegular, double accuracy = 1.0)
			:this(name, radius)
		{
			orbits = new List<SolarOrbit>
								  {
									  new SolarOrbit(name, parent, SolarOrbit.OrbitType.Orbiting, body, isRegular, accuracy),		
								  };
		}
		public BaseSolarObject(string name, SolarOrbit orbit, double radius)
			: this(name, radius)
		{
			orbits = new List<SolarOrbit>
								  {
									  orbit,
								  };
		}
		public BaseSolarObject(string name, List<SolarOrbit> orbits, double radius)
			: this(name, radius)
		{
			this.orbits = orbits;
		}
		protected BaseSolarObject(string name, double radius)
		{
			Name = name;
			// Radius is scaled by a fixed factor at construction, so callers pass the unscaled
			// value.
			Radius = radius * 0.0001569612305760477;
		}
		public float OrbitLocalMultiplier = 1.0f;
		public float OrbitGlobalMultiplier = 1.0f;

		/// <summary>
		/// event for updating orbits with MaxAccuracy.
		/// must be invoked after changeBody
		/// </summary>
		public event Action OrbitsNeedToUpdate;
		
		/// <summary>
		/// Name property
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// object radius
		/// </summary>
		public double Radius
		{
			get;
			private set;
		}


		/// <summary>
		/// return period in days
		/// </summary>
		public virtual double Period( double JD)
		{
			var orbit = OrbitByJD(JD);
			return orbit != null ? orbit.orbit.OrbitPeriod(JD) : 0.0;
		}

		public double SpinPeriod(double JD)
		{
			var orbit = OrbitByJD( JD);
			if (orbit == null) return 0.0;
			// Bodies without rotation or with infinite rotation period are treated as spinning
			// once per orbit.
			if (orbit.bodyMath.HasRotation()&& !double.IsInfinity(orbit.bodyMath.RotationPeriod)) 
				return orbit.bodyMath.RotationPeriod;
			else 
				return orbit.orbit.OrbitPeriod( JD);

		}
		/// <summary>
		/// Parent Name
		/// </summary>
		public string ParentName( double JD)
		{
			var orbit = OrbitByJD( JD);
			return (orbit != null && orbit.parent != null) ? orbit.parent.Name : null;
		}

		public BaseSolarObject Parent( double JD)
		{
			var orbit = OrbitByJD( JD);
			return orbit != null ? orbit.parent : null;
		}

		public IEnumerable<BaseSolarObject> AllParents
		{
			get
			{
				return orbits.Select(x => x.parent);
			}
		}

		/// <param name="JD"> julian date</param>
		public SolarOrbit OrbitByJD( double JD)
		{
			if(JD<orbits[0].finishJD)
				return currentOrbit = orbits[0];
			if(JD>=orbits[orbits.Count-1].startJD)
				return currentOrbit = orbits[orbits.Count-1];
  
			var maxCount = orbits.Count;
			for (int i = 0, iLen = maxCount; i != iLen; ++i)
			{
				var innerOrbit = orbits[i];
				if (innerOrbit.IsInside(JD))
					return currentOrbit =innerOrbit;
			}

			// If no orbit contains JD (a gap between orbits), the orbit found by the previous call
			// is returned, which is null if no earlier call has run.
			return currentOrbit;
		}

		/// <summary>
		/// Same lookup as OrbitByJD but returns the index; -1 when JD falls in a gap.
		/// </summary>
		public int OrbitIndexByJD(double JD)
		{
			if (JD < orbits[0].finishJD)
				return 0;
			if (JD >= orbits[orbits.Count - 1].startJD)
				return orbits.Count - 1;

			int res = 0;
			var maxCount = orbits.Count;
			for (int i = 0, iLen = maxCount; i != iLen; ++i)
			{
				var innerOrbit = orbits[i];
				if (innerOrbit.IsInside(JD))
					return res;
				++res;
			}
			Debug.LogError("BaseSolarObject.OrbitIndexByJD error for " + Name + ", jd = " + JD);
			return -1;
		}

		/// <summary>
		/// Replaces every orbit with one orbit, keeping the name, parent, regularity and accuracy
		/// of the first orbit.
		/// </summary>
		public void ChangeBody(IBodyMath body)
		{
			var orbit = orbits[0];
			orbits = new List<SolarOrbit>
								  {
									  new SolarOrbit(orbit.name, orbit.parent, SolarOrbit.OrbitType.Orbiting, body, orbit.regularOrbit, orbit.orbit.Accuracy),		
								  };
			lastPositionJD = double.NaN;
			if (OrbitsNeedToUpdate != null) OrbitsNeedToUpdate();
		}

		/// <summary>
		/// position in Heliocentric Right-Handed Ecliptic Coordinates without orbit rescale
		/// different computation (fast, rought) for test purpose
		/// </summary>
		/// <param name="JD">julian date</param>
		/// <returns>phisics position without rescale</returns>
		public virtual Vector3D GetEclipticPosition( double JD)
		{
			var orbit = OrbitByJD( JD);
			return orbit != null ? orbit.orbit.GetPositionFromCache(JD) : default(Vector3D);
		}

		/// <summary>
		/// orbit size
		/// </summary>
		/// <returns>size in Earth orbit</returns>
		public virtual double OrbitSize(double JD)
		{
			var orbit = OrbitByJD( JD);
			return orbit != null ? orbit.orbit.OrbitSize(JD) : 0;
		}

		/// <summary>
		/// position in Heliocentric Right-Handed Ecliptic Coordinates with orbit rescale for normal viewing
		///  Z is up, Y is plane of the Earth's orbit(ecliptic)
		/// </summary>
		/// <param name="JD">julian date</param>
		/// <param name="scaled">is need to return positions for scaled coords</param>
		/// <returns>phisics position (with scale)</returns>
		public Vector3D GetHeliocentricEclipticPosition(double JD, bool scaled = false)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			if (orbit!=null ) {
				// Clamps JD to the end of the active orbit, so only the last orbit can be
				// evaluated past its finishJD.
				if (JD > orbit.finishJD ) {
					JD = orbit.finishJD;
				}
			}
			if (orbit == null)
				return default(Vector3D);
			// Only the unscaled result is cached and keyed by JD alone; the scaled path recomputes
			// from lastLocalPosition on every call.
			if (lastPositionJD!=JD) {
				lastPositionJD=JD;
				lastPosition = lastLocalPosition = orbit.orbit.GetPositionFromCache(JD);
				if (orbit.parent != null)
					lastPosition += orbit.parent.GetHeliocentricEclipticPosition(JD, false); // relative to the center of mass of the parent
			}
			if (!scaled) {
				return lastPosition;
			}
			{
				// Only this body's own offset is scaled; the parent's scaled position is added
				// unscaled by this body's multipliers.
				lastPositionScaled = lastLocalPosition * OrbitLocalMultiplier * OrbitGlobalMultiplier;
				if (orbit.parent != null)
					lastPositionScaled += orbit.parent.GetHeliocentricEclipticPosition(JD, true); // relative to the center of mass of the parent
				return lastPositionScaled;
			}
		}
		double lastPositionJD;
		Vector3D lastPosition;
		Vector3D lastLocalPosition;
		Vector3D lastPositionScaled;

		public bool FixedRotationOrbit( SolarOrbit orbit){
			return orbit.bodyMath is StationaryBodyMath || 
				orbit.bodyMath is SatelliteBodyMath || 
					orbit.bodyMath as DynamicEllipseBodyMath != null;
		}
		
		/// <summary>
		/// Quaternion rotation for local object coordinates in right hand rule, ecliptic coordinates
		/// </summary>
		/// <param name="JD">julian date</param>
		/// <returns>rotation quaternion (ecliptic)</returns>
		public virtual QuaternionD GetLocalRotation(double JD)
		{
			// change parameters to get correct calculations near orbit edges
			var JD2 = JD + Math.Min(0.001, Period(JD) / 1000);
			var orbit = OrbitByJD(JD);
			// Near the end of the orbit the sample pair is shifted back so that JD2 never passes
			// finishJD and both samples stay in the same orbit.
			if (orbit != null && JD2 > orbit.finishJD) {
				JD = JD - Math.Min(0.001, Period(JD) / 1000);
				JD2 = orbit.finishJD;
			}
			
			if (orbit != null)
			{
				var rotation = orbit.GetSelfRotation(JD);
				if (rotation != null )
					return rotation.Value;
				
				
				var curObj = GetHeliocentricEclipticPosition(JD);
				var nextObj = GetHeliocentricEclipticPosition(JD2);

				// Positions are made relative to the parent so the frame follows the motion around
				// the parent, not the heliocentric motion.
				var curPar = curObj - orbit.parent.GetHeliocentricEclipticPosition(JD);
				var nextPar = nextObj - orbit.parent.GetHeliocentricEclipticPosition(JD2);
				
				// pose matrix for local space calculation
				var mTempDir = (nextPar - curPar).normalized;
				var mDir = curPar.normalized;
				// Gram-Schmidt step: removes the radial part from the velocity direction so that
				// the LookRotation forward and up are orthogonal.
				var mNormal = (mTempDir - Vector3D.Dot(mTempDir, mDir) * mDir).normalized;
				var mBiNormal = (mDir - Vector3D.Dot(mTempDir, mDir) * mTempDir).normalized;
				var mRes = QuaternionD.identity;
				if (FixedRotationOrbit(orbit))
				{
					mRes = QuaternionD.LookRotation(mNormal, mDir);
				}
				else
				{
					mNormal = mTempDir;
					mDir = mBiNormal;
					mRes = QuaternionD.LookRotation(mNormal, mDir);

					// some magic to orthogonalization orbit shift
					// problem - when we change to orbit, rotation is different before and after change orbit 
					int index = -1;
					for (int i = 0; i < orbits.Count; i++)
					{
						if (orbits[i] == orbit)
						{
							index = i;
							break;
						}
					}

					int prev = index - 1;
					int next = index + 1;

					// Blend window is a tenth of the orbit length, capped at one day; e.g. a 5 day
					// orbit gives dJD = 0.5, a 400 day orbit is capped by 365 then by 1.0.
					var jds = Math.Min(orbit.finishJD - orbit.startJD, 365);
					var dJD = Math.Min(1.0, jds * 0.1);
					var dif1 = JD - orbit.startJD;
					var dif2 = orbit.finishJD - JD;

					// hack to near orbit's rotations
					var koef = -1.0;
					BaseSolarObject parent = null;
					QuaternionD? wantedPos = null;
					if (dif1 < dJD && prev >= 0)
					{
						var prevOrbit = orbits[prev];
						bool res = FixedRotationOrbit(prevOrbit);
						// Weight ramps from 0 at dJD away from the edge to 1 at the edge itself,
						// halved when the neighbour does not use a fixed rotation, so the two
						// sides meet around 0.5 each.
						koef = (res)?1:0.5;
						koef *= MathEx.clamp(1.0 - dif1 / dJD, 0.0, 1.0);
						parent = prevOrbit.parent;
						if (res)
						{
							wantedPos = prevOrbit.GetSelfRotation(prevOrbit.finishJD); 
							if (wantedPos == null)
							{
								JD = prevOrbit.finishJD;
								JD2 = JD + 0.001;
								curObj = GetHeliocentricEclipticPosition(JD);
								// Stepping back to the start of the next orbit (prevOrbit's
								// finishJD above) gives the incoming frame a velocity direction
								// for the neighbour orbit's fixed frame when it has no self
								// rotation.
								nextObj = GetHeliocentricEclipticPosition(JD2);
							}
						}
					}
					else if (dif2 < dJD && next < orbits.Count)
					{
						var nextOrbit = orbits[next];
						bool res = FixedRotationOrbit(nextOrbit);
						koef = (res) ? 1 : 0.5;
						koef *= MathEx.clamp(1.0 - dif2 / dJD, 0.0, 1.0);
						parent = nextOrbit.parent;
						if (res)
						{
							wantedPos = nextOrbit.GetSelfRotation(nextOrbit.startJD);
							if (wantedPos == null)
							{
								JD = nextOrbit.startJD;
								JD2 = JD + 0.001;
								curObj = GetHeliocentricEclipticPosition(JD);
								nextObj = GetHeliocentricEclipticPosition(JD2);
							}
						}
					}
										
					// Only blends when the neighbouring orbit has a different parent, because the
					// frame changes its reference at the handover.
					if (parent != null && parent!=orbit.parent)
					{
						if (wantedPos == null)
						{
							curPar = curObj - parent.GetHeliocentricEclipticPosition(JD);
							nextPar = nextObj - parent.GetHeliocentricEclipticPosition(JD2);

							var dir = (nextPar - curPar).normalized;
							var tan = curPar.normalized;
							var norm = (dir - Vector3D.Dot(dir, tan) * tan).normalized;

							wantedPos = QuaternionD.LookRotation(norm, curPar.normalized);
						}

						mRes = mRes.normalized;
						mRes = QuaternionD.SlerpAbs(mRes, wantedPos.Value.normalized, koef);
					}
				}

				return mRes;
			}
			return QuaternionD.identity;
		}

		/// <summary>
		/// Quaternion rotation for local object coordinates in right hand rule
		///  we return cumulative local coordinates in EquatorJ2000
		/// </summary>
		/// <param name="JD">julian date</param>
		/// <returns>rotation quaternion global coordinates</returns>
		public virtual QuaternionD GetRotationEquatorialToVsop(double JD)
		{
			QuaternionD res = GetLocalRotation(JD);
			SolarOrbit orbit = OrbitByJD(JD);
			
			if (orbit != null && orbit.parent != null)
			{
				// Rotations compose up the parent chain, parent first, so the result is the
				// cumulative frame.
				res = orbit.parent.GetRotationEquatorialToVsop(JD) * res;
			}
			return res;
		}
		public Vector3D GetPosition(double JD, Vector3D zeroPoint)
		{
			return GetHeliocentricEclipticPosition(JD, true) - zeroPoint;
		}

		public ReferenceFrame EquatorFrame
		{
			get
			{
				// The frame uses the orbit active at JD 2451545.0, the J2000 epoch.
				return new BodyMeanEquatorFrame(OrbitByJD(2451545.0).bodyMath);
			}
		}
	}
}
