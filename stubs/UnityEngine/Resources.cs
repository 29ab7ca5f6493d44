// Stand-in for Unity's Resources (UnityEngine): Load(path) reads Resources/<path>.json (a prefab or
// an asset) or Resources/<path>.txt (a TextAsset) beside the program. See README.md for the format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>
        /// Unity merges every folder named Resources in the project; this stub looks only in the
        /// one Resources folder under the program's base directory.
        /// </summary>
        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        /// <summary>
        /// Unity's Resources has no such member; this empties the path cache, so later loads read
        /// the files again.
        /// </summary>
        internal static void Reset() { cache.Clear(); }

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object cached) && cached) { return cached; }
            string file = Path.Combine(Root, path);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Object loaded = null;
            if (File.Exists(file + ".json")) { loaded = ResourceReader.Read(name, File.ReadAllText(file + ".json")); }
            else if (File.Exists(file + ".txt")) { loaded = new TextAsset { name = name, text = File.ReadAllText(file + ".txt") }; }
            cache[path] = loaded;
            return loaded;
        }

        public static T Load<T>(string path) where T : Object { return ResourceReader.Adapt(Load(path), typeof(T)) as T; }
    }

    /// <summary>
    /// A prefab is { "name", "tag", "layer", "active", "position", "rotation" (Euler), "scale",
    /// "components": [ { "type": "X", field: value } ], "children": [ ... ] }; an asset is
    /// { "type": "X", field: value }. A string in a field of an Object type is a Resources path, or
    /// "./a/b" for an object inside the same prefab.
    /// </summary>
    static class ResourceReader
    {
        static readonly object Deferred = new object();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        class Context
        {
            public GameObject root;
            public readonly List<Action> deferred = new List<Action>();
        }

        internal static Object Read(string name, string text)
        {
            JsonDocumentOptions options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using (JsonDocument doc = JsonDocument.Parse(text, options))
            {
                JsonElement e = doc.RootElement;
                Context ctx = new Context();
                if (e.TryGetProperty("type", out JsonElement typeName) && !e.TryGetProperty("components", out _))
                {
                    Object asset = (Object)Activator.CreateInstance(FindType(typeName.GetString()), true);
                    asset.name = name;
                    SetMembers(asset, e, ctx);
                    return asset;
                }
                GameObject go = ReadGameObject(e, null, ctx, name);
                ctx.root = go;
                foreach (Action a in ctx.deferred) { a(); }
                return go;
            }
        }

        static GameObject ReadGameObject(JsonElement e, Transform parent, Context ctx, string defaultName)
        {
            GameObject go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName, true);
            if (e.TryGetProperty("tag", out JsonElement tag)) { go.tag = tag.GetString(); }
            if (e.TryGetProperty("layer", out JsonElement layer)) { go.layer = layer.GetInt32(); }
            if (e.TryGetProperty("active", out JsonElement active)) { go.active = active.GetBoolean(); }
            Transform t = go.transform;
            if (e.TryGetProperty("position", out JsonElement p)) { t.localPositionValue = (Vector3)Convert(p, typeof(Vector3), ctx, null); }
            if (e.TryGetProperty("rotation", out JsonElement r)) { t.localRotationValue = Quaternion.Euler((Vector3)Convert(r, typeof(Vector3), ctx, null)); }
            if (e.TryGetProperty("scale", out JsonElement s)) { t.localScaleValue = (Vector3)Convert(s, typeof(Vector3), ctx, null); }
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            if (e.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement c in components.EnumerateArray())
                {
                    Type type = FindType(c.GetProperty("type").GetString());
                    Component component = type == typeof(Transform) ? t : go.AddComponent(type);
                    SetMembers(component, c, ctx);
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray()) { ReadGameObject(child, t, ctx, "GameObject"); }
            }
            return go;
        }

        static void SetMembers(object target, JsonElement e, Context ctx)
        {
            foreach (JsonProperty p in e.EnumerateObject())
            {
                if (p.Name == "type") { continue; }
                MemberInfo member = FindMember(target.GetType(), p.Name);
                if (member == null) { throw new InvalidDataException(target.GetType().Name + " has no member " + p.Name); }
                FieldInfo field = member as FieldInfo;
                PropertyInfo property = member as PropertyInfo;
                Type type = field != null ? field.FieldType : property.PropertyType;
                Action<object> assign = v =>
                {
                    if (field != null) { field.SetValue(target, v); }
                    else { property.SetValue(target, v); }
                };
                object value = Convert(p.Value, type, ctx, assign);
                if (value != Deferred) { assign(value); }
            }
        }

        static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null) { return f; }
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) { return p; }
            }
            return null;
        }

        static object Convert(JsonElement v, Type t, Context ctx, Action<object> late)
        {
            if (v.ValueKind == JsonValueKind.Null) { return null; }
            if (t == typeof(string)) { return v.GetString(); }
            if (t == typeof(bool)) { return v.GetBoolean(); }
            if (t.IsEnum) { return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt32()); }
            if (t.IsPrimitive) { return System.Convert.ChangeType(v.GetDouble(), t); }
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color) || t == typeof(Quaternion))
            {
                float[] f = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                float At(int i) => i < f.Length ? f[i] : 0f;
                if (t == typeof(Vector2)) { return new Vector2(At(0), At(1)); }
                if (t == typeof(Vector3)) { return new Vector3(At(0), At(1), At(2)); }
                if (t == typeof(Vector4)) { return new Vector4(At(0), At(1), At(2), At(3)); }
                if (t == typeof(Color)) { return new Color(At(0), At(1), At(2), f.Length > 3 ? f[3] : 1f); }
                return f.Length == 4 ? new Quaternion(f[0], f[1], f[2], f[3]) : Quaternion.Euler(At(0), At(1), At(2));
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type elementType = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                JsonElement[] items = v.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(elementType, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    int index = i;
                    object item = Convert(items[i], elementType, ctx, x => array.SetValue(x, index));
                    if (item != Deferred) { array.SetValue(item, i); }
                }
                if (t.IsArray) { return array; }
                IList list = (IList)Activator.CreateInstance(t);
                if (items.Any(x => x.ValueKind == JsonValueKind.String && x.GetString().StartsWith("./")))
                {
                    ctx.deferred.Add(() => { foreach (object x in array) { list.Add(x); } });
                }
                else
                {
                    foreach (object x in array) { list.Add(x); }
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.String)
            {
                string path = v.GetString();
                if (path.StartsWith("./"))
                {
                    ctx.deferred.Add(() =>
                    {
                        string local = path.Substring(2);
                        Transform found = local.Length == 0 ? ctx.root.transform : ctx.root.transform.Find(local);
                        if (found == null) { throw new InvalidDataException("No object " + path + " in prefab " + ctx.root.name); }
                        late(Adapt(found.gameObject, t));
                    });
                    return Deferred;
                }
                return Adapt(Resources.Load(path), t);
            }
            throw new InvalidDataException("Cannot read a " + t.Name + " from " + v);
        }

        internal static object Adapt(Object o, Type t)
        {
            if (ReferenceEquals(o, null) || t.IsInstanceOfType(o)) { return o; }
            if (o is GameObject go && typeof(Component).IsAssignableFrom(t)) { return go.GetComponent(t); }
            if (o is Component c && t == typeof(GameObject)) { return c.gameObject; }
            return null;
        }

        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type cached)) { return cached; }
            Type found = Search(name);
            if (found == null)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().ToArray())
                {
                    foreach (AssemblyName reference in a.GetReferencedAssemblies())
                    {
                        try { Assembly.Load(reference); } catch (Exception) { }
                    }
                }
                found = Search(name);
            }
            if (found == null) { throw new InvalidDataException("Unknown type " + name); }
            types[name] = found;
            return found;
        }

        static Type Search(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                Type t = all.FirstOrDefault(x => typeof(Object).IsAssignableFrom(x) && (x.FullName == name || x.Name == name));
                if (t != null) { return t; }
            }
            return null;
        }
    }
}
