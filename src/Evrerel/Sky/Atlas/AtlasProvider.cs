using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;
using Evrerel.MathLib;

namespace Evrerel.Sky.Atlas {
    // Atlases of the bodies listed in StreamingAssets/atlas/features.json, read once at first use:
    //   { "Mars": { "radius": km, "features": [ { "name", "kind", "lat", "lon", "diameter" } ] } }
    // lat/lon are planetocentric degrees (east longitude), diameter in km. Kinds: 0 marker,
    // 1 mountain, 2 crater, 3 plain or sea, 4 valley or canyon, 5 highland.
    // The current atlas is the one of the selected object; a body without features gets an empty atlas.
    public class AtlasProvider {
        private static AtlasProvider instance;

        private static string featuresPath = "atlas/features.json";

        private Dictionary<string, PlanetAtlas> atlases = new Dictionary<string, PlanetAtlas>();

        public static AtlasProvider Instance {
            get {
                if (instance == null) {
                    instance = new AtlasProvider();
                    instance.Load();
                }
                return instance;
            }
        }

        public PlanetAtlas CurrentAtlas {
            get { return GetAtlas(SkyCoreBase.SelectedObject.tag); }
        }

        public PlanetAtlas GetAtlas(string tag) {
            PlanetAtlas atlas;
            if (!atlases.TryGetValue(tag, out atlas)) {
                atlas = new PlanetAtlas(new List<FeatureData>());
                atlases[tag] = atlas;
            }
            return atlas;
        }

        private void Load() {
            string path = Path.Combine(Application.streamingAssetsPath, featuresPath);
            string text = Utils.LoadTextFromStreamingAssets(path);
            if (text == null)
                return;

            Dictionary<string, object> data = Json.Deserialize(text) as Dictionary<string, object>;
            if (data == null)
                return;

            foreach (KeyValuePair<string, object> body in data) {
                Dictionary<string, object> dict = (Dictionary<string, object>)body.Value;
                double radius = Convert.ToDouble(dict["radius"]);
                List<FeatureData> features = new List<FeatureData>();
                foreach (Dictionary<string, object> f in (List<object>)dict["features"]) {
                    FeatureData d = new FeatureData();
                    d.name = Convert.ToString(f["name"]);
                    d.kind = Convert.ToInt32(f["kind"]);
                    d.loc = (Vector3)MathEx.LonLatDegToDecart(Convert.ToDouble(f["lon"]), Convert.ToDouble(f["lat"]));
                    d.drawSize = (float)(Convert.ToDouble(f["diameter"]) / radius);
                    features.Add(d);
                }
                atlases[body.Key] = new PlanetAtlas(features);
            }
        }
    }
}
