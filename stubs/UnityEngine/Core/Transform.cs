// Stand-in for UnityEngine (headless): Transform, the parent/child hierarchy with local and world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPositionField;
        Quaternion localRotationField = Quaternion.identity;
        Vector3 localScaleField = Vector3.one;

        internal Transform() {
        }

        public Vector3 localPosition {
            get { return localPositionField; }
            set { localPositionField = value; }
        }

        public Quaternion localRotation {
            get { return localRotationField; }
            set { localRotationField = value; }
        }

        public Vector3 localScale {
            get { return localScaleField; }
            set { localScaleField = value; }
        }

        public Vector3 localEulerAngles {
            get { return localRotationField.eulerAngles; }
            set { localRotationField = Quaternion.Euler(value); }
        }

        public Vector3 position {
            get { return parentTransform == null ? localPositionField : parentTransform.TransformPoint(localPositionField); }
            set { localPositionField = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parentTransform == null ? localRotationField : parentTransform.rotation * localRotationField; }
            set { localRotationField = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale {
            get { return parentTransform == null ? localScaleField : Vector3.Scale(parentTransform.lossyScale, localScaleField); }
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
        }

        public Matrix4x4 localToWorldMatrix {
            get {
                Matrix4x4 m = Matrix4x4.TRS(localPositionField, localRotationField, localScaleField);
                return parentTransform == null ? m : parentTransform.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 TransformPoint(Vector3 position) {
            Vector3 p = localPositionField + localRotationField * Vector3.Scale(localScaleField, position);
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position) {
            Vector3 p = parentTransform == null ? position : parentTransform.InverseTransformPoint(position);
            Vector3 v = Quaternion.Inverse(localRotationField) * (p - localPositionField);
            return new Vector3(Divide(v.x, localScaleField.x), Divide(v.y, localScaleField.y), Divide(v.z, localScaleField.z));
        }

        static float Divide(float a, float b) {
            return b == 0f ? 0f : a / b;
        }

        public Vector3 InverseTransformDirection(Vector3 direction) {
            return Quaternion.Inverse(rotation) * direction;
        }

        public void LookAt(Vector3 worldPosition) {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero) {
                rotation = Quaternion.LookRotation(dir, Vector3.up);
            }
        }

        public Transform parent {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        /// <summary>
        /// This stub sends no OnTransformParentChanged or OnTransformChildrenChanged message on a
        /// parent change, unlike Unity.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays) {
            if (parent == parentTransform) {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = owner.activeInHierarchy;
            if (parentTransform != null) {
                parentTransform.children.Remove(this);
            }
            parentTransform = parent;
            if (parent != null) {
                parent.children.Add(this);
            }
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                localScaleField = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
            }
            if (!owner.isAsset) {
                bool nowActive = owner.activeInHierarchy;
                if (nowActive && !wasActive) {
                    SceneGraph.Activate(owner);
                } else if (wasActive && !nowActive) {
                    SceneGraph.Deactivate(owner);
                }
            }
        }

        public int childCount {
            get { return children.Count; }
        }

        public Transform GetChild(int index) {
            return children[index];
        }

        // Path "a/b": a direct child a, then its direct child b. Inactive children are found too.
        public Transform Find(string name) {
            Transform t = this;
            foreach (string part in name.Split('/')) {
                Transform next = null;
                foreach (Transform c in t.children) {
                    if (c.owner.name == part) {
                        next = c;
                        break;
                    }
                }
                if (next == null) {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) {
            return Find(name);
        }

        public IEnumerator GetEnumerator() {
            return children.ToArray().GetEnumerator();
        }
    }
}
