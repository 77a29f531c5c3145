// Stands in for the Unity engine: Resources and TextAsset, reading the game's data files.
// The data root is the folder named by GAME_RESOURCES_DIR, else "Resources" beside the running assembly.
// <path>.json holds a prefab ({"name","active","tag","layer","transform","components":[{"type","enabled","fields"}],"children"})
// or an asset ({"type","fields"}); field values may be {"$ref":"other/path"} or {"$obj":"Child/Path","$component":"Type"}.
// <path>.txt/.xml/.bytes (and .json asked for as a TextAsset) load as a TextAsset. Art (Sprite, Texture, Material, ...)
// with no file is a blank placeholder; a prefab or asset with no file is null. A loaded prefab is a template: it gets no
// Awake/Update and is not found by Find until instantiated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        public static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Resources") : dir;
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            Type type = systemTypeInstance ?? typeof(Object);
            bool asComponent = typeof(Component).IsAssignableFrom(type);
            Object asset = LoadFile(path, type == typeof(TextAsset));
            // Art with no file comes back as a blank object named after the last part of the path.
            // It is cached per type and path, so repeated loads share one object. Unity's
            // Resources.Load gives null for any path that holds no asset.
            if (asset == null && IsArt(type)) asset = Placeholder(path, type);
            if (asset == null) return null;
            if (asComponent && asset is GameObject) return ((GameObject)asset).GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            path = path.Replace('\\', '/').Trim('/');
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                    T asset = Load(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), typeof(T)) as T;
                    if (asset != null && !found.Contains(asset)) found.Add(asset);
                }
            }
            else
            {
                T asset = Load(path, typeof(T)) as T;
                if (asset != null) found.Add(asset);
            }
            return found.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            // Only two sources are listed: objects this stub cached from files, and live
            // GameObjects with their components. A loaded prefab gives just its root GameObject,
            // not its children or components. Unity lists every loaded object of the type,
            // including the components of loaded prefabs.
            List<T> found = cache.Values.OfType<T>().Where(o => o).ToList();
            foreach (GameObject go in GameObject.Live.ToList())
            {
                if (go is T && !found.Contains(go as T)) found.Add(go as T);
                found.AddRange(go.components.OfType<T>().Where(c => c && !found.Contains(c)));
            }
            return found.ToArray();
        }

        // Nothing is held that is not referenced elsewhere; the loaded files stay cached.
        public static AsyncOperation UnloadUnusedAssets()
        {
            // The operation is already complete when it is returned and has freed nothing. Unity's
            // operation finishes later, once the unload has run.
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only cache entries that hold this exact object are dropped. The object itself stays
            // usable, and the next Load of its path reads the file again as a new object. Unity
            // instead frees the asset's memory and logs an error when given a GameObject or a
            // component.
            foreach (string key in cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
                cache.Remove(key);
        }

        // ---- files ----

        // Art the stand-in makes up when no file holds it (engine asset types other than prefabs and text).
        static bool IsArt(Type type)
        {
            return type.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract
                && type != typeof(Object) && !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
                && type != typeof(TextAsset);
        }

        static Object Placeholder(string path, Type type)
        {
            string key = "art:" + type.FullName + ":" + path.ToLowerInvariant();
            Object art;
            if (cache.TryGetValue(key, out art) && art) return art;
            art = (Object)Serialized.New(type);
            art.name = path.Substring(path.LastIndexOf('/') + 1);
            cache[key] = art;
            return art;
        }

        static Object LoadFile(string path, bool asText)
        {
            string key = (asText ? "text:" : "file:") + path.ToLowerInvariant();
            Object cached;
            if (cache.TryGetValue(key, out cached) && cached) return cached;
            if (!asText)
            {
                string json = Locate(path + ".json");
                if (json != null) return new Reader(path, key).Read(JObject.Parse(File.ReadAllText(json)));
            }
            foreach (string ext in textExtensions)
            {
                string file = Locate(path + ext);
                if (file == null || (ext == ".json" && !asText)) continue;
                TextAsset text = new TextAsset(File.ReadAllBytes(file));
                text.name = Path.GetFileName(path);
                cache[key] = text;
                return text;
            }
            return null;
        }

        // The file at the path under the data root; names match without regard to case, as in Unity.
        static string Locate(string relative)
        {
            string exact = Path.Combine(Root, relative);
            if (File.Exists(exact)) return exact;
            string dir = Root;
            string[] parts = relative.Split('/');
            for (int i = 0; i < parts.Length && dir != null; i++)
            {
                string[] entries = i < parts.Length - 1 ? (Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0])
                    : (Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0]);
                dir = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
            }
            return dir;
        }

        internal static Type FindType(string name)
        {
            return TypeNames.Find(name);
        }

        // Reads one data file: builds the objects, then fills their fields ($obj needs the whole tree first).
        sealed class Reader
        {
            readonly string path, key;
            readonly List<KeyValuePair<object, JObject>> pending = new List<KeyValuePair<object, JObject>>();
            GameObject root;

            internal Reader(string path, string key)
            {
                this.path = path;
                this.key = key;
            }

            internal Object Read(JObject json)
            {
                Object result;
                string typeName = (string)json["type"];
                if (typeName != null && json["components"] == null && json["children"] == null && json["transform"] == null)
                {
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Object).IsAssignableFrom(type))
                    {
                        Debug.LogError("Resources: unknown asset type " + typeName + " in " + path);
                        return null;
                    }
                    result = (Object)Serialized.New(type);
                    result.name = path.Substring(path.LastIndexOf('/') + 1);
                    pending.Add(new KeyValuePair<object, JObject>(result, json["fields"] as JObject ?? new JObject()));
                }
                else
                {
                    root = Build(json, null);
                    root.template = true;
                    if (json["name"] == null) root.name = path.Substring(path.LastIndexOf('/') + 1);
                    result = root;
                }
                cache[key] = result;
                foreach (KeyValuePair<object, JObject> p in pending) Fill(p.Key, p.Value);
                return result;
            }

            GameObject Build(JObject json, Transform parent)
            {
                GameObject go = new GameObject((string)json["name"] ?? "GameObject");
                if (parent != null) go.transform.SetParentRaw(parent);
                go.SetActiveRaw(json["active"] == null || (bool)json["active"]);
                if (json["tag"] != null) go.tag = (string)json["tag"];
                if (json["layer"] != null) go.layer = (int)json["layer"];
                JObject t = json["transform"] as JObject;
                foreach (JObject c in (json["components"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    Type type = FindType((string)c["type"]);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogError("Resources: unknown component type " + c["type"] + " in " + path);
                        continue;
                    }
                    Component component;
                    if (typeof(Transform).IsAssignableFrom(type))
                    {
                        if (!type.IsInstanceOfType(go.transform)) go.ReplaceTransform((Transform)Serialized.New(type));
                        component = go.transform;
                    }
                    else
                    {
                        component = (Component)Serialized.New(type);
                        go.Attach(component);
                    }
                    if (c["enabled"] != null && component is Behaviour) ((Behaviour)component).enabled = (bool)c["enabled"];
                    pending.Add(new KeyValuePair<object, JObject>(component, c["fields"] as JObject ?? new JObject()));
                }
                if (t != null)
                {
                    if (t["localPosition"] != null) go.transform.localPosition = (Vector3)Value(t["localPosition"], typeof(Vector3), 0);
                    if (t["localEulerAngles"] != null) go.transform.localEulerAngles = (Vector3)Value(t["localEulerAngles"], typeof(Vector3), 0);
                    if (t["localRotation"] != null) go.transform.localRotation = (Quaternion)Value(t["localRotation"], typeof(Quaternion), 0);
                    if (t["localScale"] != null) go.transform.localScale = (Vector3)Value(t["localScale"], typeof(Vector3), 0);
                }
                foreach (JObject child in (json["children"] as JArray ?? new JArray()).OfType<JObject>())
                    Build(child, go.transform);
                return go;
            }

            void Fill(object target, JObject fields)
            {
                Type type = target.GetType();
                FieldInfo[] all = Serialized.Fields(type);
                HashSet<string> used = new HashSet<string>();
                foreach (FieldInfo f in all)
                {
                    JToken token = fields[f.Name];
                    if (token == null)
                        foreach (Serialization.FormerlySerializedAsAttribute old in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), true))
                            if ((token = fields[old.oldName]) != null) { used.Add(old.oldName); break; }
                    if (token == null) continue;
                    used.Add(f.Name);
                    f.SetValue(target, Value(token, f.FieldType, 0));
                }
                if (type.Assembly == typeof(Object).Assembly)
                    foreach (JProperty p in fields.Properties().Where(p => !used.Contains(p.Name)))
                    {
                        // The stand-in's own types are filled through their properties (Color color, string text, ...).
                        PropertyInfo prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                        if (prop != null && prop.CanWrite)
                        {
                            prop.SetValue(target, Value(p.Value, prop.PropertyType, 0));
                            used.Add(p.Name);
                        }
                    }
                foreach (JProperty p in fields.Properties().Where(p => !used.Contains(p.Name)))
                    Debug.LogWarning("Resources: " + type.Name + " has no serialized field " + p.Name + " (" + path + ")");
                Serialized.FillEmpty(target);
                ISerializationCallbackReceiver receiver = target as ISerializationCallbackReceiver;
                if (receiver != null) receiver.OnAfterDeserialize();
            }

            object Value(JToken token, Type type, int depth)
            {
                if (token == null || token.Type == JTokenType.Null)
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                JObject obj = token as JObject;
                if (obj != null && obj["$ref"] != null)
                    return Load((string)obj["$ref"], typeof(Object).IsAssignableFrom(type) ? type : typeof(Object));
                if (obj != null && obj["$obj"] != null) return Local(obj, type);
                if (type.IsEnum)
                    return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
                if (type == typeof(string)) return (string)token;
                if (type.IsPrimitive || type == typeof(decimal)) return token.ToObject(type);
                Type element = Serialized.ElementType(type);
                if (element != null)
                {
                    JArray items = token as JArray ?? new JArray();
                    if (type.IsArray)
                    {
                        Array arr = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(Value(items[i], element, depth), i);
                        return arr;
                    }
                    System.Collections.IList list = (System.Collections.IList)Serialized.New(type);
                    foreach (JToken item in items) list.Add(Value(item, element, depth));
                    return list;
                }
                if (obj == null && token is JValue && type.Assembly == typeof(Object).Assembly)
                {
                    // A stand-in value written as a plain number or text (a LayerMask as its mask).
                    object plain = ((JValue)token).Value;
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (plain == null || m.Name != "op_Implicit" || m.ReturnType != type) continue;
                        Type from = m.GetParameters()[0].ParameterType;
                        if (!from.IsPrimitive && from != typeof(string)) continue;
                        try
                        {
                            return m.Invoke(null, new[] { Convert.ChangeType(plain, from, System.Globalization.CultureInfo.InvariantCulture) });
                        }
                        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { }
                    }
                }
                if (obj == null || typeof(Object).IsAssignableFrom(type))
                {
                    Debug.LogWarning("Resources: can't read " + token + " as " + type.Name + " (" + path + ")");
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                }
                object value = Serialized.New(type);
                if (type.Assembly == typeof(Object).Assembly)
                {
                    foreach (JProperty p in obj.Properties())
                    {
                        FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        PropertyInfo prop = f == null ? type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
                        if (f != null) f.SetValue(value, Value(p.Value, f.FieldType, depth + 1));
                        else if (prop != null && prop.CanWrite) prop.SetValue(value, Value(p.Value, prop.PropertyType, depth + 1));
                        else Debug.LogWarning("Resources: " + type.Name + " has no member " + p.Name + " (" + path + ")");
                    }
                    return value;
                }
                Fill(value, obj);
                return value;
            }

            // {"$obj":"Child/GrandChild","$component":"Type"}: an object of this file's tree.
            object Local(JObject obj, Type type)
            {
                string at = (string)obj["$obj"];
                Transform t = root == null ? null : at == "" ? root.transform : root.transform.Find(at);
                if (t == null)
                {
                    Debug.LogError("Resources: no object " + at + " in " + path);
                    return null;
                }
                string componentName = (string)obj["$component"];
                if (componentName != null)
                {
                    Type ct = FindType(componentName);
                    return ct == null ? null : t.gameObject.GetComponent(ct);
                }
                if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
                if (typeof(Component).IsAssignableFrom(type)) return t.gameObject.GetComponent(type);
                return null;
            }
        }
    }

    // Finds a type by full or plain name in the loaded assemblies (the game's and the stand-ins').
    internal static class TypeNames
    {
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

        static bool IsFramework(string assembly)
        {
            return assembly.StartsWith("System") || assembly.StartsWith("Microsoft") || assembly == "netstandard" || assembly == "mscorlib"
                || assembly.StartsWith("nunit") || assembly.StartsWith("NUnit") || assembly.StartsWith("Newtonsoft");
        }

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type found;
            lock (cache)
            {
                if (cache.TryGetValue(name, out found)) return found;
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !IsFramework(a.GetName().Name)).ToArray();
                foreach (Assembly a in assemblies)
                    if ((found = a.GetType(name)) != null) break;
                if (found == null)
                    found = assemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                        .FirstOrDefault(t => t.Name == name || t.FullName == name.Replace('.', '+'));
                cache[name] = found;
            }
            return found;
        }
    }
}
