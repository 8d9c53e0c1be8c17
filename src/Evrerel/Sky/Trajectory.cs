using UnityEngine;
using Evrerel.MathLib;
using System;

namespace Evrerel.Sky
{
    /// <summary>
    /// Object that represents a trajectory for a specified object 
    /// </summary>
    public class Trajectory
    {
        private ITrajectoryObject _obj; // object that is used as a base of a trajectory
        private IViewer _viewer;        // viewer, local coordinates system is relative to the viewer
        private string _name;           // name of the scene object that draws the trajectory
        private LineMesh _line;         // object that is used to draw a line for a trajectory (will be deleted, should have no indirect way to access)
        private IndexedDeque<Vector3D> _pos;    // collection of points that represent the trajectory
        private IndexedDeque<double> _time;     // collection of time of certain points
        private double _JD;             // the current time
        private int _from;              // the index of the current point
        private int _firstVisible;      // the index of the first visible point
        private int _lastVisible;       // the index of the last visible point
        private SolarOrbit _orbit;      // current orbit that is used for the current moment
        private double[] pastPart;      // equal to {0.3, 0.4}, means that 30% defines how much the trajectory has to go to the left (past, start points), 40% means the buffer size
        private double[] futurePart;    // like pastPart, but means the right side of the trajectory
        private int[] pastCount;        // recalculated pastPart, represent how many points it reserves both for display and for the buffer
        private int[] futureCount;      // like pastCount
        private double _scale = 1.0;    // used to force to recalculate the trajectory when the viewer is too close
        private BaseSolarObject _parent;// current value of the same property of the trajectory object
        private float _orbitFade = 1f;
        
        public static string FolderPath = "Sky/Trajectories"; // where trajectories are generated/appropriated
        public static bool AppearingViaAlpha = true;
        public static double MaxPeriod = 10000000;
        public static double MaxSize = 100000000;

        /// <summary>
        /// Object that corresponds to the trajectory that was drawn previously
        /// </summary>
        public ITrajectoryObject TrajectoryObject
        {
            get
            {
                return _obj;
            }
        }

        /// <summary>
        /// Viewer that corresponds to the trajectory that was drawn previously
        /// </summary>
        public IViewer Viewer
        {
            get
            {
                return _viewer;
            }
        }

        private AnimatedFloat alphaAnimation = new AnimatedFloat();
        private AnimatedFloat openingAnimation = new AnimatedFloat();


        /// <summary>
        /// Constructor of a Trajectory
        /// </summary>
        /// <param name="name">name of the Trajectory</param>
        /// <param name="pastTail">A number from 0 to 1; 0 - trajectory does not go the left from the etalon point; 1 - trajectory has the size of its period on the left</param>
        public Trajectory(string name, double pastTail)
        {
            _name = name;
            // The buffer extends 0.1 of a period past the visible part; e.g. pastTail 0.3 gives
            // visible 0.3 and buffer 0.4 of a period, i.e. 120 and 160 points.
            pastPart = new [] { pastTail, pastTail + 0.1 };
            futurePart = new [] { 1 - pastTail, 1 - pastTail + 0.1 };
            pastCount = new [] { (int)(pastPart[0] * 400), (int)(pastPart[1] * 400) };
            futureCount = new [] { (int)(futurePart[0] * 400), (int)(futurePart[1] * 400) };
        }

