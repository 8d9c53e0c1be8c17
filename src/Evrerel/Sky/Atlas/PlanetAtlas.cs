/*
 * A read-only indexed view over a feature list kept by reference, so later changes to that list
 * show through; out-of-range indexes throw.
 */
using System.Collections.Generic;

namespace Evrerel.Sky.Atlas {
    // The surface features of one body.
    public class PlanetAtlas {
        private List<FeatureData> features;

        public PlanetAtlas(List<FeatureData> features) {
            this.features = features;
        }

        public int FeatureDataCount {
            get { return features.Count; }
        }

        public FeatureData GetFeatureDataByIndex(int i) {
            return features[i];
        }
    }
}
