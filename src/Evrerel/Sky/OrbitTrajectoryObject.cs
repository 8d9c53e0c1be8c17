/*
 * Adapts a cached orbit to the trajectory interface. Positions come from the cache for the given
 * JD, and the period and size are capped at Trajectory.MaxPeriod and Trajectory.MaxSize. Every
 * scaled flag is ignored. The orbit object returns null, and the focus and time shift are zero.
 * The parent is always Earth's base object, and its setter discards the value. GetLocalNearFar
 * derives a near distance and a depth span around the object for the viewer.
 */
namespace Evrerel.Sky
{
  using System;
  using Astronomy;
  using MathLib;
  using StarMesh;
  using UnityEngine;

  public class OrbitTrajectoryObject : ITrajectoryObject
  {
    Astronomy.OrbitCache orbit = null;
    double objectRadius = 0;

    public OrbitTrajectoryObject(Astronomy.OrbitCache orbit, double objectRadius)
    {
      this.orbit = orbit;
      this.objectRadius = objectRadius;
    }
    public SolarOrbit TrajectoryOrbit(double JD)
    {
      return null;
    }
    public Vector3D TrajectoryPosition(double JD, bool scaled)
    {
      return orbit.GetPositionFromCache(JD);
    }
    public Vector3D TrajectoryFocus(double JD, IViewer viewer, bool scaled)
    {
      return Vector3D.zero;
    }
    public double TrajectoryPeriod(double JD)
    {
      return Math.Min(orbit.OrbitPeriod(JD), Trajectory.MaxPeriod);
    }
    public double TrajectorySize(double JD, bool scaled)
    {
      return Math.Min(orbit.OrbitSize(JD), Trajectory.MaxSize);
    }
    public double TrajectoryObjectSize(bool scaled)
    {
      return objectRadius;
    }
    public double TrajectoryTimeShift
    {
      get { return 0; }
    }
    public BaseSolarObject TrajectoryParent
    {
      get
      {
        return Objects.earth.baseObject;
      }
      // Assigning a parent has no effect; the getter keeps returning Earth.
      set
      {}
    }
    public static void GetLocalNearFar(Vector3D objectPos, IViewer viewer, double space, ref double near, ref double farmnear)
    {
      // near is d * UniversalCos - space, but never less than viewer.Near, and farmnear spans from
      // near to d + space. For example, d = 100, UniversalCos 1, space 10 and Near 1 give near 90
      // and farmnear 20.
      double d = Vector3D.Distance(objectPos, viewer.Position);
      near = Math.Max(viewer.Near, d * viewer.UniversalCos - space);
      farmnear = d + space - near;
    }
    public void TrajectoryLocalNearFar(Vector3D objectPos, double JD, IViewer viewer, ref double near, ref double farmnear)
    {
      // The margin around the object is half the capped orbit size.
      GetLocalNearFar(objectPos, viewer, 0.5 * TrajectorySize(JD, false), ref near, ref farmnear);
    }
  }
}
