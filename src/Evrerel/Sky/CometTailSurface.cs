/*
 * Draws a comet tail as a straight line of points running away from the sun from the body's
 * position, but only while the body is closer to the sun than SolarObject.MaxCometTailDistance.
 * Each Update turns the sun distance into a coma diameter and a tail length with
 * CalculateComaParameters. It then shortens that length for bending, field of view, fade and
 * opacity. Finally it fills tailPath with evenly spaced points and hands them to the tail mesh.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Evrerel.MathLib;


namespace Evrerel.Sky
{
    public class CometTailSurface : SpriteSurface
    {
        const float absMagnitude = 8.5f;
        const float slope = 4.0f;

        public PlainLineMesh tail;

        /// <summary>
        /// Reused every frame: keys 0 to tailSigmentLength - 1 are overwritten each Update, so the
        /// entry count stays at tailSigmentLength.
        /// </summary>
        SortedDictionary<int, Vector3D> tailPath = new SortedDictionary<int, Vector3D>();

        /// <summary>
        /// Scales only the bend correction subtracted from the tail length in Update, not the tail
        /// length itself.
        /// </summary>
        public float scaleDistanceKoef = 1000000.0f;

        /// <summary>
        /// Fraction of MaxCometTailDistance where fading begins: alpha is mapped from 1 at 0.8 ×
        /// max to 0 at max.
        /// </summary>
        public float fadeDistanceKoef = 0.8f;

        /// <summary>
        /// Point count of the tail path; it must be at least 2 because the spacing in Update
        /// divides by tailSigmentLength - 1.
        /// </summary>
        int tailSigmentLength = 8;

        protected override void Update()
        {
            base.Update();

            // Vector from the sun to the body: its length drives visibility and size, and its
            // direction is the tail direction.
            Vector3D spherePosition = baseBody.bodyObject.Position - Objects.sun.position;
            double currentObjectDistance = spherePosition.magnitude;

            bool shouldActivateTail = currentObjectDistance < SolarObject.MaxCometTailDistance;

            // The tail object is only toggled when the wanted state changes.
            if (shouldActivateTail != tail.gameObject.activeSelf)
            {
                tail.gameObject.SetActive(shouldActivateTail);
            }

            if (shouldActivateTail)
            {
                float diameter;
                float tailLength;
                CalculateComaParameters(currentObjectDistance, out diameter, out tailLength);

                // calculation of the coma and tail curvature
                float deviation = Mathf.Max(diameter, 0.025f * tailLength);

                // calculating of the object's shift according to initial tail 'not-curved' length
                // (we need to not change the tail length but forcefully bend the tail)
                float length = tailLength - (deviation * deviation) / (4 * tailLength) * scaleDistanceKoef;

                Vector3D o = baseBody.bodyObject.Position;
                Vector3D d = spherePosition.normalized;

                // Rotation that turns +Z onto d, with the angle from the arccos of their dot
                // product and the axis from their cross product, so rotation1 * forward points
                // away from the sun.
                QuaternionD rotation1 = QuaternionD.AngleAxis(System.Math.Acos(Vector3D.Dot(Vector3D.forward, d)), Vector3D.Cross(Vector3D.forward, d));

                float alpha = MathEx.RemapToRange((float)currentObjectDistance, fadeDistanceKoef * (float)SolarObject.MaxCometTailDistance, (float)SolarObject.MaxCometTailDistance, 1, 0);

                // Factor sin(current FOV) / sin(MaxFOV) is 1 at the widest view and shrinks the
                // tail as the view narrows.
                length *= Mathf.Sin((float)(SkyCoreBase.Viewer.UniversalFieldOfView * Mathf.Deg2Rad)) / Mathf.Sin(SkyCoreBase.Viewer.MaxFOV * Mathf.Deg2Rad);

                length *= alpha * opacity;

                Vector3D rotation_point = rotation1 * Vector3D.forward * length;

                // Points run from the tip (i = 0, o + rotation_point) down to the body (last i,
                // o); with 8 points, i = 3 gives o + rotation_point · 4/7.
                for (int i = 0; i != tailSigmentLength; ++i)
                {
                    tailPath[i] = o + rotation_point * (tailSigmentLength - i - 1) / (tailSigmentLength - 1);
                }

                tail.GenerateMesh(tailPath, 0, tailSigmentLength, o);
            }
        }

        /// <summary>
        /// Turns the scaled distance into a magnitude m = absMagnitude + slope · log10(dist), then
        /// raises 10 to a quadratic in m for both sizes. Each size is damped by factors 1 -
        /// 10^(-k·dist), which are 0 at dist 0 and approach 1 as dist grows.
        /// </summary>
        void CalculateComaParameters(double distance, out float diameter, out float tailLength)
        {
            float dist = (float)(distance * 23481.065876628472);

            float m = absMagnitude + slope * Mathf.Log10(dist);

            float comet_activity_func = Mathf.Pow(10, (-0.0033f * m - 0.07f) * m + 3.25f);

            // Example: dist 0.5 gives 1 - 10^-1 = 0.9.
            float shifter = 1 - Mathf.Pow(10, -2 * dist);

            const float coma_const = 6.684587e-06f;

            diameter = comet_activity_func * shifter * (1 - Mathf.Pow(10, -1 * dist)) * coma_const;

            float tail_length_func = Mathf.Pow(10, (-0.0075f * m - 0.19f) * m + 2.1f);

            const double tail_const = 0.006684587064179629;

            tailLength = (float)(tail_length_func * (1 - Mathf.Pow(10, -4 * dist)) * shifter * tail_const);
        }
    }
}