        /// <summary>
        /// Show a trajectory of the object relative to the viewer
        /// </summary>
        /// <param name="obj">the object</param>
        /// <param name="viewer">the viewer</param>
        /// <param name="animated">true if appearing should be animated</param>
        public void ShowTrajectory(ITrajectoryObject obj, IViewer viewer, bool animated)
        {
            _obj = obj;
            _viewer = viewer;
            if (_obj == null)
                return;
            if (_line == null)
            {
                var folder = GameObject.Find(FolderPath);
                var oldLine = folder.transform.FindChild(_name);
                if (oldLine == null)
                {
                    var newObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Trajectory"));
                    if (newObject == null)
                        return;
                    newObject.name = _name;
                    oldLine = newObject.transform;
                    oldLine.parent = folder.transform;
                }

                _line = oldLine.GetComponent<LineMesh>();
                _line.alpha = _viewer.TrajectoryAlpha(_obj);
            }
            _line.trajectoryObject = obj;
            _line.viewer = viewer;

            _JD = TimeManager.Instance.JD + _obj.TrajectoryTimeShift;
            _pos = new IndexedDeque<Vector3D>();
            _time = new IndexedDeque<double>();

            _scale = Scale();
            _orbit = _obj.TrajectoryOrbit(_JD);
            _parent = _obj.TrajectoryParent;
            _orbitFade = 1f;

            // Past points are added first; AddTail seeds the current point only while the list is
            // empty.
            AddTail(-1, pastCount[1]);
            AddTail(1, futureCount[1]);
            SetFromFirstLast(_obj.TrajectoryPeriod(_JD));

            if (animated)
            {
                alphaAnimation.OnFinish = null;
                openingAnimation.OnFinish = null;
                if (AppearingViaAlpha)
                {
                    alphaAnimation.StartAnimation(1f, 0f, Curve.NonLinear, 1f);
                    _line.alpha = 0f;
                    openingAnimation.src = openingAnimation.target = 1f;
                    openingAnimation.StopAnimation();
                }
                else
                {
                    alphaAnimation.src = alphaAnimation.target = 1f;
                    alphaAnimation.StopAnimation();
                    _line.alpha = _viewer.TrajectoryAlpha(_obj);
                    openingAnimation.StartAnimation(1f, 0f, Curve.NonLinear, 1f);
                }
            }
            else
            {
                alphaAnimation.OnFinish = null;
                alphaAnimation.src = alphaAnimation.target = 1f;
                alphaAnimation.StopAnimation();
                openingAnimation.src = openingAnimation.target = 1f;
                openingAnimation.StopAnimation();
            }

            Vector3D trajectoryFocus = _obj.TrajectoryFocus(_JD, _viewer, true);
            // When the current moment is hidden, the dot stays on the stored current point if it
            // exists.
            Vector3D dotPos = (HiddenPoint(_JD) && _from >= _pos.FirstIndex && _from <= _pos.LastIndex) ? _pos[_from] : _obj.TrajectoryPosition(_JD, false);
            _line.GenerateMesh(
                _pos,
                _from,
                _firstVisible,
                LastVisible(openingAnimation.src),
                dotPos,
                trajectoryFocus
            );
            _line.AllowToBeCycled(CanBeCycled());
            _line.gameObject.SetActive(true);

            var t = obj as SolarTrajectoryObject;
            if (t != null)
            {
                var bso = t.solar.baseObject;
                TransformScale = bso.OrbitGlobalMultiplier * bso.OrbitLocalMultiplier;
            }
        }

        /// <summary>
        /// When the current orbit has a start, the past tail does not reach further than part of
        /// the previous orbit's period before that start.
        /// </summary>
        private double TimeBack(double period, double part)
        {
            var jd = _JD - period * part;
            var fromOrbit = _orbit.startJD;
            if (_JD < fromOrbit)
                return jd;
            // Sampled just before startJD so the previous orbit's period is used.
            var newPeriod = _obj.TrajectoryPeriod(fromOrbit - 1e-4);
            return Math.Max(jd, fromOrbit - newPeriod * part);
        }

        /// <summary>
        /// Mirror of TimeBack: the future tail stops at part of the next orbit's period after
        /// finishJD.
        /// </summary>
        private double TimeForward(double period, double part)
        {
            var jd = _JD + period * part;
            var toOrbit = _orbit.finishJD;
            if (_JD >= toOrbit)
                return jd;
            var newPeriod = _obj.TrajectoryPeriod(toOrbit);
            return Math.Min(jd, toOrbit + newPeriod * part);
        }

