/*
 * Abstract scene component exposing its SkyObject, with transparentSorter fetched from the main
 * camera on every access.
 */
using UnityEngine;
using Evrerel.SolarWalk;

namespace Evrerel.Sky {
    public abstract class SkyGameObject : MonoBehaviour {
        public abstract SkyObject SkyObject {
            get;
        }

        public TransparentSorter transparentSorter {
            get { return SkyCore.skyViewer.cameraManager.MainCamera.gameObject.GetComponent<TransparentSorter>(); }
        }
    };
}
