// Stand-in for UnityEngine (headless): Component, Behaviour and MonoBehaviour (messages and coroutines).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject owner;
        internal bool awoken;

        public GameObject gameObject {
            get { return owner; }
        }

        public Transform transform {
            get { return owner.transformComponent; }
        }

        public override string name {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>() {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() {
            return owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>() {
            return owner.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        // Instantiate of a component copies its whole GameObject and returns the copy's counterpart.
        protected internal override Object CloneObject() {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            SceneGraph.Clone(owner, map);
            return map[this];
        }

        internal override void DestroyNow() {
            SceneGraph.DestroyComponent(this);
        }
    }

    public class Behaviour : Component {
        internal bool enabledField = true;
        internal bool enableSent;
        internal bool started;

        public bool enabled {
            get { return enabledField; }
            set {
                if (enabledField == value) {
                    return;
                }
                enabledField = value;
                if (owner != null && !owner.isAsset && awoken && owner.activeInHierarchy) {
                    if (value) {
                        SceneGraph.SendEnable(this);
                    } else {
                        SceneGraph.SendDisable(this);
                    }
                }
            }
        }

        public bool isActiveAndEnabled {
            get { return enabledField && owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) {
            return EngineLoop.StartCoroutine(this, routine);
        }
    }
}
