// Stand-in for UnityEngine (headless): the scene registry, message dispatch by reflection,
// activation, destruction and the hierarchy copy behind Instantiate. Internal to the stand-in.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Keeps the scene's objects and components in creation order, finds each message method by
    /// reflection (cached per type and name, searched from the most-derived class up to Component)
    /// and calls it, logging any exception. Activation walks a tree, sending Awake once and then
    /// OnEnable; deactivation sends OnDisable and stops coroutines. Destruction deactivates the
    /// object, detaches it from its parent, then sends OnDestroy down the tree and drops the
    /// objects and components from the lists. Clone copies a tree outside the scene, fills in the
    /// component fields with references into the original remapped to the copy, then enters the
    /// copy into the scene and activates it.
    /// </summary>
    internal static class SceneGraph {
        // Scene objects and components in creation order (prefab assets are not here).
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();

        static Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly Type[] noArgs = new Type[0];
        static readonly Type[] boolArg = new Type[] { typeof(bool) };

        // The most-derived method of that name, public or not, taking nothing (or a bool for OnApplicationPause).
        internal static MethodInfo Method(Type type, string message) {
            Dictionary<string, MethodInfo> byName;
            if (!methods.TryGetValue(type, out byName)) {
                byName = new Dictionary<string, MethodInfo>();
                methods[type] = byName;
            }
            MethodInfo m;
            if (byName.TryGetValue(message, out m)) {
                return m;
            }
            Type[] args = message == "OnApplicationPause" ? boolArg : noArgs;
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType) {
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null) {
                    break;
                }
            }
            byName[message] = m;
            return m;
        }

        // Calls the message if the component has it (an IEnumerator result runs as a coroutine); an exception
        // is logged and the caller goes on.
        internal static void Send(Component c, string message, params object[] args) {
            MethodInfo m = Method(c.GetType(), message);
            if (m == null) {
                return;
            }
            try {
                object result = m.Invoke(c, args.Length == 0 ? null : args);
                if (result is System.Collections.IEnumerator && c is MonoBehaviour) {
                    ((MonoBehaviour)c).StartCoroutine((System.Collections.IEnumerator)result);
                }
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Wake(Component c) {
            GameObject go = c.owner;
            if (!c.awoken) {
                c.awoken = true;
                Send(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.enabledField && !c.destroyed && go.activeInHierarchy) {
                SendEnable(b);
            }
        }

        internal static void SendEnable(Behaviour b) {
            if (!b.enableSent) {
                b.enableSent = true;
                Send(b, "OnEnable");
            }
        }

        internal static void SendDisable(Behaviour b) {
            if (b.enableSent) {
                b.enableSent = false;
                Send(b, "OnDisable");
            }
        }

        // The object became active in the hierarchy: Awake (first time) and OnEnable, then its children.
        internal static void Activate(GameObject go) {
            foreach (Component c in go.components.ToArray()) {
                if (!go.activeInHierarchy) {
                    return;
                }
                if (!c.destroyed) {
                    Wake(c);
                }
            }
            foreach (Transform child in go.transformComponent.children.ToArray()) {
                if (child.owner.activeInHierarchy) {
                    Activate(child.owner);
                }
            }
        }

        // The object stopped being active in the hierarchy: OnDisable, its coroutines stop; then its children.
        internal static void Deactivate(GameObject go) {
            foreach (Component c in go.components.ToArray()) {
                Sleep(c);
            }
            foreach (Transform child in go.transformComponent.children.ToArray()) {
                if (child.owner.activeField) {
                    Deactivate(child.owner);
                }
            }
        }

        static void Sleep(Component c) {
            Behaviour b = c as Behaviour;
            if (b != null) {
                SendDisable(b);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) {
                EngineLoop.StopCoroutines(mb);
            }
        }

        internal static void DestroyGameObject(GameObject go) {
            if (go.destroyed) {
                return;
            }
            if (!go.isAsset && go.activeInHierarchy) {
                Deactivate(go);
            }
            Transform parent = go.transformComponent.parentTransform;
            if (parent != null) {
                parent.children.Remove(go.transformComponent);
                go.transformComponent.parentTransform = null;
            }
            DestroyTree(go);
        }

        static void DestroyTree(GameObject go) {
            foreach (Component c in go.components.ToArray()) {
                if (c.awoken && !go.isAsset) {
                    Send(c, "OnDestroy");
                }
                c.destroyed = true;
            }
            foreach (Transform child in go.transformComponent.children.ToArray()) {
                DestroyTree(child.owner);
            }
            go.destroyed = true;
            if (!go.isAsset) {
                objects.Remove(go);
                foreach (Component c in go.components) {
                    components.Remove(c);
                }
            }
        }

        internal static void DestroyComponent(Component c) {
            // A Transform is silently kept here, where Unity logs an error instead.
            if (c.destroyed || c is Transform) {
                return;
            }
            if (!c.owner.isAsset) {
                Sleep(c);
                if (c.awoken) {
                    Send(c, "OnDestroy");
                }
                components.Remove(c);
            }
            c.destroyed = true;
            c.owner.components.Remove(c);
        }

        // Instantiate: copies the tree outside the scene, copies component fields (references into the
        // original tree point into the copy), then puts it in the scene and activates it.
        internal static GameObject Clone(GameObject original, Dictionary<Object, Object> map) {
            if (map == null) {
                map = new Dictionary<Object, Object>();
            }
            GameObject copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            Transform ot = original.transformComponent;
            copy.transformComponent.localPosition = ot.position;
            copy.transformComponent.localRotation = ot.rotation;
            foreach (KeyValuePair<Object, Object> pair in map) {
                Component from = pair.Key as Component;
                if (from != null && !(from is Transform)) {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            Enter(copy);
            if (copy.activeField) {
                Activate(copy);
            }
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map) {
            GameObject copy = new GameObject(original.name, true);
            copy.activeField = original.activeField;
            copy.layer = original.layer;
            copy.hideFlags = original.hideFlags;
            map[original] = copy;
            Transform ot = original.transformComponent;
            Transform ct = copy.transformComponent;
            map[ot] = ct;
            ct.localPosition = ot.localPosition;
            ct.localRotation = ot.localRotation;
            ct.localScale = ot.localScale;
            foreach (Component c in original.components) {
                if (c is Transform) {
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.owner = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in ot.children) {
                GameObject cchild = CopyTree(child.owner, map);
                cchild.transformComponent.parentTransform = ct;
                ct.children.Add(cchild.transformComponent);
            }
            return copy;
        }

        static Dictionary<Type, List<FieldInfo>> copyFields = new Dictionary<Type, List<FieldInfo>>();

        // All instance fields from the component's class down to (and without) Component; of Behaviour only
        // "enabled". Delegates are left out (they would call into the original), and so are dictionaries,
        // which the engine does not serialize: the copy keeps the one its constructor made.
        static List<FieldInfo> FieldsToCopy(Type type) {
            List<FieldInfo> list;
            if (copyFields.TryGetValue(type, out list)) {
                return list;
            }
            list = new List<FieldInfo>();
            // Unlike Unity, whose Instantiate copies only serialized fields, this copies every
            // instance field, private and non-serialized ones included, apart from delegates and
            // dictionaries.
            for (Type t = type; t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(System.Collections.IDictionary).IsAssignableFrom(f.FieldType)) {
                        list.Add(f);
                    }
                }
            }
            if (typeof(Behaviour).IsAssignableFrom(type)) {
                list.Add(typeof(Behaviour).GetField("enabledField", BindingFlags.Instance | BindingFlags.NonPublic));
            }
            copyFields[type] = list;
            return list;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
            foreach (FieldInfo f in FieldsToCopy(from.GetType())) {
                f.SetValue(to, Remap(f.GetValue(from), map));
            }
        }

        // Shallow, except that references into the copied tree are remapped, and arrays and lists are new
        // containers (with their elements remapped) so copies do not share them.
        static object Remap(object value, Dictionary<Object, Object> map) {
            Object o = value as Object;
            if (!ReferenceEquals(o, null)) {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : value;
            }
            Array array = value as Array;
            if (array != null) {
                Array a = (Array)array.Clone();
                if (!a.GetType().GetElementType().IsValueType) {
                    for (int i = 0; i < a.Length; i++) {
                        a.SetValue(Remap(a.GetValue(i), map), i);
                    }
                }
                return a;
            }
            if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                System.Collections.IList src = (System.Collections.IList)value;
                System.Collections.IList l = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                foreach (object item in src) {
                    l.Add(Remap(item, map));
                }
                return l;
            }
            return value;
        }

        // Puts a tree built outside the scene (isAsset) into the scene.
        internal static void Enter(GameObject go) {
            go.isAsset = false;
            objects.Add(go);
            components.AddRange(go.components);
            foreach (Transform child in go.transformComponent.children) {
                Enter(child.owner);
            }
        }
    }
}
