// Stand-in for UnityEngine (headless): Ray (nothing reads one back: Physics.Raycast never hits)
namespace UnityEngine {
    public struct Ray {
        public Ray(Vector3 origin, Vector3 direction) {
        }
    }
}
