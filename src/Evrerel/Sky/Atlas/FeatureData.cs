using UnityEngine;

namespace Evrerel.Sky.Atlas {
    // A named surface feature of a body's atlas.
    public struct FeatureData {
        public string name;
        // Feature kind code of atlas/features.json (see AtlasProvider); 0 is a plain marker.
        public int kind;
        // Position on the body's unit sphere, in the body's local frame.
        public Vector3 loc;
        // Feature size in body radii; labels are drawn in proportion to it.
        public float drawSize;
    }
}
