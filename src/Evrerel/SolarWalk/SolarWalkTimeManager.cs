/*
 * Extends TimeManager with a signed, logarithmic speed scale in which progress ±1 maps to
 * ±MaxSpeed, plus an optimal mode that pins the speed to OptimalSpeed until a different speed is
 * set. UpdateSpeeds rescales both limits and keeps the progress of a manually set speed. Callbacks
 * tell listeners about stops, speed changes and progress changes, and JD limits are narrowed
 * inside the base FromJD..ToJD range.
 */
using System;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
    public class SolarWalkTimeManager : TimeManager
    {
        public static SolarWalkTimeManager Instance
        {
            get
            {
                // A null or base-class instance is replaced by a new SolarWalkTimeManager on
                // access, so the cast below succeeds.
                if (!(_instance is SolarWalkTimeManager))
                {
                    TimeManager._instance = new SolarWalkTimeManager();
                }
                return (SolarWalkTimeManager)_instance;
            }
            set
            {
                _instance = value;
            }
        }

        public Action UpdateProgress;

        public double MAX_SPEED_COEF = 1;

        private double _optimalSpeed = 5;

        private bool _isOptimal;

        public SolarWalkTimeManager()
        {
            MaxSpeed = 8;
            // MaxSpeed is set first because the OptimalSpeed setter clamps against it.
            OptimalSpeed = 1;
        }

        public Action OnStopTime;

        public Action OnSpeedChanged;

        public double OptimalSpeed
        {
            get
            {
                return _optimalSpeed;
            }
            set
            {
                _optimalSpeed = MathEx.clamp(value, -MaxSpeed, MaxSpeed);
            }
        }

        public void IsOptimal(bool optimal)
        {
            _isOptimal = optimal;
            // Entering optimal mode applies OptimalSpeed at once; leaving it keeps the current
            // speed.
            if (_isOptimal)
            {
                JDspeed = OptimalSpeed;
            }
        }

        public void Stop()
        {
            JDspeed = 0;
            _stopped = true;
            if (OnStopTime != null) OnStopTime();
        }

        public void SetSpeedExternal(double newSpeed){
            JDspeed = MathEx.clamp(newSpeed, -MaxSpeed, MaxSpeed);
            // Any speed other than the optimal one ends optimal mode; zero then counts as a stop
            // and fires OnStopTime instead of OnSpeedChanged.
            if(JDspeed != OptimalSpeed){
                IsOptimal(false);
            }

            if(JDspeed == 0)
            {
                _stopped = true;
                if (OnStopTime != null) OnStopTime();
            }else{
                if (OnSpeedChanged != null) OnSpeedChanged();
            }
        }

        public void SetSpeed(double speed)
        {
            JDspeed = speed;
            IsOptimal(false);
        }

        public override bool NowMode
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
                    // Entering now mode jumps to the current JD and writes the backing speed field
                    // directly; leaving now mode changes nothing else.
                    _JD = _nowJD = TimeUtils.GetNowJD();
                    _JDspeed = TimeManager.NowSpeed;
                    IsOptimal(false);
                }
            }
        }

        private void UpdateSpeeds(double newMaxSpeed, double newOptimalSpeed)
        {
            // Progress is read against the old MaxSpeed so a manual speed keeps its relative
            // position: at progress 0.5, raising MaxSpeed from 8 to 99 moves the speed from 2 to
            // 9.
            var progress = SpeedProgress;
            MaxSpeed = newMaxSpeed;
            OptimalSpeed = newOptimalSpeed;
            if (_isOptimal)
            {
                JDspeed = OptimalSpeed;
            }

            if (!NowMode && !_isOptimal)
            {
                JDspeed = SpeedByProgress(progress);
            }

            if ((NowMode || _isOptimal) && UpdateProgress != null)
            {
                UpdateProgress();
            }
        }

        public void UpdateSpeeds(double newMaxSpeed)
        {
            newMaxSpeed *= MAX_SPEED_COEF;
            // Example: 4000 with a coefficient of 1 clamps to 1500, giving an optimal speed of
            // 187.5.
            newMaxSpeed = MathEx.clamp(newMaxSpeed, 10 * TimeManager.NowSpeed, 1500);
            UpdateSpeeds(newMaxSpeed, newMaxSpeed / 8);
        }

        public void SetProgress(double progress)
        {
            SetSpeed(SpeedByProgress(progress));
        }

        public double SpeedByProgress(double progress)
        {
            // With MaxSpeed 8, progress 0.5 gives 9^0.5 − 1 = 2 and progress −1 gives −8; zero
            // stays zero.
            return Math.Sign(progress) * (Math.Pow(MaxSpeed + 1, Math.Abs(progress)) - 1);
        }

        public double ProgressBySpeed(double speed)
        {
            // Inverse of SpeedByProgress: speed 2 with MaxSpeed 8 gives ln 3 / ln 9 = 0.5.
            return Math.Sign(speed) * Math.Log(Math.Abs(speed) + 1) / Math.Log(MaxSpeed + 1);
        }

        public double SpeedProgress { get { return ProgressBySpeed(JDspeed); } }

        public void SetJDLimits(double minJDLimit, double maxJDLimit)
        {
            MinJD = Math.Max(FromJD, minJDLimit);
            MaxJD = Math.Min(ToJD, maxJDLimit);

            var newJD = MathEx.clamp(JD, MinJD, MaxJD);
            // If the narrowed range excludes the current JD, now mode is switched off and JD moves
            // to the nearest limit, e.g. JD 100 with limits 0..50 becomes 50.
            if (newJD != JD)
            {
                NowMode = false;
                JD = newJD;
            }
        }

        public void SetJDAndLimits(double newJD, double minJDLimit, double maxJDLimit)
        {
            MinJD = Math.Max(FromJD, minJDLimit);
            MaxJD = Math.Min(ToJD, maxJDLimit);
            // Unlike SetJDLimits, JD is assigned as given here and now mode is left unchanged.
            JD = newJD;
        }
    }
}
