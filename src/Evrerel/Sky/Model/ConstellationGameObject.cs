using UnityEngine;

namespace Evrerel.Sky {
    // Draws a constellation's picture on the sky: at its image direction, MagicDistance away,
    // turned by its angle and sized by its scale; it fades with the info mode.
    public class ConstellationGameObject : MonoBehaviour {
        // Scene size of a picture of scale 1 at MagicDistance.
        public static float MagicScaleMultiplyier = 10.0f;

        public Constellation constellation;

        void Update() {
            if (constellation == null)
                return;
            Vector3 direction = (Vector3)constellation.imageDirection;
            transform.localPosition = direction * Constellation.MagicDistance;
            transform.localRotation = Quaternion.LookRotation(direction) * Quaternion.AngleAxis(constellation.angle, Vector3.forward);
            transform.localScale = Vector3.one * (float)constellation.RadiusInScene * InfoState.infoFade;
        }
    }
}
