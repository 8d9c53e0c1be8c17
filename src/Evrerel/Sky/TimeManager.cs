/*
 * Keeps a lazily created shared clock in Julian days, clamped to MinJD..MaxJD. It either follows
 * real time or advances from a chosen date at a set speed, once per Update call. Setting JD or
 * JDspeed leaves now mode, and turning now mode back on resets both to real time.
 */
using UnityEngine;

using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class TimeManager
	{
		public const double FromJD = 1356538.5;
		public const double ToJD = 3912514.5;

		protected static TimeManager _instance;
		protected double _nowJD;
		protected double _JD;
		protected bool _stopped;
		protected bool _nowMode = true;
		protected double _JDspeed = NowSpeed;

		/// <summary>
		/// One day per 86400 seconds, so JD keeps pace with the wall clock: one second of deltaTime
		/// adds about 1.157e-5 days.
		/// </summary>
		public static double NowSpeed = 1.0 / 86400.0; 
		public static TimeManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new TimeManager();
				}
				return _instance;
			}
			set
			{
				_instance = value;
			}
		}
		public double NowJD
		{
			get
			{
				return _nowJD;
			}
		}
		public virtual bool NowMode
		{
			get
			{
				return _nowMode;
			}
			set
			{
				if (_nowMode == value)
				{
					return;
				}
				_nowMode = value;
				if (_nowMode)
				{
					_JD = _nowJD = TimeUtils.GetNowJD();
					_JDspeed = NowSpeed;
				}
			}
		}
		public double JD
		{
			get
			{
				return _JD;
			}
			set
			{
				NowMode = false;
				_JD = MathEx.clamp(value, MinJD, MaxJD);
			}
		}
		public bool Stopped
		{
			get
			{
				return _stopped;
			}
		}
		public double JDspeed
		{
			get
			{
				return _JDspeed;
			}
			set
			{
				_JDspeed = MathEx.clamp(value, -MaxSpeed, MaxSpeed);
				NowMode = false;
				if (_JDspeed != 0.0 && _stopped)
				{
					_stopped = false;
				}
			}
		}
		public double JDstep
		{
			get { return JDspeed * Time.deltaTime; }
		}
		public double MinJD = FromJD;
		public double MaxJD = ToJD;
		public double MaxSpeed = double.PositiveInfinity;
		
		#region UnityMethods
		
		public TimeManager()
		{
			_nowJD = TimeUtils.GetNowJD();
			_JD = _nowJD;
		}
		
		public virtual double Update()
		{
			_nowJD = TimeUtils.GetNowJD();
			if (NowMode)
			{
				_JD = _nowJD;
				double tmpJD = MathEx.clamp(_JD, MinJD, MaxJD);
				if (tmpJD != JD)
				{
					// Assigning through JD turns now mode off, so the clock then moves from the
					// clamped limit at the current speed instead of following real time.
					JD = tmpJD;
				}
			}
			else
			{
				_JD = MathEx.clamp(_JD + _JDspeed * Time.deltaTime, MinJD, MaxJD);
			}
			return _JD;
		}
#endregion
	}
}
