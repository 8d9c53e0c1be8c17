// Stand-in for UnityEngine (headless): GameObject, the scene graph node holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum PrimitiveType {
        Sphere = 0
    }

    public sealed class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool activeField = true;
        // Outside the scene (a prefab asset, or a copy being built): no messages, not found by Find.
        internal bool isAsset;

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) : this(name, false) {
        }

        internal GameObject(string name, bool asset) {
            this.name = name;
            isAsset = asset;
            transformComponent = new Transform();
            transformComponent.owner = this;
            components.Add(transformComponent);
            if (!asset) {
                SceneGraph.objects.Add(this);
                SceneGraph.components.Add(transformComponent);
            }
        }

        public Transform transform {
            get { return transformComponent; }
        }

        public GameObject gameObject {
            get { return this; }
        }

        /// <summary>
        /// Any int is kept here, unlike Unity, which accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf {
            get { return activeField; }
        }

        public bool activeInHierarchy {
            get {
                return activeField && (transformComponent.parentTransform == null || transformComponent.parentTransform.owner.activeInHierarchy);
            }
        }

        public void SetActive(bool value) {
            if (activeField == value) {
                return;
            }
            bool was = activeInHierarchy;
            activeField = value;
            if (isAsset) {
                return;
            }
            bool now = activeInHierarchy;
            if (now && !was) {
                SceneGraph.Activate(this);
            } else if (was && !now) {
                SceneGraph.Deactivate(this);
            }
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType) {
            // Only the first type named by each RequireComponent is added in this stub, while
            // Unity also adds the second and third types the attribute can name.
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) {
                    AddComponent(rc.m_Type0);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            components.Add(c);
            if (!isAsset) {
                SceneGraph.components.Add(c);
                if (activeInHierarchy) {
                    SceneGraph.Wake(c);
                }
            }
            return c;
        }

        public T GetComponent<T>() {
            foreach (Component c in components) {
                if (c is T) {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type) {
            foreach (Component c in components) {
                if (type.IsInstanceOfType(c)) {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>() {
            List<T> found = new List<T>();
            Collect(found, false, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            List<T> found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }

        // Depth first, this object first; inactive objects (and what is under them) skipped unless asked.
        bool Collect<T>(List<T> found, bool includeInactive, bool firstOnly) {
            if (!includeInactive && !activeInHierarchy) {
                return false;
            }
            foreach (Component c in components) {
                if (c is T) {
                    found.Add((T)(object)c);
                    if (firstOnly) {
                        return true;
                    }
                }
            }
            foreach (Transform child in transformComponent.children) {
                if (child.owner.Collect(found, includeInactive, firstOnly) && firstOnly) {
                    return true;
                }
            }
            return false;
        }

        // "a" finds any active object named a; "a/b" an object b whose parent is a; "/a/b" with a at the root.
        public static GameObject Find(string name) {
            bool rooted = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject g in SceneGraph.objects) {
                if (g.name != parts[parts.Length - 1] || !g.activeInHierarchy) {
                    continue;
                }
                Transform t = g.transformComponent;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) {
                    t = t.parentTransform;
                    ok = t != null && t.owner.name == parts[i];
                }
                if (ok && (!rooted || t.parentTransform == null)) {
                    return g;
                }
            }
            return null;
        }

        /// <summary>
        /// Unity also gives a primitive a matching collider (a SphereCollider for a sphere), while
        /// this stub adds only the MeshFilter and MeshRenderer.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            // With the engine's default material, as the engine gives it.
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            return go;
        }

        protected internal override Object CloneObject() {
            return SceneGraph.Clone(this, null);
        }

        internal override void DestroyNow() {
            SceneGraph.DestroyGameObject(this);
        }
    }
}
