// Stand-in for UnityEngine (headless): LayerMask
using System.Collections.Generic;

namespace UnityEngine {
    // The layer names live in the project settings, which a headless run does not have: the built-in
    // layers keep their numbers, and any other name gets the next free user layer (8..31) the first
    // time it is asked for, so one name always maps to one layer; -1 when all are taken.
    public struct LayerMask {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };
        static int nextUserLayer = 8;

        public static int NameToLayer(string layerName) {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            lock (layers) {
                int layer;
                if (layers.TryGetValue(layerName, out layer))
                    return layer;
                if (nextUserLayer > 31)
                    return -1;
                layers[layerName] = nextUserLayer;
                return nextUserLayer++;
            }
        }
    }
}