        private void SetFromFirstLast(double period)
        {
            _from = FindJDInList(_JD);
            // Visible range is bounded both by point count and by time; +1 excludes the point at
            // or before the past limit.
            _firstVisible = Math.Max(_from - pastCount[0], FindJDInList(TimeBack(period, pastPart[0]))) + 1;
            _lastVisible = Math.Min(_from + futureCount[0], FindJDInList(TimeForward(period, futurePart[0])));
        }

        /// <summary>
        /// Generate bigger list of points
        /// </summary>
        /// <param name="direction">negative or positive</param>
        /// <param name="count">how much points to add</param>
        private void AddTail(int direction, int count)
        {
            // A zero scale means nothing is drawn, so no points are generated.
            if (direction != 0 && _pos != null && _time != null && _line.transform.localScale.x != 0)
            {
                // it's true only if we already have a mesh is the scene
                if (_time.Count == 0 && !HiddenPoint(_JD))
                {
                    _time.AddLast(_JD);
                    _pos.AddLast(_obj.TrajectoryPosition(_JD, false));
                }
                var period = _obj.TrajectoryPeriod(_JD);
                var t = _time.Count > 0 ? (direction >= 0 ? _time.Last : _time.First) : _JD;
                // Nothing is added if the end of the list already lies beyond the buffer time.
                if (t - _JD > period * futurePart[1] || _JD - t > period * pastPart[1])
                    return;
                var pos = _obj.TrajectoryPosition(t, false);
                // check if pos in the viewer frustrum volume
                var trajectoryFocus = _viewer.Position - _obj.TrajectoryFocus(_JD, _viewer, true);
                // Growth stops when the end point lies beyond the viewer's far distance.
                if (Vector3D.Distance(pos * _line.transform.localScale.x, trajectoryFocus) > _viewer.Far)
                    return;
                
                var orbit = _obj.TrajectoryOrbit(t);
                var sizeCoef = _viewer.UniversalTan * orbit.bodyMath.Curvature;
                var sparcity = 0.05 / _scale;
                for (int i = 0; i < count; ++i)
                {
                    // we need to take two multiplyers: first of all we need to reduce an anomaly of the calculated speed
                    // second: we have to care about missions, because trajectories of the points are too close in a mission for our ordinary limit higlySpeedup (i.e. 100000)
                    var part = MathEx.clamp(period / 100000, 0.0001, 1);
                    var posNew = _obj.TrajectoryPosition(t + part * direction, false);
                    var speed = Vector3D.Distance(ref pos, ref posNew) / part;
                    if (speed == 0.0)
                        break;
                    // The step aims for a constant spacing of 0.05/_scale in distance, but never
                    // exceeds period/30, so at least 30 steps per period.
                    var timespan = Math.Min(sparcity / speed, period / 30);
#region calculate the currvature of a trajectory
                    var lastRelativePosition = pos * _line.transform.localScale.x;
                    // Curvature refinement runs only for irregular orbits where the point is close
                    // enough relative to its apparent size.
                    if (!orbit.regularOrbit && Vector3D.Distance(lastRelativePosition, trajectoryFocus) * sizeCoef > lastRelativePosition.magnitude)
                    {
                        var v1 = _obj.TrajectoryPosition(t - timespan + part * direction, false) - _obj.TrajectoryPosition(t - timespan, false);
                        var v2 = _obj.TrajectoryPosition(t + timespan + part * direction, false) - _obj.TrajectoryPosition(t + timespan, false);
                        var angularVelocity = Math.Abs(Vector3D.Angle(v1, v2));
                        angularVelocity = Math.Max(angularVelocity, Math.Abs(Vector3D.Angle(posNew - pos, v2)));
                        angularVelocity = Math.Max(angularVelocity, Math.Abs(Vector3D.Angle(posNew - pos, v1)));
                        // Above 10 degrees of turn the step shrinks proportionally; e.g. 20
                        // degrees halves it.
                        if (angularVelocity > Math.PI / 18)
                            timespan /= angularVelocity / Math.PI * 18;
                    }
#endregion
                    t += direction * timespan;
                    var newOrbit = _obj.TrajectoryOrbit(t);
                    if (orbit != newOrbit)
                    {
                        // On crossing an orbit boundary t is clamped to the boundary, so the next
                        // sample falls on the new orbit.
                        t = MathEx.clamp(t, orbit.startJD - 0.0001, orbit.finishJD);
                        orbit = _obj.TrajectoryOrbit(t);
                        sizeCoef = _viewer.UniversalTan * orbit.bodyMath.Curvature;
                    }
                    period = _obj.TrajectoryPeriod(t);
                    if (t - _JD > period * futurePart[1] || _JD - t > period * pastPart[1])
                        break;
                    // Hidden times are skipped until the first point is stored; after that they
                    // end the tail so the line does not cross a gap.
                    if (HiddenPoint(t))
                    {
                        if (_time.Count > 0)
                            break;
                        continue;
                    }
                    pos = _obj.TrajectoryPosition(t, false);
                    if (direction < 0)
                    {
                        _time.AddFirst(t);
                        _pos.AddFirst(pos);
                    }
                    else
                    {
                        _time.AddLast(t);
                        _pos.AddLast(pos);
                    }
                }
            }
        }

