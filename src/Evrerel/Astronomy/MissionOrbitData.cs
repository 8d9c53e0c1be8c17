using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Evrerel.Astronomy {
    /// <summary>
    /// Reads the trajectory tables under Resources/MissionOrbits: the path the builders pass
    /// ("MissionOrbits/Name.bin" or "MissionOrbits/NameElements.txt") is loaded without its
    /// extension as a text asset, Resources.Load&lt;TextAsset&gt;("MissionOrbits/Name"). Each
    /// line holds numbers separated by spaces; lines starting with '#' are comments.
    /// </summary>
    static class MissionOrbitData {
        public static List<double[]> Read(string path) {
            List<double[]> rows = new List<double[]>();
            int dot = path.LastIndexOf('.');
            if (dot > path.LastIndexOf('/'))
                path = path.Substring(0, dot);
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset == null || asset.text == null) {
                Debug.LogError("Mission orbit data not found: " + path);
                return rows;
            }
            foreach (string raw in asset.text.Split('\n')) {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#')
                    continue;
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                double[] row = new double[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                    row[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
                rows.Add(row);
            }
            return rows;
        }
    }
}
