/*
 * Serializable settings for one flare sprite; Flares.RegenerateMeshes builds one quad per item
 * from its sprite, size, position and color.
 */
namespace Evrerel {
    [System.Serializable()]
    public class FlareItem {
        public UnityEngine.Sprite sprite;
        public float position;
        public float size;
        public UnityEngine.Color color;
        public bool rotate;
        public bool useLightColor = true;
        public bool zoom = true;
        public bool fade = true;
    }
}
