using UnityEngine;

namespace Evrerel.Sky
{
    /// <summary>
    /// Flow surface that also receives a ring shadow, drawn with a circle-projection matrix in
    /// local space.
    /// </summary>
    public class FlowRingSurface : FlowSurface
    {
        public Texture2D shadowTexture;
        public float maxRingRadius = 40;
        public float minRingRadius = 20;

        protected override void UpdateMaterial()
        {
            EnableKeyword("RINGSHADOW_ON");
            base.UpdateMaterial();

            Material m = meshRenderer.sharedMaterial;

            // Both radii follow the body's current radius scale, so the shadow matches the
            // displayed size.
            float ringR = minRingRadius * baseBody.bodyObject.CurrentRadiusScale;
            float ringExtent = maxRingRadius * baseBody.bodyObject.CurrentRadiusScale;
            Matrix4x4 shadowMatrix = CalculateCircleShadowMatrix(ringExtent, Vector3.zero, Vector3.up,
                transform.InverseTransformPoint((Vector3)baseBody.bodyObject.LightPosition), Vector3.zero, 1f / (float)baseBody.bodyObject.SurfaceRadius);
            m.SetMatrix("shadowMatrix", shadowMatrix);
            
            // For example, radii 20 and 40 give a border of 0.5 and a zScale of 2.
            float shadowBorder = ringR / ringExtent;
            float zScale = Helper.Reciprocal(1f - shadowBorder);
            //values are: relative(to max disk) ring out diameter, scale of the disk in the virt. plane, distance from center
            Vector3 shadowValues = new Vector3(shadowBorder, zScale, 1f + ringExtent);
            m.SetVector("shadowValues", shadowValues);

            m.SetTexture("shadowTexture", shadowTexture);
        }

        //http://wiki.unity3d.com/index.php/Shadows
        public static Quaternion Quaternion_LookRotation(Vector3 dir)
        {
            // A zero vector would be invalid for LookRotation, so identity is returned in that
            // case.
            if (dir.magnitude > 0)
            {
                return Quaternion.LookRotation(dir);
            }

            return Quaternion.identity;
        }

        //http://wiki.unity3d.com/index.php/Shadows
        //occluder - source of the shadow, receiver - body that renders shadow, light source - the giver of future shadow
        //https://habr.com/post/322218/
        public static Matrix4x4 CalculateCircleShadowMatrix(float occluderRadius, Vector3 occluderPosition,
             Vector3 occluderUp, 
             Vector3 lightSourcePosition, Vector3 receiverPosition, float uniformScale)
        {
            //get direction to planet from ring
            Quaternion lightDir2Occluder = Quaternion_LookRotation(lightSourcePosition - occluderPosition);
            //make local normal of the plane
            Vector3 occluderNormal = Quaternion.Inverse(lightDir2Occluder) * occluderUp;
            //angle between normal and vector to light
            float dot = Vector3.Dot(occluderNormal, -Vector3.forward);
            //shrink/stretch occluder local scaled Z-vector
            Vector3 scaler = new Vector3(occluderRadius, occluderRadius * dot, 1);

            //z-distorted vector to change sign if ring normal=light vector 
            //(not necessary if culling is disabled in material)
            lightDir2Occluder *= Quaternion.Euler(0, 0, -Mathf.Atan2(occluderNormal.x, occluderNormal.y) * Mathf.Rad2Deg);
            //map receiver planet space and pre-calculate
            Matrix4x4 ringInv = Matrix4x4.TRS(receiverPosition, lightDir2Occluder, scaler * uniformScale);
            // The inverse maps receiver points into the occluder's unit-disc space as seen from
            // the light.
            ringInv = ringInv.inverse;
            return ringInv;
        }
    }
}
