// Stand-in for UnityEngine (headless): Ray
namespace UnityEngine {
    public struct Ray {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }
    }
}