        private bool RefreshList(bool priority)
        {
            var period = _obj.TrajectoryPeriod(_JD);
            var newScale = Scale();
            var currentOrbit = _obj.TrajectoryOrbit(_JD);
            var parent = _obj.TrajectoryParent;
            bool parentChanged = _orbit.parent != currentOrbit.parent || _parent != parent;
            _orbit = currentOrbit;
            // A full rebuild happens on parent change, a sampling scale change when priority is
            // set, fewer than two points, or the current time outside the stored range.
            if (parentChanged || _scale != newScale && priority || _time.Count < 2 || _JD < _time.First || _JD > _time.Last)
            {
                _pos.Clear();
                _time.Clear();
                _scale = newScale;
                _parent = parent;
                AddTail(-1, pastCount[1]);
                AddTail(1, futureCount[1]);
                SetFromFirstLast(period);
                return true;
            }

            _from = FindJDInList(_JD);
            double timePastBuffer = TimeBack(period, pastPart[1]);
            double timePast = TimeBack(period, pastPart[0]);
            double timeFuture = TimeForward(period, futurePart[0]);
            double timeFutureBuffer = TimeForward(period, futurePart[1]);
            int pastBuffer = _from - pastCount[1];
            int past = _from - pastCount[0];
            int future = _from + futureCount[0];
            int futureBuffer = _from + futureCount[1];

            bool generated = false;
            var first = _time.FirstIndex;
            var last = _time.LastIndex;
            // Points beyond the buffer, by count or by time, are removed from the front; the list
            // is not extended on that side in the same frame.
            if (first < pastBuffer || _time.First < timePastBuffer)
            {
                do
                {
                    _pos.RemoveFirst();
                    _time.RemoveFirst();
                    ++first;
                }
                while (first < pastBuffer || _time.First < timePastBuffer);
            }
            else if (first > past && _time.First > timePast)
            {
                AddTail(-1, pastCount[1]);
                generated = true;
            }
            if (last > futureBuffer || _time.Last > timeFutureBuffer)
            {
                do
                {
                    _pos.RemoveLast();
                    _time.RemoveLast();
                    --last;
                }
                while (last > futureBuffer || _time.Last > timeFutureBuffer);
            }
            else if (last < future && _time[last] < timeFuture)
            {
                AddTail(1, futureCount[1]);
                generated = true;
            }
            _firstVisible = Math.Max(past, FindJDInList(timePast)) + 1;
            _lastVisible = Math.Min(future, FindJDInList(timeFuture));
            return generated;
        }

        /// <summary>
        /// Returns the index of the last point at or before JD, clamped to the ends; 0 on an empty
        /// list.
        /// </summary>
        private int FindJDInList(double JD)
        {
            if (_time.Count == 0)
                return 0;
            if (JD <= _time.First)
                return _time.FirstIndex;
            if (JD >= _time.Last)
                return _time.LastIndex;
            var start = _time.FirstIndex;
            var finish = _time.LastIndex;
            while(finish - start > 1)
            {
                var md = (start + finish) / 2;
                if (JD < _time[md])
                    finish = md;
                else
                    start = md;
            }
            return start;
        }

