// Stand-in for UnityEngine (headless): Bounds
namespace UnityEngine {
    public struct Bounds {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) {
            m_Center = center;
            m_Extents = size * 0.5f;
        }
    }
}
