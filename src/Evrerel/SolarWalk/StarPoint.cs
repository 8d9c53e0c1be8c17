/*
 * Point form of a star, attached under its StarGameObject.
 */
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class StarPoint : StarSelectedGameObject
    {
        protected bool _isVisible;
        public bool ResetSelectionTime = false;

        /// <summary>
        /// Zero, because the parent StarGameObject is already placed at the star.
        /// </summary>
        protected override Vector3 GetStarPositionForMesh(Star currentStar)
        {
            return Vector3.zero;
        }

        protected override void Update()
        {
            // One-shot flag: it is consumed on the next Update and restarts selectionTime before
            // base.Update runs.
            if (ResetSelectionTime)
            {
                ResetSelectionTime = false;
                selectionTime = Time.realtimeSinceStartup;
            }

            base.Update();
        }

        public virtual bool IsVisible
        {
            set
            {
                _isVisible = value;
            }
            get
            {
                return _isVisible;
            }
        }
        public void Init(Star starObject, Transform parent)
        {
            CurrentStar = starObject;
            transform.parent = parent;
        }
        public float PixelSize
        {
            get
            {
                // Fixed size; StarGameObject compares twice this value against the star's pixel
                // size.
                return 8;
            }
        }

    }
}
