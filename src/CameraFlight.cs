/*
 * Queues camera flights between sky objects and exposes the camera's position, distance and
 * rotations, interpolated along the flight at the head of the queue. Each FlightData leg holds
 * getters that read their start values from the live camera on first call and then keep them, so a
 * leg starts from wherever the previous leg left the camera. Start runs the head leg on an
 * AnimatedFloat and Update advances it. When the animation finishes, the head is removed, and the
 * next leg starts either at once, if its time is zero, or on a later Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using Evrerel.MathLib;
using UnityEngine;

public class CameraFlight
{
    const double RubberStepDistance = 0.2;
    const double RubberStepRotation = 0.05;

    public Action flightUpdated;
    double rotatedAngle;

    AnimatedFloat _flightAnimation = new AnimatedFloat();

    List<FlightData> flights = new List<FlightData>();

    public CameraFlight()
    {
    }

    /// <summary>
    /// Callers must only read this while a leg is queued, because currentFlight is null otherwise.
    /// </summary>
    public Vector3D LookPoint
    {
        get
        {
            double t = _flightAnimation.Current;

            // Smoothstep easing 3t²−2t³ gives slow ends and a faster middle: t=0.25 becomes
            // 0.15625, while 0.5 stays 0.5.
            t = 3f * t * t - 2f * t * t * t;

            return currentFlight.PointB() * t + currentFlight.PointA() * (1.0 - t);
        }
    }

    public double LookDistance
    {
        get
        {
            double t = _flightAnimation.Current;

            t = 3f * t * t - 2f * t * t * t;

            return currentFlight.DistanceB() * t + currentFlight.DistanceA() * (1.0 - t);
        }
    }

    public QuaternionD LookRotation
    {
        get
        {
            // Rotation interpolates on the raw animation value, unlike point and distance, which
            // use the eased value.
            return QuaternionD.Slerp(currentFlight.RotationA(), currentFlight.RotationB(), _flightAnimation.Current);
        }
    }

    public QuaternionD LookExtRotation
    {
        get
        {
            var r = QuaternionD.Slerp(currentFlight.ExtRotationA(), currentFlight.ExtRotationB(), _flightAnimation.Current);


            return r;
        }
    }

    private FlightData currentFlight
    {
        get
        {
            if (flights.Count > 0)
            {
                return flights[0];
            }
            return null;
        }
    }

    /// <summary>
    /// Before clearing, InfoState is set as if the whole route had finished: the first leg's origin
    /// becomes the previous object and the last leg's target becomes the current one.
    /// </summary>
    public void StopAnimation()
    {
        if (flights.Count > 0)
        {
            InfoState.prevSkyObject = flights[0].A;
            InfoState.skyObject = flights[flights.Count - 1].B;
        }
        flights.Clear();
        _flightAnimation.StopAnimation();
        nextAnimation = false;
    }

    /// <summary>
    /// Queues one to three legs. With no previous object it queues two 5-second legs: first out to
    /// 5000 (orrery) or 5E6 to a fixed tilted view, then to targetDistance at another fixed
    /// orientation. Leaving a star first adds a short zoom on it to distance 1. Arriving at a star
    /// flies in at distance 1, then a short leg on the star moves out to targetDistance.
    /// </summary>
    public void SetAnimation(SkyObject prevObject, SkyObject obj, double targetDistance, GetRotation getTargetQuaternion, float time = 3)
    {
        if (prevObject == null)
        {
            time = 5f;
            SetAnimationSimple(prevObject, obj, States.isOrreryMode ? 5000 : 5E6, () => QuaternionD.AngleAxis(Math.PI / 18, Vector3D.right) * QuaternionD.AngleAxis(0, Vector3D.up), time);
            SetAnimationSimple(prevObject, obj, targetDistance, () => QuaternionD.AngleAxis(-Math.PI / 2, Vector3D.up) * QuaternionD.AngleAxis(Math.PI / 4, Vector3D.right), time);
        }
        else
        {
            if (prevObject != null && prevObject.type == SkyObjectType.Star)
            {
                var p = obj.GetParent(TimeManager.Instance.JD);
                Debug.Log($"Obj = {obj.Title}, Obj.Parent = {(p != null ? p.Title : "null")}, Prev = {prevObject.Title}");
                SetAnimationSimple(prevObject, prevObject, 1.0, null, 0.5f);
            }
            if (obj != null && obj.type == SkyObjectType.Star)
            {
                SetAnimationSimple(prevObject, obj, 1.0, getTargetQuaternion, time);
                SetAnimationSimple(obj, obj, targetDistance, null, 0.5f);
            }
            else
            {
                SetAnimationSimple(prevObject, obj, targetDistance, getTargetQuaternion, time);
            }
        }
    }

    /// <summary>
    /// Applies to the last queued leg only, so call it after SetAnimation has queued at least one
    /// leg.
    /// </summary>
    public void SetAnimationEndAction(Action action)
    {
        Debug.Log("CameraFlight.SetAnimationEndAction");
        flights[flights.Count - 1].OnFlightOver = action;
    }

    public void SetFinalExtRotation(QuaternionD extTarget)
    {
        flights[flights.Count - 1].endExtQuaternion = extTarget;
    }

    public QuaternionD LastRotation
    {
        get
        {
            return flights[flights.Count - 1].RotationB();
        }
    }

    /// <summary>
    /// Builds one leg from getters. Their captured values fill on first call, which happens at
    /// Start through FlightTime or on the first Look read.
    /// </summary>
    void SetAnimationSimple(SkyObject prevObject, SkyObject obj, double targetDistance, GetRotation getTargetQuaternion, float time)
    {
        FlightData fd = new FlightData();
        fd.A = prevObject;
        fd.B = obj;
        // A null origin starts the leg at the target's own position, so only distance and rotation
        // change.
        fd.PointA = () => prevObject != null ? prevObject.position : obj.position;
        fd.PointB = () => obj.position;

        fd.DistanceA = () =>
        {
            if (!fd.startDistance.HasValue)
            {
                fd.startDistance = SkyCore.skyViewer.cameraManager.CameraDistance;
            }
            return fd.startDistance.Value;
        };
        fd.DistanceB = () =>
        {
            return targetDistance;
        };

        fd.RotationA = () =>
        {
            if (!fd.startQuaternion.HasValue)
            {
                fd.startQuaternion = SkyCore.skyViewer.Rotation;
            }
            return fd.startQuaternion.Value;
        };

        if (getTargetQuaternion != null)
        {
            fd.RotationB = getTargetQuaternion;
        }
        else
        {
            fd.RotationB = () =>
            {
                if (!fd.endQuaternion.HasValue)
                {
                    // On a leg that moves away the current rotation is kept. Otherwise the camera
                    // turns to face the object from the viewer's position, keeping the viewer's up
                    // vector.
                    if (fd.DistanceB() > fd.DistanceA())
                    {
                        fd.endQuaternion = SkyCore.skyViewer.Rotation;
                    }
                    else
                    {
                        var pos = SkyCoreBase.Viewer.Position;
                        var w = (obj.position - pos).normalized;
                        var q = QuaternionD.LookRotation(w, SkyCore.skyViewer.Up);
                        fd.endQuaternion = q;
                    }
                }
                return fd.endQuaternion.Value;
            };
        }

        fd.ExtRotationA = () =>
        {
            if (!fd.startExtQuaternion.HasValue)
            {
                fd.startExtQuaternion = SkyCore.skyViewer.ExtRotation;
            }
            return fd.startExtQuaternion.Value;
        };

        // Ends at identity unless SetFinalExtRotation has filled endExtQuaternion before this
        // first runs.
        fd.ExtRotationB = () =>
        {
            if (!fd.endExtQuaternion.HasValue)
            {
                fd.endExtQuaternion = QuaternionD.identity;
            }
            return fd.endExtQuaternion.Value;
        };

        // With NoAnimation, initialTime is 0, and the clamp below forces every leg's time to 0.
        fd.initialTime = (SkyCore.skyViewer.cameraManager.NoAnimation ? 0 : time);
        fd.FlightTime = () =>
        {
            if (!fd.time.HasValue)
            {
                // On a leg that stays on one object, the time is the largest of: the
                // outer-rotation angle term scaled by 10, the rotation angle term, and log2 of the
                // distance ratio, clamped to [0, initialTime]. Example: a rotation angle of π/2
                // gives 1, a distance change of 1→8 gives 3, and no outer rotation gives 0. The
                // largest, 3, clamps to 0.5.
                if (fd.A == fd.B)
                {
                    var extangle = QuaternionD.Angle(fd.ExtRotationA(), fd.ExtRotationB());
                    var extTime = Math.Abs(2.0 * extangle / Math.PI) * 10;

                    var angle = QuaternionD.Angle(fd.RotationA(), fd.RotationB());
                    var t = Math.Abs(2.0 * angle / Math.PI);
                    var x = fd.DistanceB() / fd.DistanceA();
                    // Inverting makes zooming in and out by the same factor take the same time.
                    if (x < 1)
                    {
                        x = 1 / x;
                    }
                    var z = Math.Log(x, 2);
                    fd.time = (float)MathEx.clamp(Math.Max(Math.Max(extTime, t), z), 0, fd.initialTime);
                }
                else
                {
                    fd.time = fd.initialTime;
                }
            }
            return fd.time.Value;
        };

        flights.Add(fd);
    }

    /// <summary>
    /// Set by the animation's OnFinish callback and consumed in Update, so the finished leg is
    /// removed outside the callback.
    /// </summary>
    bool nextAnimation = false;

    /// <summary>
    /// Requires a queued head leg. OnFinish is reassigned on every start, and the finished leg's
    /// OnFlightOver runs before the head is dropped.
    /// </summary>
    public void Start()
    {
        _flightAnimation.OnFinish = () =>
        {
            if (currentFlight != null && currentFlight.OnFlightOver != null)
            {
                currentFlight.OnFlightOver();
            }
            nextAnimation = true;
        };

        InfoState.prevSkyObject = currentFlight.A;
        InfoState.skyObject = currentFlight.B;
        _flightAnimation.StartAnimation(1, 0, Curve.NonLinear, currentFlight.FlightTime());
        Objects.Instance.ResetGlobalMultiplier(States.isOrreryMode);
    }

    public float Progress
    {
        get
        {
            return _flightAnimation.Progress;
        }
    }

    public void Update()
    {
        // A loop, not an if: when a zero-time leg is started here and its animation finishes at
        // once and sets nextAnimation again, the next leg is removed in the same frame.
        while (nextAnimation)
        {
            nextAnimation = false;
            if (flightUpdated != null)
            {
                flightUpdated();
            }
            flights.RemoveAt(0);
            // Legs with a nonzero time are not started here but by the idle branch below on this
            // or a later call.
            if (flights.Count > 0 && flights[0].FlightTime() == 0)
            {
                Start();
            }
        }
        if (_flightAnimation.Processing)
        {
            _flightAnimation.Update(Time.deltaTime);
            foreach (var so in Objects.Instance.solarObjects)
            {
                // In orrery mode each body's global multiplier follows the flight's 0→1 value to
                // its orrery scale; real mode keeps the real one, as Start set it.
                so.UpdateGlobalMultiplier(States.isOrreryMode ? _flightAnimation.Current : 0);
            }
        }
        else if (flights.Count > 0)
        {
            // The animation is idle but legs remain: the first call after SetAnimation starts the
            // first leg.
            Start();
        }
    }

    public bool IsFlying
    {
        get
        {
            // Counts as flying while more legs are queued, or while a lone zero-time leg still
            // waits for Start, even if no animation is running.
            return _flightAnimation.Processing || flights.Count > 1 || (flights.Count == 1 && flights[0].FlightTime() == 0);
        }
    }

    public SkyObject ToObject
    {
        get
        {
            // Reports a target only on legs that approach or hold distance. On a leg with equal
            // distances, both ToObject and FromObject return an object. Reading DistanceA here can
            // fill the leg's start distance early.
            if (IsFlying && flights[0].DistanceA() >= flights[0].DistanceB())
            {
                return flights[0].B;
            }
            return null;
        }
    }

    public SkyObject FromObject
    {
        get
        {
            if (IsFlying && flights[0].DistanceA() <= flights[0].DistanceB())
            {
                return flights[0].A;
            }
            return null;
        }
    }

    private delegate double GetDistance();
    private delegate Vector3D GetPoint();
    public delegate QuaternionD GetRotation();
    private delegate float GetTime();

    /// <summary>
    /// One leg of a route. The delegates give start (A) and end (B) values, and the nullable fields
    /// cache them on first read.
    /// </summary>
    class FlightData
    {
        public GetPoint PointA;
        public GetPoint PointB;
        public GetDistance DistanceA;
        public GetDistance DistanceB;
        public GetRotation RotationA;
        public GetRotation RotationB;
        public GetRotation ExtRotationA;
        public GetRotation ExtRotationB;
        public GetTime FlightTime;

        public float initialTime;
        public float? time;
        public double? startDistance, endDistance;
        public QuaternionD? startQuaternion, endQuaternion;
        public QuaternionD? startExtQuaternion, endExtQuaternion;
        public SkyObject A, B;

        public Action OnFlightOver;
    }
}
