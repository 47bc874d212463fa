// Stand-in for the Unity engine (not Unity's code): Resources from src/Resources (JSON prefabs and assets, the art placeholder list) and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static Dictionary<string, string[]> placeholders;

        // The placeholder list: "sprite PATH W H [N | name,name,...]", "texture PATH W H", "audio PATH SECONDS", "shader NAME [PATH]".
        private static Dictionary<string, string[]> Placeholders
        {
            get
            {
                if (placeholders != null) return placeholders;
                placeholders = new Dictionary<string, string[]>();
                string file = Path.Combine(Root, "placeholders.txt");
                if (!File.Exists(file)) return placeholders;
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.Split('#')[0].Trim();
                    if (line.Length == 0) continue;
                    string[] parts = line.Split('|').Select(p => p.Trim()).ToArray();
                    placeholders[parts[1]] = parts;
                }
                return placeholders;
            }
        }

        internal static void Reset()
        {
            cache.Clear();
            placeholders = null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (type == typeof(Shader))
            {
                // A shader under Resources is listed by its name, then its path.
                string[] entry = Placeholders.Values.FirstOrDefault(p => p[0] == "shader" && p.Length > 2 && p[2] == path);
                return entry != null ? Shader.Find(entry[1]) : null;
            }
            // Unity returns null when no font lies at that path under Resources. Here every path
            // gives a Font, the same blank object each time for the same path, built through
            // GetBuiltinResource.
            if (type == typeof(Font)) return GetBuiltinResource<Font>(path);
            string json = Path.Combine(Root, path + ".json");
            if (File.Exists(json))
            {
                Object asset = Cached("json:" + path, () => LoadJson(json));
                if (type.IsInstanceOfType(asset)) return asset;
            }
            if (Placeholders.ContainsKey(path))
            {
                Object[] art = Art(path);
                return art.FirstOrDefault(type.IsInstanceOfType);
            }
            // "sheet/subName" addresses one sprite of a sheet.
            int slash = path.LastIndexOf('/');
            if (slash > 0 && Placeholders.ContainsKey(path.Substring(0, slash)))
                return Art(path.Substring(0, slash)).FirstOrDefault(o => type.IsInstanceOfType(o) && o.name == path.Substring(slash + 1));
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            if (Placeholders.ContainsKey(path)) found.AddRange(Art(path).OfType<T>());
            string prefix = path.TrimEnd('/') + "/";
            foreach (string key in Placeholders.Keys.Where(k => k.StartsWith(prefix)).OrderBy(k => k, StringComparer.Ordinal))
                found.AddRange(Art(key).OfType<T>());
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    if (Load(rel.Substring(0, rel.Length - 5), typeof(T)) is T t) found.Add(t);
                }
            return found.Distinct().ToArray();
        }

        /// <summary>
        /// Unity returns an asset that ships with the engine. Here any path gives a blank object of
        /// T, made with its parameterless constructor (public or not) and named after the path's
        /// file name without extension. It is cached, so later calls with the same path get the
        /// same object.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object =>
            (T)Cached("builtin:" + path, () => { var o = (Object)Activator.CreateInstance(typeof(T), true); o.name = Path.GetFileNameWithoutExtension(path); return o; });

        private static Object Cached(string key, Func<Object> make)
        {
            if (!cache.TryGetValue(key, out Object o) || o == null) cache[key] = o = make();
            return o;
        }

        private static string[] ArtSheet(string path)
        {
            string[] p = Placeholders[path];
            if (p[0] != "sprite" || p.Length < 4) return new string[0];
            string baseName = Path.GetFileName(path);
            if (int.TryParse(p[3], out int n)) return Enumerable.Range(0, n).Select(i => baseName + "_" + i).ToArray();
            return p[3].Split(',').Select(s => s.Trim()).ToArray();
        }

        internal static bool IsListedShader(string name) => Placeholders.TryGetValue(name, out string[] p) && p[0] == "shader";

        // A blank texture, its sprite (or sub-sprites) or a silent clip, made once per path.
        private static Object[] Art(string path)
        {
            string[] p = Placeholders[path];
            if (p[0] == "shader") return new Object[0];
            string name = Path.GetFileName(path);
            if (p[0] == "audio")
                return new Object[] { Cached("art:" + path, () => AudioClip.CreateSilent(name, Num(p[2]))) };
            string[] size = p[2].Split('x');
            int w = (int)Num(size[0]), h = (int)Num(size[1]);
            var tex = (Texture2D)Cached("art:" + path, () => new Texture2D(w, h) { name = name });
            if (p[0] == "texture") return new Object[] { tex };
            string[] subs = ArtSheet(path);
            if (subs.Length == 0)
                return new Object[] { Cached("sprite:" + path, () => MakeSprite(tex, name, new Rect(0, 0, w, h))), tex };
            float cw = (float)w / subs.Length;
            var list = new List<Object>();
            for (int i = 0; i < subs.Length; i++)
            {
                int k = i;
                list.Add(Cached($"sprite:{path}#{i}", () => MakeSprite(tex, subs[k], new Rect(k * cw, 0, cw, h))));
            }
            list.Add(tex);
            return list.ToArray();
        }

        private static Sprite MakeSprite(Texture2D tex, string name, Rect rect)
        {
            Sprite s = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), 100f);
            s.name = name;
            return s;
        }

        private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // ---- JSON assets ----
        private static Object LoadJson(string file)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
            JsonElement root = doc.RootElement;
            if (root.TryGetProperty("type", out JsonElement typeName))
            {
                Type t = FindType(typeName.GetString());
                var so = (ScriptableObject)Activator.CreateInstance(t, true);
                so.name = Path.GetFileNameWithoutExtension(file);
                if (root.TryGetProperty("fields", out JsonElement fields)) Fill(so, fields);
                return so;
            }
            World.CreatingAssets = true;
            try { return BuildPrefab(root, null); }
            finally { World.CreatingAssets = false; }
        }

        private static GameObject BuildPrefab(JsonElement e, Transform parent)
        {
            var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject");
            if (e.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
            if (e.TryGetProperty("active", out JsonElement active)) go.selfActive = active.GetBoolean();
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("position", out JsonElement pos)) go.transform.localPosition = (Vector3)Convert(pos, typeof(Vector3));
            if (e.TryGetProperty("scale", out JsonElement scl)) go.transform.localScale = (Vector3)Convert(scl, typeof(Vector3));
            if (e.TryGetProperty("components", out JsonElement comps))
                foreach (JsonProperty c in comps.EnumerateObject())
                {
                    Type t = FindType(c.Name);
                    Component comp = go.GetComponent(t) ?? go.AddComponent(t);
                    Fill(comp, c.Value);
                }
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement c in children.EnumerateArray()) BuildPrefab(c, go.transform);
            return go;
        }

        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(x => x != null).ToArray(); } })
                .FirstOrDefault(x => x.FullName == name || x.Name == name && (x.Namespace == null || x.Namespace.StartsWith("UnityEngine")));
            return types[name] = t ?? throw new InvalidOperationException("Unknown type in Resources: " + name);
        }

        private static void Fill(object target, JsonElement fields)
        {
            foreach (JsonProperty f in fields.EnumerateObject())
            {
                for (Type t = target.GetType(); t != null; t = t.BaseType)
                {
                    const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    FieldInfo fi = t.GetField(f.Name, all);
                    if (fi != null) { fi.SetValue(target, Convert(f.Value, fi.FieldType)); break; }
                    PropertyInfo pi = t.GetProperty(f.Name, all);
                    if (pi != null && pi.CanWrite) { pi.SetValue(target, Convert(f.Value, pi.PropertyType)); break; }
                    if (t.BaseType == null) throw new InvalidOperationException($"No field {f.Name} on {target.GetType().Name}");
                }
            }
        }

        private static object Convert(JsonElement v, Type type)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (type == typeof(string)) return v.GetString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum) return Enum.Parse(type, v.GetString());
            if (type.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color) || type == typeof(Vector4))
            {
                float[] a = v.EnumerateArray().Select(x => (float)x.GetDouble()).ToArray();
                float At(int i, float d) => i < a.Length ? a[i] : d;
                if (type == typeof(Vector2)) return new Vector2(At(0, 0), At(1, 0));
                if (type == typeof(Vector3)) return new Vector3(At(0, 0), At(1, 0), At(2, 0));
                if (type == typeof(Vector4)) return new Vector4(At(0, 0), At(1, 0), At(2, 0), At(3, 0));
                return new Color(At(0, 0), At(1, 0), At(2, 0), At(3, 1));
            }
            if (typeof(Object).IsAssignableFrom(type)) return Load(v.GetString(), type);
            if (type.IsArray)
            {
                Type el = type.GetElementType();
                JsonElement[] items = v.EnumerateArray().ToArray();
                Array arr = Array.CreateInstance(el, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i], el), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, type.GetGenericArguments()[0]));
                return list;
            }
            object obj = Activator.CreateInstance(type, true);
            Fill(obj, v);
            return obj;
        }
    }

    // Instantiate: copies the hierarchy and the components' serialized fields; references into the original point into the copy.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                // Unity copies a ScriptableObject through serialization, so only serialized fields
                // come across and nested serializable objects are duplicated. Here every field not
                // marked NonSerialized is copied, readonly and private ones included. Arrays get
                // new arrays, but other class-typed values that are not Unity objects, lists among
                // them, are shared with the original.
                CopyFields(so, copy, new Dictionary<object, object>(), true);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            var created = new List<GameObject>();
            GameObject root = CopyTree(source, map, created);
            root.name = source.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, position == null && worldPositionStays);
            if (position != null) root.transform.position = position.Value;
            if (rotation != null) root.transform.rotation = rotation.Value;
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) CopyFields(c, pair.Value, map, IsEngineType(c.GetType()));
            foreach (GameObject go in created) { go.isAsset = false; World.Register(go); }
            foreach (GameObject go in created)
                if (go.activeInHierarchy) foreach (Component c in go.components.ToList()) World.ComponentAdded(c);
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<GameObject> created)
        {
            World.CreatingAssets = true;
            GameObject go;
            try { go = new GameObject(src.name); }
            finally { World.CreatingAssets = false; }
            created.Add(go);
            map[src] = go;
            go.tag = src.tag;
            go.layer = src.layer;
            go.selfActive = src.selfActive;
            if (src.transform.GetType() != typeof(Transform)) go.AddComponent(src.transform.GetType());
            map[src.transform] = go.transform;
            go.transform.CopyLocal(src.transform);
            foreach (Component c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map, created);
                cc.transform.parentTransform = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, bool allFields)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Transform) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !allFields) continue;
                    if (!allFields && !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized) continue;
                    if (t == typeof(MonoBehaviour) || t == typeof(Behaviour)) continue;
                    object value = CopyValue(f.GetValue(src), map, allFields);
                    if (value != Skip) f.SetValue(dst, value);
                }
        }

        // Marks a value that Unity would not serialize: the copy keeps its own initial value.
        private static readonly object Skip = new object();

        private static object CopyValue(object v, Dictionary<object, object> map, bool shallow)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType || shallow && !(v is Array)) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object item = CopyValue(a.GetValue(i), map, shallow);
                    copy.SetValue(item == Skip ? null : item, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    object copied = CopyValue(item, map, shallow);
                    list.Add(copied == Skip ? null : copied);
                }
                return list;
            }
            if (t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(t);
                // Unity copies only the public or [SerializeField] fields of a serializable class.
                // This loop copies every instance field that reflection lists on the class,
                // private ones and ones marked NonSerialized included.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object value = CopyValue(f.GetValue(v), map, shallow);
                    if (value != Skip) f.SetValue(copy, value);
                }
                return copy;
            }
            return Skip;
        }
    }
}
