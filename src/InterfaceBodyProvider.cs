/*
 * Feeds body renderers through IBodyProvider from plain fields its owner sets. Position is the
 * local transform position, and all radius and size getters return the one radius field.
 */
using Evrerel.MathLib;
using UnityEngine;

public class InterfaceBodyProvider : MonoBehaviour, IBodyProvider 
{
    public Vector3 lightPosition 	= Vector3.one;
    public Quaternion rotation		= Quaternion.identity;
    public float radius				= 100;
	public int lod					= 1;

    public Vector3D Position 		{ get { return transform.localPosition; } }
    public QuaternionD Rotation     { get { return rotation; } }

    public Vector3D LightPosition   { get { return lightPosition; } }

    public Vector3D LightDirection 
	{
		get 
		{
			// The light direction points from the body's local position toward lightPosition,
			// normalized.
			Vector3D dir = LightPosition - Position;
			return dir.normalized;
		}
    }

    public float PixelSize          { get { return radius; } }
    public double SurfaceRadius     { get { return radius; } }
    public double Radius            { get { return radius; } }

    public float CurrentRadiusScale { get { return radius/9; } }
    public bool UseFakeDistance     { get { return false; } }
	
	public virtual int LODNumber()
	{
		return lod;
	}

	public void CalculateMatrix(ref Matrix4x4 mvp1, Transform transform)
	{
	}
}
