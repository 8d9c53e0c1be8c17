// Stand-in for UnityEngine (headless): builds a prefab asset from a plain JSON file "<path>.prefab.json" under
// Resources (engine prefabs are not shipped). Format, one object (children nest the same way):
//   { "name": "TopBar", "active": true, "layer": 0,
//     "position": [x, y, z], "rotation": [x, y, z] (euler degrees), "scale": [x, y, z],   (local; all optional)
//     "components": [ { "type": "SpriteText",                  (class name, or full name if ambiguous)
//                       "fields": { "text": "Hello", "count": 3, "mode": "Center" (enum by name),
//                                   "color": [r, g, b, a], "offset": [x, y], "area": [x, y, w, h] (Rect),
//                                   "items": [ ... ] (array or List<>), "info": { ...fields... } (plain class),
//                                   "title": "Title/Text"             (GameObject, Transform or component of the
//                                                                       field's type at that path in the prefab;
//                                                                       "" is the root),
//                                   "label": "Title/Text:SpriteText"  (component by type name at that path),
//                                   "mat": "res:Materials/Foo" } } ],  (asset by Resources path)
//     "children": [ { ... } ] }
// Fields are set by name (public or private, through the class hierarchy; a settable property if there is no
// such field) on the whole tree before any message: the asset lives outside the scene and gets Awake/OnEnable
// only when Instantiate puts a copy in the scene (active as "active" says).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    internal static class PrefabLoader {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static GameObject Load(string file) {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file))) {
                List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
                GameObject root = Build(doc.RootElement, null, pending);
                foreach (KeyValuePair<Component, JsonElement> p in pending) {
                    foreach (JsonProperty f in p.Value.EnumerateObject()) {
                        SetMember(p.Key, f.Name, f.Value, root);
                    }
                }
                return root;
            }
        }

        static GameObject Build(JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> pending) {
            JsonElement v;
            GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : "GameObject", true);
            go.activeField = !e.TryGetProperty("active", out v) || v.GetBoolean();
            if (e.TryGetProperty("layer", out v)) {
                go.layer = v.GetInt32();
            }
            Transform t = go.transformComponent;
            if (parent != null) {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            if (e.TryGetProperty("position", out v)) {
                t.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
            }
            if (e.TryGetProperty("rotation", out v)) {
                t.localRotation = Quaternion.Euler((Vector3)Convert(v, typeof(Vector3), null));
            }
            if (e.TryGetProperty("scale", out v)) {
                t.localScale = (Vector3)Convert(v, typeof(Vector3), null);
            }
            if (e.TryGetProperty("components", out v)) {
                foreach (JsonElement c in v.EnumerateArray()) {
                    Component comp = go.AddComponent(FindType(c.GetProperty("type").GetString()));
                    JsonElement fields;
                    if (c.TryGetProperty("fields", out fields)) {
                        pending.Add(new KeyValuePair<Component, JsonElement>(comp, fields));
                    }
                }
            }
            if (e.TryGetProperty("children", out v)) {
                foreach (JsonElement c in v.EnumerateArray()) {
                    Build(c, t, pending);
                }
            }
            return go;
        }

        // A component class by full or simple name, from any loaded assembly (the app's "App" is loaded if needed).
        internal static Type FindType(string name) {
            Type found;
            if (types.TryGetValue(name, out found)) {
                return found;
            }
            try {
                Assembly.Load("App");
            } catch (Exception) {
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                Type[] all;
                try {
                    all = a.GetTypes();
                } catch (ReflectionTypeLoadException ex) {
                    all = ex.Types;
                }
                foreach (Type t in all) {
                    if (t != null && (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t)) {
                        if (found == null || t.FullName == name) {
                            found = t;
                        }
                    }
                }
            }
            if (found == null) {
                throw new Exception("Prefab component type not found: " + name);
            }
            types[name] = found;
            return found;
        }

        static void SetMember(object target, string name, JsonElement value, GameObject root) {
            for (Type t = target.GetType(); t != null; t = t.BaseType) {
                FieldInfo f = t.GetField(name, Members);
                if (f != null) {
                    f.SetValue(target, Convert(value, f.FieldType, root));
                    return;
                }
                PropertyInfo p = t.GetProperty(name, Members);
                if (p != null && p.CanWrite) {
                    p.SetValue(target, Convert(value, p.PropertyType, root));
                    return;
                }
            }
            throw new Exception("Prefab field not found: " + target.GetType().Name + "." + name);
        }

        static float F(JsonElement a, int i) {
            return i < a.GetArrayLength() ? a[i].GetSingle() : 0f;
        }

        static object Convert(JsonElement v, Type type, GameObject root) {
            if (v.ValueKind == JsonValueKind.Null) {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string)) {
                return v.GetString();
            }
            if (type == typeof(bool)) {
                return v.GetBoolean();
            }
            if (type.IsEnum) {
                return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt64()) : Enum.Parse(type, v.GetString());
            }
            if (type.IsPrimitive || type == typeof(decimal)) {
                return System.Convert.ChangeType(v.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (type == typeof(Vector2)) {
                return new Vector2(F(v, 0), F(v, 1));
            }
            if (type == typeof(Vector3)) {
                return new Vector3(F(v, 0), F(v, 1), F(v, 2));
            }
            if (type == typeof(Vector4)) {
                return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            }
            if (type == typeof(Color)) {
                return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
            }
            if (type == typeof(Rect)) {
                return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            }
            if (type == typeof(Quaternion)) {
                return Quaternion.Euler(F(v, 0), F(v, 1), F(v, 2));
            }
            if (type.IsArray) {
                Type et = type.GetElementType();
                Array a = Array.CreateInstance(et, v.GetArrayLength());
                for (int i = 0; i < a.Length; i++) {
                    a.SetValue(Convert(v[i], et, root), i);
                }
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                IList l = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in v.EnumerateArray()) {
                    l.Add(Convert(item, type.GetGenericArguments()[0], root));
                }
                return l;
            }
            if (typeof(Object).IsAssignableFrom(type) || type.IsInterface && v.ValueKind == JsonValueKind.String) {
                string s = v.GetString();
                if (s.StartsWith("res:")) {
                    return Resources.Load(s.Substring(4), type);
                }
                return Reference(s, type, root);
            }
            if (v.ValueKind == JsonValueKind.Object) {
                object o = Activator.CreateInstance(type, true);
                foreach (JsonProperty f in v.EnumerateObject()) {
                    SetMember(o, f.Name, f.Value, root);
                }
                return o;
            }
            throw new Exception("Prefab value of type " + type.Name + " not understood: " + v);
        }

        // "a/b" (GameObject, Transform or component of the asked type) or "a/b:TypeName", inside the prefab.
        static Object Reference(string s, Type type, GameObject root) {
            string path = s;
            Type componentType = type;
            int colon = s.IndexOf(':');
            if (colon >= 0) {
                path = s.Substring(0, colon);
                componentType = FindType(s.Substring(colon + 1));
            }
            Transform t = path == "" ? root.transformComponent : root.transformComponent.Find(path);
            if (t == null) {
                throw new Exception("Prefab path not found: " + s);
            }
            if (componentType == typeof(GameObject)) {
                return t.owner;
            }
            return t.owner.GetComponent(componentType);
        }
    }
}
