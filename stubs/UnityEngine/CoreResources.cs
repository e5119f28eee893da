// Stand-in for Unity's Resources folder, TextAsset and Instantiate: prefabs and scenes are plain JSON
// descriptions (Resources/<path>.prefab.json, Scenes/<name>.scene.json); missing art is a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            string file = Path.Combine(Engine.RootPath, "Resources", path);
            if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab.json"))
            {
                if (!prefabs.TryGetValue(path, out GameObject prefab) || prefab == null)
                {
                    prefab = Description.Build(File.ReadAllText(file + ".prefab.json"), true)[0];
                    prefabs[path] = prefab;
                }
                return prefab;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string ext in new[] { ".json", ".txt" })
                    if (File.Exists(file + ext))
                        return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ext) };
            if (type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset)) return null;
            // When no file is found, a type other than Object, GameObject or TextAsset gets a
            // blank instance, cached per type and path. Unity's Resources.Load returns null for
            // any asset it cannot find.
            string key = type.Name + ":" + path;
            if (!placeholders.TryGetValue(key, out Object blank))
            {
                blank = (Object)Activator.CreateInstance(type, true);
                blank.name = Path.GetFileName(path);
                placeholders[key] = blank;
            }
            return blank;
        }

        /// <summary>
        /// This does nothing in the stub and returns void. Unity unloads assets that nothing
        /// references and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    // Builds GameObjects from the JSON prefab and scene descriptions that README.md names.
    internal static class Description
    {
        private static Dictionary<string, Type> componentTypes;

        internal static List<GameObject> Build(string json, bool asset)
        {
            bool wasBuilding = Engine.Building, wasAsset = Engine.BuildingAsset;
            Engine.Building = true;
            Engine.BuildingAsset = asset;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    JsonElement top = doc.RootElement;
                    List<JsonElement> descs = top.ValueKind == JsonValueKind.Array ? top.EnumerateArray().ToList() : new List<JsonElement> { top };
                    List<GameObject> roots = new List<GameObject>();
                    List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
                    foreach (JsonElement d in descs) roots.Add(Create(d, null, pending));
                    foreach (KeyValuePair<Component, JsonElement> p in pending)
                        foreach (JsonProperty f in p.Value.EnumerateObject())
                            SetMember(p.Key, f.Name, f.Value, roots, !asset);
                    return roots;
                }
            }
            finally
            {
                Engine.Building = wasBuilding;
                Engine.BuildingAsset = wasAsset;
            }
        }

        private static GameObject Create(JsonElement d, Transform parent, List<KeyValuePair<Component, JsonElement>> pending)
        {
            GameObject go = new GameObject(d.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject");
            if (d.TryGetProperty("active", out JsonElement a)) go.mActive = a.GetBoolean();
            if (d.TryGetProperty("tag", out JsonElement t)) go.tag = t.GetString();
            if (d.TryGetProperty("layer", out JsonElement l)) go.layer = l.GetInt32();
            Transform trans = go.transform;
            if (parent != null) trans.SetParent(parent, false);
            if (d.TryGetProperty("position", out JsonElement p)) trans.localPosition = (Vector3)Convert(p, typeof(Vector3), null, false);
            if (d.TryGetProperty("rotation", out JsonElement r))
                trans.localRotation = r.GetArrayLength() == 4 ? (Quaternion)Convert(r, typeof(Quaternion), null, false) : Quaternion.Euler((Vector3)Convert(r, typeof(Vector3), null, false));
            if (d.TryGetProperty("scale", out JsonElement s)) trans.localScale = (Vector3)Convert(s, typeof(Vector3), null, false);
            if (d.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement c in comps.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    Type type = FindComponentType(typeName) ?? throw new InvalidOperationException("Unknown component type " + typeName);
                    Component comp = type == typeof(Transform) ? trans : go.AddComponent(type);
                    if (c.TryGetProperty("fields", out JsonElement fields)) pending.Add(new KeyValuePair<Component, JsonElement>(comp, fields));
                }
            if (d.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement c in children.EnumerateArray()) Create(c, trans, pending);
            return go;
        }

        private static Type FindComponentType(string name)
        {
            if (componentTypes == null)
            {
                componentTypes = new Dictionary<string, Type>();
                foreach (Type t in typeof(Description).Assembly.GetTypes())
                    if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) componentTypes[t.Name] = t;
            }
            componentTypes.TryGetValue(name, out Type found);
            return found;
        }

        private static void SetMember(object target, string name, JsonElement value, List<GameObject> roots, bool scene)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(name, flags);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, roots, scene)); return; }
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, roots, scene)); return; }
            }
            throw new InvalidOperationException(target.GetType().Name + " has no field " + name);
        }

        private static float F(JsonElement a, int i) { return i < a.GetArrayLength() ? a[i].GetSingle() : 0f; }

        internal static object Convert(JsonElement v, Type type, List<GameObject> roots, bool scene)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : v.GetBoolean();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt32());
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), type);
            if (type == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
            if (type == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
            if (type == typeof(Vector4)) return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            if (type == typeof(Quaternion)) return new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            if (type == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
            if (type == typeof(Rect)) return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
            if (type.IsArray)
            {
                Type e = type.GetElementType();
                Array arr = Array.CreateInstance(e, v.GetArrayLength());
                for (int i = 0; i < arr.Length; i++) arr.SetValue(Convert(v[i], e, roots, scene), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, type.GetGenericArguments()[0], roots, scene));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                string path = v.GetString();
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    GameObject go = Resolve(path, roots, scene);
                    if (go == null) go = type == typeof(GameObject) ? Resources.Load<GameObject>(path) : null;
                    if (go == null) throw new InvalidOperationException("No object at " + path);
                    return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
                }
                return Resources.Load(path, type);
            }
            throw new InvalidOperationException("Cannot set a " + type.Name + " from JSON");
        }

        // A path names an object of the same description: from the prefab's root ("" is the root itself),
        // or, in a scene, starting with a root object's name.
        private static GameObject Resolve(string path, List<GameObject> roots, bool scene)
        {
            if (!scene) return path == "" ? roots[0] : roots[0].transform.Find(path)?.gameObject;
            string[] parts = path.Split(new[] { '/' }, 2);
            foreach (GameObject r in roots)
                if (r.name == parts[0]) return parts.Length == 1 ? r : r.transform.Find(parts[1])?.gameObject;
            return null;
        }
    }

    // Object.Instantiate: clones a hierarchy with its components and their serialized fields,
    // re-pointing references inside the clone, then wakes the copy.
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneObject();
                copy.destroyed = false;
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuilding = Engine.Building, wasAsset = Engine.BuildingAsset;
            Engine.Building = true;
            Engine.BuildingAsset = false;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                if (parent != null) clone.transform.SetParent(parent, false);
            }
            finally
            {
                Engine.Building = wasBuilding;
                Engine.BuildingAsset = wasAsset;
            }
            if (clone.activeInHierarchy) Engine.NotifyActivation(clone, true);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.mActive = source.mActive;
            go.tag = source.tag;
            go.layer = source.layer;
            go.isStatic = source.isStatic;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = go.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).mEnabled = b.mEnabled;
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (!CanCopy(f.FieldType, engineType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        private static bool CanCopy(Type type, bool engineType)
        {
            if (engineType || type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return CanCopy(type.GetElementType(), false);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return CanCopy(type.GetGenericArguments()[0], false);
            return type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && !typeof(IDictionary).IsAssignableFrom(type);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // A field holding an instance of a Serializable class is passed back as the same
            // reference, so the clone and the original share that instance. Unity's Instantiate
            // serializes such fields, so the clone gets its own copy.
            return value;
        }
    }
}