        /// <summary>
        /// Delete the visual part of a trajectory
        /// </summary>
        public void Destroy()
        {
            if (_line != null)
            {
                _line.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(_line.gameObject);
                _line = null;
            }
            _obj = null;
            _pos = null;
            _from = _firstVisible = _lastVisible = 0;
        }

        /// <summary>
        /// Is the trajectory destroyed?
        /// </summary>
        public bool IsDistroyed
        {
            get
            {
                return _obj == null;
            }
        }

        #region animation

        /// <summary>
        /// Hide trajectory
        /// </summary>
        /// <param name="animated">if true animate fading</param>
        /// <param name="onHide">will be called on finish</param>
        public void Hide(bool animated, Action onHide)
        {
            if (onHide == null)
                alphaAnimation.OnFinish = null;
            else
                alphaAnimation.OnFinish = () => onHide();
            if (animated)
            {
                alphaAnimation.StartAnimation(0f, _line.alpha, Curve.NonLinear, 1f);
            }
            else
            {
                _line.alpha = 0f;
                alphaAnimation.target = alphaAnimation.src = 0f;
                if (alphaAnimation.OnFinish != null)
                    alphaAnimation.OnFinish();
            }
        }

        /// <summary>
        /// Current value of the alpha level of the drawn Trajectory
        /// </summary>
        public float Alpha
        {
            get
            {
                return _line == null ? 0 : _line.alpha;
            }
        }
        #endregion

        /// <summary>
        /// Sets scale of local coordinate
        /// Size of trajectory on scene is a TrajectorySize
        /// Location of a center of trajectory is a TrajectoryFocus(center of coordinates)
        /// </summary>
        public float TransformScale
        {
            set
            {
                if (_line != null)
                    _line.transform.localScale = new Vector3(value, value, value);
            }
        }

        private double ScaleCoef()
        {
            Vector3D trajectoryFocus = _obj.TrajectoryPosition(_JD, true) + _obj.TrajectoryFocus(_JD, _viewer, true);
            // The distance is divided by the scene scale so it is in unscaled trajectory units.
            double distance = (trajectoryFocus - _viewer.Position).magnitude / _line.transform.localScale.x;
            return distance * _viewer.UniversalTan;
        }

        private double Scale()
        {
            double v = ScaleCoef();
            // The scale is rounded to a power of two so small distance changes do not trigger
            // rebuilds; e.g. v = 0.3 gives 1/v + 0.5 = 3.83, so the scale is 4; v = 3 gives 1/4.
            if (v < 1)
                return Mathf.NextPowerOfTwo((int)MathEx.clamp(1 / v + 0.5, 1, 2.6843545600000E+08));
            return 1.0 / Mathf.NextPowerOfTwo((int)MathEx.clamp(v + 0.5, 1, 2.6843545600000E+08));
        }

        /// <summary>
        /// Priority of refreshing. The bigger value means the bigger priority
        /// </summary>
        /// <returns></returns>
        public double PriorityValue()
        {
            // Hidden or zero-scale trajectories get the neutral priority 1.
            if (Alpha == 0 || _line.transform.localScale.x == 0)
                return 1.0;
            double currentScale = 1.0 / ScaleCoef();
            // The ratio is always at least 1: how far the current scale has drifted from the
            // sampling scale in either direction.
            if (_scale > currentScale)
                return _scale / currentScale;
            return currentScale / _scale;
        }

