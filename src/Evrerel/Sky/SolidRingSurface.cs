/*
 * Casts a ring's shadow onto its body. The shader receives a matrix that maps points into a frame
 * where the ring's outer circle, seen from the light, becomes the unit circle. It also receives
 * the inner-to-outer radius ratio and a shadow texture.
 */
using UnityEngine;

namespace Evrerel.Sky
{
    public class SolidRingSurface : SolidSurface
    {

        public Texture2D shadowTexture;
        public float maxRingRadius = 40.0f;
        public float minRingRadius = 20.0f;


        protected override void UpdateMaterial()
        {
            // Enabled before base.UpdateMaterial, because that call writes the keyword sets to the
            // material.
            EnableKeyword("RINGSHADOW_ON");

            base.UpdateMaterial();

            Material material = meshRenderer.sharedMaterial;
            float rMin = minRingRadius * baseBody.bodyObject.CurrentRadiusScale;
            float rMax = maxRingRadius * baseBody.bodyObject.CurrentRadiusScale;
            Matrix4x4 m = CalculateCircleShadowMatrix(rMax, Vector3.zero, Vector3.up,
                transform.InverseTransformPoint(baseBody.bodyObject.LightPosition), Vector3.zero, 1.0f / (float)baseBody.bodyObject.SurfaceRadius);

            material.SetMatrix("shadowMatrix", m);
            // With the default radii of 20 and 40, p is 0.5 and p4 is 2.
            float p = rMin / rMax;
            float p4 = Helper.Reciprocal(1 - p);

            Vector3 shadowValues = new Vector3(p, p4, 1 + rMax);


            material.SetVector("shadowValues", shadowValues);
            material.SetTexture("shadowTexture", shadowTexture);

        }





        public static Quaternion Quaternion_LookRotation(Vector3 dir)
        {
            // A zero direction has no defined look rotation, so identity is used instead.
            if (dir.magnitude > 0)
            {
                return Quaternion.LookRotation(dir);
            }
            else
            {
                return Quaternion.identity;
            }
        }


        public static Matrix4x4 CalculateCircleShadowMatrix(float occluderRadius, Vector3 occluderPosition, Vector3 occluderUp, Vector3 lightSourcePosition, Vector3 receiverPosition, float uniformScale)
        {
            Quaternion occluderRotation = Quaternion_LookRotation(lightSourcePosition - occluderPosition);
            Vector3 localOccluderUp = Quaternion.Inverse(occluderRotation) * occluderUp;
            float z = Vector3.Dot(localOccluderUp, -Vector3.forward);
            Vector3 scale = new Vector3(occluderRadius, occluderRadius * z, 1);

            Matrix4x4 m = Matrix4x4.identity;
            // Rolls the light-facing frame so the ring's up axis lies along local Y, the axis that
            // the foreshortening factor z scales.
            occluderRotation *= Quaternion.Euler(0, 0, -Mathf.Atan2(localOccluderUp.x, localOccluderUp.y) * Mathf.Rad2Deg);

            m *= Matrix4x4Extensions.Translation(receiverPosition);
            m *= Matrix4x4Extensions.Rotation(occluderRotation);
            m *= Matrix4x4Extensions.Scaling(scale * uniformScale);
            // The matrix is built as translate, rotate, scale and then inverted. The result moves
            // points relative to the receiver, rotates them into the light-facing frame and
            // divides by the scaled radii.
            m = m.inverse;
            return m;
        }
    }
}
