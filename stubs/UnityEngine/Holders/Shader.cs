// Stand-in for UnityEngine.Shader (headless): Find gives one Shader per name (never null); the globals are ignored.
using System.Collections.Generic;

namespace UnityEngine {
    public class Shader : Object {
        static Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() {
        }

        public static Shader Find(string name) {
            Shader s;
            if (!found.TryGetValue(name, out s)) {
                s = new Shader();
                s.name = name;
                found[name] = s;
            }
            return s;
        }

        public static void SetGlobalMatrix(string name, Matrix4x4 value) {
        }

        public static void SetGlobalColor(string name, Color value) {
        }
    }
}
