// Stand-in for UnityEngine (headless): Bounds (meshes keep the ones set; nothing reads them back)
namespace UnityEngine {
    public struct Bounds {
        public Bounds(Vector3 center, Vector3 size) {
        }
    }
}