        public bool CanBeCycled()
        {
            // Cycling needs a full period stored, fewer points than the buffer capacity, and a
            // first visible point whose position repeats within 1% of the orbit size one period
            // later.
            if (_time.Count < 2 || _time.Count >= pastCount[1] + futureCount[1])
                return false;
            var period = _obj.TrajectoryPeriod(_JD);
            if (_time.Last - _time.First < period)
                return false;
            if (_firstVisible < _time.FirstIndex || _firstVisible > _time.LastIndex)
                return false;
            return Vector3D.Distance(_pos[_firstVisible], _obj.TrajectoryPosition(_time[_firstVisible] + period, false)) < 
                Math.Min(_obj.TrajectorySize(_time[_firstVisible], false), _obj.TrajectorySize(_time[_firstVisible] + period, false)) * 0.01;
        }

        /// <summary>
        /// Opening reveals the past side in the first 5% of progress, then the future side; e.g.
        /// opened 0.525 reaches halfway from _from to _lastVisible.
        /// </summary>
        private int LastVisible(float opened)
        {
            if (opened == 1f)
                return _lastVisible;
            float leftSideFraction = 0.05f;
            if (opened < leftSideFraction)
                return (int)(_firstVisible + (_from - _firstVisible) * opened / leftSideFraction);
            return (int)(_from + (_lastVisible - _from) * (opened - leftSideFraction) / (1f - leftSideFraction));
        }

        private bool HiddenPoint(double JD)
        {
            var orbit = _obj.TrajectoryOrbit(JD);
            if (orbit == null)
                return true;
            if (orbit.orbitType == SolarOrbit.OrbitType.Stationary)
                return true;
            // Points on another orbit whose parent is a child of the trajectory parent are hidden,
            // since they would be drawn around a different centre.
            if (orbit != _obj.TrajectoryOrbit(_JD) && orbit.parent != null && orbit.parent.Parent(JD) == _obj.TrajectoryParent)
                return true;
            return JD < orbit.bodyMath.MinValidDate || JD > orbit.bodyMath.MaxValidDate;
        }

        /// <summary>
        /// Refresh and move trajectory in one frame if called every time before drawing of a frame
        /// </summary>
        public void Update(bool priority)
        {
            if (alphaAnimation.Processing)
                alphaAnimation.Update(Time.deltaTime);
            if (_obj != null)
            {
                _JD = TimeManager.Instance.JD + _obj.TrajectoryTimeShift;

                int sign = HiddenPoint(_JD) ? -1 : 1;
                // The orbit fades in or out over about one second as the current moment becomes
                // visible or hidden.
                _orbitFade = Mathf.Clamp01(_orbitFade + sign * Time.deltaTime);
            }

            if (_line != null)
            {
                _line.alpha = alphaAnimation.Current * _orbitFade * _viewer.TrajectoryAlpha(_obj);
                bool activeLine = _line.alpha > 0 && _line.transform.localScale.x > 0;
                if (_line.gameObject.activeSelf != activeLine)
                    _line.gameObject.SetActive(activeLine);
            }
            float openness = 1f;
            if (openingAnimation.Processing)
                openness = openingAnimation.Update(Time.deltaTime);
            // Point lists are only refreshed while the line is visible.
            if (_obj == null || _line == null || _line.alpha == 0 || _line.transform.localScale.x == 0)
                return;
            Vector3D trajectoryFocus = _obj.TrajectoryFocus(_JD, _viewer, true);
            Vector3D dotPos = (HiddenPoint(_JD) && _from >= _pos.FirstIndex && _from <= _pos.LastIndex) ? _pos[_from] : _obj.TrajectoryPosition(_JD, false);
            if (RefreshList(priority))
            {
                _line.GenerateMesh(
                    _pos,
                    _from,
                    _firstVisible,
                    LastVisible(openness),
                    dotPos,
                    trajectoryFocus
                );
            }
            else
            {
                _line.RefreshParameters(
                    _from,
                    _firstVisible,
                    LastVisible(openness),
                    dotPos,
                    trajectoryFocus
                    );
            }
            _line.AllowToBeCycled(CanBeCycled());
        }

        public void SetColors(Color lineColor, Color dotColor)
        {
            // Colors are only assigned when they change.
            if (!_line || _line.lineColor == lineColor && _line.dotColor == dotColor)
                return;
            _line.lineColor = lineColor;
            _line.dotColor = dotColor;
        }
    }
}
