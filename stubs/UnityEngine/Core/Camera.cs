// Stand-in for UnityEngine (headless): Camera, a property bag with the projection math the code reads.
namespace UnityEngine {
    public class Camera : Behaviour {
        Matrix4x4 projection;
        bool customProjection;
        float aspectField;
        bool customAspect;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float orthographicSize = 5f;
        public bool hdr;

        // Set by EngineLoop while it sends OnPreCull, OnWillRenderObject and OnPostRender.
        public static Camera current { get; internal set; }

        public float aspect {
            get { return customAspect ? aspectField : (float)Screen.width / Screen.height; }
            set { aspectField = value; customAspect = true; }
        }

        /// <summary>
        /// pixelWidth, pixelHeight and pixelRect always cover the whole Screen here, while Unity's
        /// follow the camera's viewport rect. This stub has no ResetAspect or
        /// ResetProjectionMatrix, so a set aspect or projection stays for good.
        /// </summary>
        public int pixelWidth {
            get { return Screen.width; }
        }

        public int pixelHeight {
            get { return Screen.height; }
        }

        public Rect pixelRect {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public Matrix4x4 projectionMatrix {
            get {
                if (customProjection) {
                    return projection;
                }
                float f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                Matrix4x4 m = Matrix4x4.zero;
                m[0, 0] = f / aspect;
                m[1, 1] = f;
                m[2, 2] = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
                m[2, 3] = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
                m[3, 2] = -1f;
                return m;
            }
            set { projection = value; customProjection = true; }
        }

        // x, y in 0..1 over the view, z = distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector3 c = projectionMatrix.MultiplyPoint(new Vector3(v.x, v.y, -v.z));
            return new Vector3(c.x * 0.5f + 0.5f, c.y * 0.5f + 0.5f, v.z);
        }
    }
}
