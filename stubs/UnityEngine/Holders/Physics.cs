// Stand-in for UnityEngine.Physics (headless): there are no colliders, so a ray never hits.
namespace UnityEngine {
    public static class Physics {
        public static bool Raycast(Ray ray) {
            return false;
        }
    }
}
