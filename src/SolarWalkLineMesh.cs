/*
 * A trajectory line that records the time and position it was built at, shifts itself while
 * scaled, and tells its material when the visible part should be drawn as a closed cycle.
 */
using UnityEngine;
using Evrerel.Sky;
using Evrerel.MathLib;

public class SolarWalkLineMesh : LineMesh
{
    double _genMeshJD;
    Vector3D _genMeshCurrent;
    bool canBeCycled;

    public override void GenerateMesh(IndexedDeque<Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current, Vector3D trajectoryShift)
    {
        // Recorded so RefreshParameters can measure how far the trajectory has moved since this
        // mesh was built.
        _genMeshJD = TimeManager.Instance.JD;
        _genMeshCurrent = current;

        GenerateBaseMesh(pos, from, firstVisible, lastVisible, current, trajectoryShift);
    }

    public override void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift)
    {
        // Only while scaled: the offset from the stored current position to the trajectory
        // position at build time is added to the shift.
        Vector3D d = 1 != transform.localScale.x ? trajectoryObject.TrajectoryPosition(_genMeshJD, true) - _genMeshCurrent : Vector3D.zero;

        base.RefreshParameters(from, firstVisible, lastVisible, current, shift + d);

        bool fromToMiddleMarked = false;
        if (null != vertices && canBeCycled)
        { 
            // Four vertices per point, so point k starts at 4 × (k − firstVertexIndex);
            // out-of-range results leave the endpoints unmarked.
            int fromToMiddle = 4 * (firstVisible - firstVertexIndex);
            int middleToEnd = 4 * (lastVisible - firstVertexIndex);
            if (fromToMiddle >= 0 && fromToMiddle < vertices.Length && middleToEnd >= 0 && middleToEnd < vertices.Length)
            { 
                meshRenderer.material.SetVector("_FirstPoint", vertices[fromToMiddle]);
                meshRenderer.material.SetVector("_LastPoint", vertices[middleToEnd]);
                fromToMiddleMarked = true;
            }
        }
        
        // Doubled stable speed makes result "cycled"
        bool classicCycle = System.Math.Abs(TimeManager.Instance.JDspeed) > 2 * trajectoryObject.TrajectoryPeriod(TimeManager.Instance.JD);
        // 1 only when cycling is allowed, |JDspeed| exceeds twice the trajectory period, and both
        // endpoints were found.
        meshRenderer.material.SetInt("_Cycle", (!canBeCycled) || (!classicCycle) || !fromToMiddleMarked ? 0 : 1);
    }

    public override void AllowToBeCycled(bool value)
    { 
        canBeCycled = value;
    }
}
