/*
 * Drives the sky's star meshes and the two star slots used for selection. Start caches each
 * buffer's vertex and uv2 arrays and empties both slots. Update keeps the meshes at the viewer's
 * zero point and scales star parameters with distance. Each star is four consecutive vertices in
 * one buffer, located through bufferMap. UpdateSelectedStar zeroes the newly selected star's quad
 * in its mesh and restores the star that loses its slot, so a star drawn as a separate
 * StarGameObject is not drawn twice.
 */
using System;
using Evrerel.Sky;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
    public class SolarWalkStarsScript : StarsScript
    {
        public StarGameObject selectedStar;
        public StarGameObject prevSelectedStar;
        private Vector3[][] vertices;
        private Vector2[][] uv2s;
        public GameObject starMeshObjects;
        private int unhideBuffer = -1;
        private int unhideIndex;
        private int hideBuffer = -1;
        private int hideIndex;
        private Vector2[] unhideUV2;
        private Vector2[] hideUV2;

        /// <summary>
        /// Corner directions of a star quad; scaled by a radius, they become the uv2 offsets of its
        /// four vertices.
        /// </summary>
        private Vector2[] normalsTemplate = new Vector2[]
        {
            new Vector3(-1.0f, -1.0f),
            new Vector3(-1.0f, +1.0f),
            new Vector3(+1.0f, -1.0f),
            new Vector3(+1.0f, +1.0f)
        };

        public SolarWalkStarsScript()
        {
        }
        protected override void Start()
        {
            base.Start();
            vertices = new Vector3[stars.Length][];
            uv2s = new Vector2[stars.Length][];
            for (int i = 0; i != stars.Length; ++i)
            {
                vertices[i] = starMeshes[i].vertices;
                uv2s[i] = starMeshes[i].uv2;
            }
            SetStarParameters(1.0f, 0);

            selectedStar.Init(null);
            prevSelectedStar.Init(null);
        }

        protected override void Update()
        {
            IViewer viewerObject = SkyCoreBase.Viewer;

            // Offsets the meshes by the negated zero point, matching how UpdateStarsPositions
            // expresses selected stars relative to that point.
            starMeshObjects.transform.localPosition = -(Vector3)viewerObject.ZeroPoint;

            selectedStar.UpdateVisibility();
            prevSelectedStar.UpdateVisibility();

            double r = (viewerObject.Position + viewerObject.ZeroPoint).magnitude;
            const double ToMagnitude = 704431.9762988542;
            double tan = ToMagnitude / r / viewerObject.UniversalTan;
            // The mapping is continuous at 0.0002. Above it, a line falls from 1 there to 0 at tan
            // 0.8; below it, u grows as sqrt(0.0002 / tan). For tan 0.4, u is about 0.5 and f
            // about 0.75. For tan 0.00002, u is about 3.16, clamped to 3, so f is 2. A tan above
            // 0.8 gives a negative u, clamped to 0, so f never drops below 0.5.
            double u = tan > 0.0002 ? (0.8 - tan) / (0.8 - 0.0002) : Math.Sqrt(0.0002 / tan);
            double mag = MathEx.clamp(u, 0.0, 3.0);

            float f = (float)(0.5 + 0.5 * mag);
            SetStarParameters(f, 0);
            UpdateGraphs((float)mag);
            BaseUpdate();
        }

        protected override void SetAdditionalParams(StarMesh who)
        {
            who.meshRenderer.material.SetVector("_CameraPos", (Vector3)(SkyCoreBase.Viewer.Position + SkyCoreBase.Viewer.ZeroPoint));
        }


        public Vector3 GetStarPosition(int buffer, int index)
        {
            return vertices[buffer][4 * index];
        }

        /// <summary>
        /// Reads the x of the third corner, whose template direction is (+1, -1), so it equals the
        /// positive radius the quad offsets were scaled by.
        /// </summary>
        public float GetStarSize(int buffer, int index)
        {
            return uv2s[buffer][4 * index + 2].x;
        }

        public float GetStarRadius(int buffer, int index)
        {
            float skyScale = stars[buffer].scale;
            float alpha = skyScale * stars[buffer].Alpha;
            float radius = alpha;
            if (buffer == 0 || buffer == 1)
            {
                radius = GetStarSize(buffer, index) * skyScale;
                if (radius > MinRadius)
                    radius = FirstShaderRadius(radius);
            }
            return radius;
        }

        private void UnhideStar(Star star)
        {
            GetStarBufferAndIndex(star.id, out unhideBuffer, out unhideIndex);
            Debug.Log("UnHide star " + star.Title + ", id = " + star.id + ", unhideBuffer = " + unhideBuffer + ", unhideIndex = " + unhideIndex);
            unhideUV2 = starMeshes[unhideBuffer].uv2;
            // The radius is MagnitudeIndex / 4: a MagnitudeIndex of 8 puts the corners at (±2,
            // ±2).
            float radius = star.MagnitudeIndex / 2.0f;
            const float factor = 2.0f;
            radius /= factor;

            for (int i = 0; i < 4; ++i)
            {
                unhideUV2[4 * unhideIndex + i] = normalsTemplate[i] * radius;
            }
        }

        private void HideStar(Star star)
        {
            GetStarBufferAndIndex(star.id, out hideBuffer, out hideIndex);
            Debug.Log("Hide star " + star.Title + ", id = " + star.id + ", hideBuffer = " + hideBuffer + ", hideIndex = " + hideIndex);

            // When both stars share a buffer, the hide edit goes into the array already holding
            // the unhide edit, so a single write-back keeps both edits.
            if (hideBuffer == unhideBuffer)
            {
                hideUV2 = unhideUV2;
            }
            else
            {
                hideUV2 = starMeshes[hideBuffer].uv2;
            }

            for (int i = 0; i < 4; ++i)
            {
                hideUV2[4 * hideIndex + i] = Vector2.zero;
            }
        }

        public void UpdateStarsPositions(Vector3D zero)
        {
            if (prevSelectedStar != null && prevSelectedStar.star != null)
            {
                prevSelectedStar.star.position = prevSelectedStar.star.realPosition - zero;
            }
            if (selectedStar != null && selectedStar.star != null)
            {
                selectedStar.star.position = selectedStar.star.realPosition - zero;
            }
        }

        public void UpdateSelectedStar(Star star)
        {
            unhideBuffer = -1;
            hideBuffer = -1;
            unhideUV2 = null;
            hideUV2 = null;
            if (selectedStar != null && selectedStar.star == star)
            {
                return;
            }
            if (prevSelectedStar != null && prevSelectedStar.star != null)
            {
                // The star in prevSelectedStar is about to lose its slot, so its quad is given its
                // size again.
                UnhideStar(prevSelectedStar.star);
            }

            // The two slots alternate: the current star moves to prevSelectedStar, and the freed
            // object is reinitialised with the new star, or emptied for null.
            var temp = prevSelectedStar;
            prevSelectedStar = selectedStar;
            selectedStar = temp;

            selectedStar.Init(star);

            if (star != null)
            {
                HideStar(selectedStar.star);
            }

            if (unhideUV2 != null)
            {
                if (unhideBuffer == -1)
                {
                    Debug.Log("UnhideBuffer -1");
                }
                starMeshes[unhideBuffer].uv2 = unhideUV2;
            }
            // Skipped when both edits share a buffer, because the unhide write-back already
            // carried the hide edit.
            if (hideUV2 != null && unhideBuffer != hideBuffer)
            {
                if (hideBuffer == -1)
                {
                    Debug.Log("HideBuffer -1");
                }
                starMeshes[hideBuffer].uv2 = hideUV2;
            }
        }

        /// <summary>
        /// bufferMap packs the buffer above the low 14 bits and the index within them: 16389 gives
        /// buffer 1 and index 5.
        /// </summary>
        private void GetStarBufferAndIndex(int id, out int buffer, out int index)
        {
            int value = bufferMap[id];

            buffer = value >> 14;
            index = value - (buffer << 14);
        }
    }
}
