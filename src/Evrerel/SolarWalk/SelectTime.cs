/*
 * Decides what clicking a search item does to the clock: leave the date as it is, jump to a given
 * Julian date, jump to now, or keep the date if it lies in a range and otherwise jump to the
 * range's start. TargetJD works out the new date from the current one. Select applies that date
 * together with time limits, taking a mission's launch and stop dates for missions and the time
 * manager's full range for anything else. Equality and hashing let these values sit inside
 * dictionary keys.
 */
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Task for time params of <see cref="SearchItem"/> when it is clicked.
    /// </summary>
    public struct SelectTime : System.IEquatable<SelectTime>
    {
        public enum SelectionMode
        {
            Nothing,
            Exact,
            Now,
            ExactOrNothing
        }

        public static SelectTime Now     { get { return new SelectTime { _mode = SelectionMode.Now }; } }

        public static SelectTime Nothing { get { return new SelectTime { _mode = SelectionMode.Nothing }; } }

        public static SelectTime Exact(double jd)
        {
            return new SelectTime { _mode = SelectionMode.Exact, _jd1 = jd };
        }

        public static SelectTime ExactOrNothing(double startJD, double endJD)
        {
            return new SelectTime { _mode = SelectionMode.ExactOrNothing, _jd1 = startJD, _jd2 = endJD };
        }

        /// <summary>
        /// Gives a string such as "Exact, jd = 2451545"; the range end is not included.
        /// </summary>
        public string Log { get { return string.Empty + _mode + ", jd = " + _jd1; } }

        public double TargetJD(SkyObject obj)
        {
            // Nothing mode matches no case below, so it keeps this current date.
            var targetJD = TimeManager.Instance.JD;

            switch (_mode)
            {
                case SelectionMode.Exact:
                    targetJD = _jd1;
                    break;
                case SelectionMode.Now:
                    targetJD = TimeUtils.GetNowJD();
                    break;
                case SelectionMode.ExactOrNothing:
                    // For a range of 2450000 to 2451000, a current date of 2450500 stays as it is,
                    // while 2452000 becomes 2450000.
                    if (targetJD < _jd1 || targetJD > _jd2)
                    {
                        targetJD = _jd1;
                    }
                    break;
            }

            return targetJD;
        }

        public void Select(SkyObject obj)
        {
            var targetJD = TargetJD(obj);

            var launchJD = TimeManager.FromJD;
            var stopJD = TimeManager.ToJD;
            var missionObj = obj as MissionSolarObject;

            if (missionObj != null)
            {
                launchJD = missionObj.LaunchJD;
                // Missions are limited to their own lifetime; other objects keep the time
                // manager's whole range.
                stopJD = missionObj.StopJD;
            }

            SolarWalkTimeManager.Instance.SetJDAndLimits(targetJD, launchJD, stopJD);
        }

        public bool Equals(SelectTime other)
        {
            // Two Exact values match only when their dates match too.
            return _mode == other._mode && (_mode != SelectionMode.Exact || _jd1 == other._jd1);
        }

        public override bool Equals(object obj)
        {
            return obj is SelectTime && Equals((SelectTime)obj);
        }

        public override int GetHashCode()
        {
            return _mode.GetHashCode() ^ _jd1.GetHashCode();
        }

        private SelectionMode _mode;

        /// <summary>
        /// Holds the exact date, or the start of the range in ExactOrNothing; _jd2 holds the
        /// range's end.
        /// </summary>
        private double _jd1;
        private double _jd2;
    }
}
