// Stand-in for UnityEngine (headless): Object identity, "== null" after Destroy, Instantiate and Destroy.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    [Flags]
    public enum HideFlags {
        HideInHierarchy = 1,
        HideInInspector = 2,
        NotEditable = 8,
        DontSave = 52
    }

    public class Object {
        static int lastId;
        int instanceId = ++lastId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name {
            get { return objectName; }
            set { objectName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() {
            return instanceId;
        }

        public override int GetHashCode() {
            return instanceId;
        }

        public override bool Equals(object other) {
            if (other != null && !(other is Object)) {
                return false;
            }
            return this == (Object)other;
        }

        public override string ToString() {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o) {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object x, Object y) {
            if (ReferenceEquals(y, null)) {
                return IsNull(x);
            }
            if (ReferenceEquals(x, null)) {
                return IsNull(y);
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) {
            return !(x == y);
        }

        public static implicit operator bool(Object exists) {
            return !IsNull(exists);
        }

        // Copy for Instantiate. Assets (Material, Mesh, Texture...) are copied member by member;
        // GameObject and Component copy the whole hierarchy.
        protected internal virtual Object CloneObject() {
            return (Object)MemberwiseClone();
        }

        public static Object Instantiate(Object original) {
            Object clone = original.CloneObject();
            if (!(clone is Component) && !(clone is GameObject)) {
                clone.instanceId = ++lastId;
                clone.destroyed = false;
                clone.name = original.name + "(Clone)";
            }
            return clone;
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Instantiate((Object)original);
        }

        // Deferred to the end of the frame (EngineLoop).
        public static void Destroy(Object obj) {
            if (IsNull(obj)) {
                return;
            }
            EngineLoop.QueueDestroy(obj);
        }

        public static void DestroyObject(Object obj) {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj) {
            if (IsNull(obj)) {
                return;
            }
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() {
            destroyed = true;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which keeps the object alive across scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) {
        }

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T));
        }

        // Like the engine: only objects active in the scene (not prefab assets, not inactive ones).
        public static Object FindObjectOfType(Type type) {
            foreach (Component c in SceneGraph.components) {
                if (!c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) {
                    return c;
                }
            }
            if (type == typeof(GameObject)) {
                foreach (GameObject g in SceneGraph.objects) {
                    if (g.activeInHierarchy) {
                        return g;
                    }
                }
            }
            return null;
        }
    }
}
