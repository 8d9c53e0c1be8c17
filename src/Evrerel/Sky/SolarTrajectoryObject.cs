/*
 * Adapts a SolarObject to ITrajectoryObject. It answers orbit, position, focus, period, size and
 * clipping queries for its trajectory. Positions are moved from the body's own parent into the
 * frame of TrajectoryParent, which is either a user-set parent or the body's current parent.
 * Period and reference-object lookups are cached per JD. Setting TrajectoryParent clears those
 * caches.
 */
using System;
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky
{
    public class SolarTrajectoryObject : ITrajectoryObject
    {
        private BaseSolarObject userParent;
        private BaseSolarObject lastBSOValue;
        private double lastBSOJD;
        private double lastPeriodValue;
        private double lastPeriodJD;

        public SolarTrajectoryObject(SolarObject solar)
        {
            this.solar = solar;
        }

        #region ITrajectoryObject implementation

        public SolarObject solar
        {
            get;
            private set;
        }

        public SolarOrbit TrajectoryOrbit(double JD)
        {
            return solar.baseObject.OrbitByJD(JD);
        }

        public Vector3D TrajectoryPosition(double JD, bool scaled)
        {
            var trajectoryPos = solar.baseObject.GetEclipticPosition(JD);
            if (scaled)
            {
                trajectoryPos = trajectoryPos * (solar.baseObject.OrbitLocalMultiplier * solar.baseObject.OrbitGlobalMultiplier);
            }
            var objectParent = solar.baseObject.Parent(JD);
            var trajectoryParent = TrajectoryParent;
            // The ecliptic position is relative to the body's own parent at JD. When that differs
            // from the trajectory parent, the position is moved through heliocentric coordinates:
            // the own parent's position is added and the trajectory parent's is subtracted. A null
            // trajectory parent leaves the position heliocentric.
            if (objectParent != trajectoryParent)
            {
                if (objectParent != null)
                {
                    trajectoryPos += objectParent.GetHeliocentricEclipticPosition(JD, scaled);
                }
                if (trajectoryParent != null)
                {
                    trajectoryPos -= trajectoryParent.GetHeliocentricEclipticPosition(JD, scaled);
                }
            }
            return trajectoryPos;
        }

        public Vector3D TrajectoryFocus(double JD, IViewer viewer, bool scaled)
        {
            Vector3D zero = viewer.ZeroPoint;
            // In scaled mode a tracked solar object replaces the viewer's zero point, taken at the
            // current time rather than at JD.
            if (scaled)
            {
                var t = viewer.TrackedObject as SolarObject;
                if (t != null)
                {
                    zero = t.baseObject.GetHeliocentricEclipticPosition(TimeManager.Instance.JD, true);
                }
            }
            // Focus is the trajectory parent's heliocentric position relative to that zero point.
            var trajectoryFocus = -zero;
            var trajectoryParent = TrajectoryParent;
            if (trajectoryParent != null)
            {
                trajectoryFocus = trajectoryFocus + trajectoryParent.GetHeliocentricEclipticPosition(JD, scaled);
            }

            return trajectoryFocus;
        }

        private BaseSolarObject ReferenceObject(double JD)
        {
            // Ordinary bodies with no user parent, and all satellites, use their own orbit for
            // period and size.
            if (solar.type != SkyObjectType.Mission && solar.type != SkyObjectType.Satellite && userParent == null)
                return solar.baseObject;
            if (solar.type == SkyObjectType.Satellite)
                return solar.baseObject;
            if (JD == lastBSOJD)
                return lastBSOValue;
            BaseSolarObject value = solar.baseObject;
            BaseSolarObject trajectoryParent = TrajectoryParent;
            // Otherwise the parent chain is climbed to the ancestor whose parent is the trajectory
            // parent, null, or the sun. For example, a mission around the Moon drawn against the
            // Earth yields the Moon, so the Moon's orbit sets period and size.
            while(true)
            {
                BaseSolarObject p = value.Parent(JD);
                if (p == trajectoryParent || p == null || p == Objects.sun.baseObject)
                    break;
                value = p;
            }
            lastBSOJD = JD;
            lastBSOValue = value;
            return lastBSOValue;
        }

        public double TrajectoryPeriod(double JD)
        {
            // A single orbit with no user parent skips the reference lookup and cache; every path
            // caps the period at Trajectory.MaxPeriod.
            if (solar.baseObject.orbits.Count == 1 && userParent == null)
                return Math.Min(solar.baseObject.orbits[0].orbit.OrbitPeriod(JD), Trajectory.MaxPeriod);
            if (JD == lastPeriodJD)
                return lastPeriodValue;
            BaseSolarObject refObj = ReferenceObject(JD);
            lastPeriodJD = JD;
            lastPeriodValue = Math.Min(refObj.Period(JD), Trajectory.MaxPeriod);
            return lastPeriodValue;
        }

        public double TrajectorySize(double JD, bool scaled)
        {
            BaseSolarObject refObj = ReferenceObject(JD);
            if (scaled)
                return Math.Min(refObj.OrbitSize(JD) * refObj.OrbitLocalMultiplier * refObj.OrbitGlobalMultiplier, Trajectory.MaxSize);
            return Math.Min(refObj.OrbitSize(JD), Trajectory.MaxSize);
        }

        public double TrajectoryObjectSize(bool scaled)
        {
            if (scaled)
                return solar.SurfaceRadiusAtMaximalZoom * solar.currentRadiusScale;
            return solar.SurfaceRadiusAtMaximalZoom;
        }

        public virtual double TrajectoryTimeShift
        {
            get { return 0.0; }
        }

        public BaseSolarObject TrajectoryParent
        {
            get
            {
                // The default parent is taken at the current time, not at any JD passed to the
                // other members.
                if (userParent == null)
                    return solar.baseObject.Parent(TimeManager.Instance.JD);
                return userParent;
            }
            set
            {
                userParent = value;
                // NaN never compares equal, so the next JD check in ReferenceObject and
                // TrajectoryPeriod misses and both recompute for the new parent.
                lastBSOJD = double.NaN;
                lastPeriodJD = double.NaN;
            }
        }

        public void TrajectoryLocalNearFar(Vector3D objectPos, double JD, IViewer viewer, ref double near, ref double farmnear)
        {
            // In these cases the body's own near/far range is used instead of one fitted to the
            // trajectory.
            if (InfoState.infoFade < 0.5 || SkyCoreBase.ProjectionHighQuality || solar.type == SkyObjectType.Mission || solar.IsMoon || solar.tag == "Moon")
            {
                solar.GetLocalNearFar(JD, viewer, out near, out farmnear, true);
                return;
            }
            Vector3D trPos = TrajectoryFocus(JD, viewer, false);
            double objectDistance = Vector3D.Distance(objectPos, viewer.Position);
            double trDistance = Vector3D.Distance(trPos, viewer.Position);
            double size = TrajectorySize(JD, false);
            // Near is 1% of the object distance, bounded below by the gap to the trajectory's
            // bounding sphere, or by viewer.Near when the viewer is inside it, and bounded above
            // by 50.
            near = MathEx.clamp(objectDistance * 0.01, trDistance > size ? trDistance - size : viewer.Near, 50.0);
            // The range reaches the far side of the trajectory sphere, but never beyond the
            // viewer's own far − near span.
            farmnear = Math.Min(viewer.FarMNear, trDistance + size - near);
        }
        #endregion
    }
}
