/*
 * Keeps a spline cache of one body's orbit positions, so repeated lookups don't call the body math
 * each time. The constructor stores the accuracy and the parent-position delegate before
 * SetBodyMath builds a new SplineD that samples GetOriginalPosition. SetAccuracy then sizes the
 * spline's step, tolerance and hash limit from the orbit period at MidJD. GetPositionFromCache
 * reads the spline, or the body directly when accuracy is zero, and keeps the last answer.
 * GetRealPositionFromCache adds the parent's position on top.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{

	public class OrbitCache
	{
	    const int SEGMENTS = 256;
		const double MAX_ORBIT_PERIOD = 365250.0;
		
		SplineD _spline;
        double _accuracy = 1.0;
		IBodyMath _body;
		OrbitCache _parent;
		bool _isRegular;
		
		Vector3D lastPosition = Vector3D.zero;
		double lastJD = 0;
		System.Func<double, Vector3D> GetParentPosition;

		public OrbitCache(string name, IBodyMath body, System.Func<double, Vector3D> parentPos, bool regularOrbit, double accuracy)
		{
            _accuracy = accuracy;
            GetParentPosition = parentPos;
			_isRegular = regularOrbit;
			SetBodyMath(body);
		}

		void SetBodyMath(IBodyMath body)
		{
			_body = body;
			Recalculate();
		}
		
		void Recalculate()
		{
			_spline = new SplineD();
			_spline.CalcVal = GetOriginalPosition;
			_spline.Regular = _isRegular;
			SetAccuracy (_accuracy);
		}

		/// <summary>
		/// Date at which the orbit period is sampled: the midpoint of the valid range, the finite
		/// bound when only one side is infinite, or 0 when both are.
		/// </summary>
		double MidJD
		{
			get 
			{
				double minDate = _body.MinValidDate;
				double maxDate = _body.MaxValidDate;
				bool minInf = double.IsInfinity(minDate);
				bool maxInf = double.IsInfinity(maxDate);
				if (minInf && maxInf)
					return 0.0;
				if (minInf)
					return maxDate;
				if (maxInf)
					return minDate;
				return (minDate + maxDate) / 2;
			}
		}

		public void SetAccuracy(double value)
		{
            _accuracy = value;
			double period = OrbitPeriod(MidJD);
			if (_isRegular)
			{
				_spline.Step = period / SEGMENTS;
			}
			else
			{
				// Irregular orbits scale the step by accuracy, with the base capped at
				// MAX_ORBIT_PERIOD; for example, period 365.25 and accuracy 1 give a step of about
				// 22.8.
				_spline.Step = _accuracy * (period <= MAX_ORBIT_PERIOD ? period / 16 : MAX_ORBIT_PERIOD);
			}
            _spline.SetEpsilon (0.001 * _accuracy);

            // Hash limit for regular orbits: 1 for a zero period or a stationary body, otherwise
            // 768 (SEGMENTS * 3). Irregular orbits get 1 when accuracy is zero, otherwise 1000.
            int pow = 0;
		    if (_isRegular)
		    {
                if (period == 0)
                {
                    pow = 1;
                }
                else if (_body is StationaryBodyMath)
                {
                    pow = 1;
                }
                else
                    pow = SEGMENTS * 3;
            }
            else
            {
                if (_accuracy == 0)
                    pow = 1;
                else
                    pow = 1000;
            }
			_spline.SetHashLimit(pow);
		}

        public double Accuracy
        {
            get { return _accuracy; }
        }

		public Vector3D GetPositionFromCache(double jd)
		{
            // Only the most recent JD is remembered; ResetCache sets lastJD to 0 so that a later
            // call recomputes.
            if (lastJD != jd)
			{
                lastPosition = _accuracy > 0 ? _spline.GetValue (jd) : _body.GetPosition (jd);
				lastJD = jd;
			}
            return lastPosition;
		}
		
		public void ResetCache()
		{
		    lastJD = 0;
		}

		public Vector3D GetRealPositionFromCache(double jd)
		{
		    var pos = GetPositionFromCache (jd);
		    if (null != GetParentPosition)
		    {
		        pos += GetParentPosition (jd);
		    }
		    
            return pos;
		}
		
		public Vector3D GetOriginalPosition(double jd)
		{
			return _body.GetPosition (jd);
		}
		
		public bool IsValid(double jd)
		{
			return _body.Validate(jd);
		}
		
		public Vector3D ParentPosition(double jd)
		{
			return GetParentPosition (jd);
		}
		
		public double OrbitPeriod(double jd)
		{
			return _body.OrbitPeriod (jd);
		}
		
		public double OrbitSize(double jd)
		{
			return _body.OrbitSize (jd);
		}
		
		public double RotationPeriod
		{
			get 
			{
				return _body.RotationPeriod;
			}
		}
		
		public QuaternionD GetLocalRotation(double jd)
		{
			if (_body.HasRotation())
			{
				QuaternionD quat1 = _body.GetEquatorOrientation(jd);
				QuaternionD quat2 = _body.GetSpin(jd);
				// Spin is multiplied after the equator orientation. The product is conjugated and
				// then passed through Rh2Lh.
				return QuaternionD.Rh2Lh(QuaternionD.Conjugate(quat2 * quat1));
			}
			else
				return QuaternionD.identity;
		}
	}
}
