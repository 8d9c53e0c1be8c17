/*
 * Keeps one AudioSource attached to a sky object in step with the app's settings each frame. Its
 * audible range is the configured radius scale times the solar object's current radius scale. It
 * plays only while planet sounds are on and, in orrery mode, only for the selected object.
 * Non-centered sounds are placed along a longitude/latitude direction at a fixed fraction of the
 * camera distance.
 */
using UnityEngine;
using Evrerel.Sky;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.SolarWalk
{
    public class SpaceSound : MonoBehaviour
    {
        public SkyGameObject SkyGameObject { get; set; }
        public SelectionScript SelectionScript { get; set; }
        public SkyViewerScript SkyViewerScript { get; set; }
        public Camera MainCamera { get; set; }

        public float Lat { get; set; }
        public float Lon { get; set; }

        private float _radiusScale;
        public float RadiusScale { set { _radiusScale = value; } }

        [SerializeField] private AudioSource _audioSource;
        [Range(0, 1)]
        [SerializeField] private float _distanceRatio;
        [SerializeField] private bool _isCentered;

        public float ObjectRadius
        {
            get
            {
                var go = SkyGameObject as SolarGameObject;
                if (go != null)
                {
                    return (float)go.solarObject.baseObject.Radius;
                }

                // Objects that are not SolarGameObjects use StarSurface.BaseStarSize.
                return StarSurface.BaseStarSize;
            }
        }

        public float CameraDistance { get { return Vector3.Distance(transform.parent.position, MainCamera.transform.position); } }

        public bool IsPlaying
        {
            get
            {
                return States.isPlanetSounds && (!States.isOrreryMode || SelectionScript.SelectedObject == SkyGameObject.SkyObject);
            }
        }

        private void Update()
        {
            var radiusScale = _radiusScale;

            var skyObject = SkyGameObject.SkyObject as SolarObject;
            if (skyObject != null)
            {
                radiusScale *= skyObject.currentRadiusScale;
            }

            // Properties are written only when they differ, and Play or Stop is called only on a
            // change of state, so playback is not restarted every frame.
            if (_audioSource.maxDistance != radiusScale)
            {
                _audioSource.maxDistance = radiusScale;
            }

            var isPlaying = IsPlaying;
            if (_audioSource.isPlaying != isPlaying)
            {
                if (isPlaying)
                {
                    _audioSource.Play();
                }
                else
                {
                    _audioSource.Stop();
                }
            }

            if (!_isCentered)
            {
                // Dividing by the parent's x scale turns the camera-distance offset into the
                // parent's local units, so the world offset stays proportional to the camera
                // distance.
                transform.localPosition = _distanceRatio * (Vector3)MathEx.LonLatDegToDecart(Lon, Lat) * CameraDistance/transform.parent.localScale.x;
            }
        }
    }
}
