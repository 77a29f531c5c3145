// Stands in for the Unity engine: its serialization rules (which fields are kept) and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Works out which fields a type keeps, as Unity would, and deep-copies them for Instantiate.
    /// Cloner.Clone first copies the GameObject tree with bare components, recording each
    /// original-to-copy pair in a map. It then copies the serialized fields of every pair, so
    /// references into the tree are redirected through the map while other references keep pointing
    /// at the originals. Copy turns null fields of the game's types into empty values and calls the
    /// serialization callbacks around each copied object. Past a depth of ten it stops, and the
    /// copy keeps its own value.
    /// </summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    internal static class Serialized
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        // The fields Unity keeps for a type: public or [SerializeField], not static, readonly or [NonSerialized],
        // of a kind it can store. The stand-in's own types keep all their state but [NonSerialized] fields.
        internal static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] fields;
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out fields)) return fields;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (!IsEngineType(t))
                        {
                            if (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
                            if (!CanStore(f.FieldType)) continue;
                        }
                        list.Add(f);
                    }
                fieldCache[type] = fields = list.ToArray();
            }
            return fields;
        }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        internal static bool CanStore(Type t)
        {
            Type element = ElementType(t);
            if (element != null) return ElementType(element) == null && CanStore(element);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (IsEngineType(t)) return true;
            return IsPlainSerializable(t);
        }

        // A [Serializable] class or struct of the game, stored by value inside its owner.
        internal static bool IsPlainSerializable(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface && !typeof(Object).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t) && (t.IsValueType || t.IsClass) && !typeof(IDictionary).IsAssignableFrom(t)
                && t != typeof(object) && !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && t.Namespace == "System.Collections.Generic");
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            object o = RuntimeHelpers.GetUninitializedObject(t);
            if (o is Object) ((Object)o).InitIdentity();
            return o;
        }

        // What Unity's serializer leaves in a field that held nothing: "" for a string, an empty list or array,
        // a new instance of a [Serializable] class (not inside an instance of the same class, which would never end).
        internal static object Empty(Type t) { return Empty(t, new List<Type>()); }

        static object Empty(Type t, List<Type> path)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (ElementType(t) != null) return New(t);
            if (!t.IsValueType && IsPlainSerializable(t) && !path.Contains(t) && path.Count < MaxDepth)
            {
                object o = New(t);
                FillEmpty(o, path);
                return o;
            }
            return null;
        }

        internal static void FillEmpty(object target) { FillEmpty(target, new List<Type>()); }

        static void FillEmpty(object target, List<Type> path)
        {
            Type type = target.GetType();
            if (IsEngineType(type)) return;
            path.Add(type);
            foreach (FieldInfo f in Fields(type))
                if (!IsEngineType(f.DeclaringType) && f.GetValue(target) == null && !typeof(Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(target, Empty(f.FieldType, path));
            path.RemoveAt(path.Count - 1);
        }

        // ---- copy ----
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            ISerializationCallbackReceiver before = src as ISerializationCallbackReceiver;
            if (before != null) before.OnBeforeSerialize();
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object value = f.GetValue(src);
                // A stand-in's own empty field stays empty.
                value = value == null && IsEngineType(f.DeclaringType) ? null : Copy(value, f.FieldType, map, depth);
                if (value != Keep) f.SetValue(dst, value);
            }
            ISerializationCallbackReceiver after = dst as ISerializationCallbackReceiver;
            if (after != null) after.OnAfterDeserialize();
        }

        // A value Copy can't copy (a dictionary, a set in a stand-in's own state): the copy keeps its own.
        internal static readonly object Keep = new object();

        internal static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return Empty(type);
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : value;
            }
            if (value is Object) return null;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return value;
            if (typeof(Delegate).IsAssignableFrom(t)) return Keep;
            Type element = ElementType(t);
            if (element != null)
            {
                IList src = (IList)value;
                if (t.IsArray)
                {
                    Array arr = Array.CreateInstance(element, src.Count);
                    for (int i = 0; i < src.Count; i++)
                    {
                        object copied = Copy(src[i], element, map, depth);
                        if (copied == Keep) return Keep;
                        arr.SetValue(copied, i);
                    }
                    return arr;
                }
                IList list = (IList)New(t);
                if (typeof(Delegate).IsAssignableFrom(element)) return list;
                foreach (object entry in src)
                {
                    object copied = Copy(entry, element, map, depth);
                    if (copied == Keep) return Keep;
                    list.Add(copied);
                }
                return list;
            }
            if (IsEngineType(t) && t.IsValueType) return value;
            if (depth >= MaxDepth || !(IsEngineType(t) || IsPlainSerializable(t))) return Keep;
            object copy = New(t);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }

    // Instantiate: copies a GameObject tree (objects, components, their serialized fields; references into the tree
    // point at the copies) or another object, then wakes the copy.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcRoot == null)
            {
                Object copy = (Object)Serialized.New(original.GetType());
                Serialized.CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(srcRoot, null, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
                Serialized.CopyFields(p.Key, p.Value, map, 0);
            root.name = srcRoot.name + "(Clone)";

            Transform t = root.transform;
            Transform srcT = srcRoot.transform;
            if (parent != null) t.SetParentRaw(parent);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldSpace)
            {
                t.position = srcT.position;
                t.rotation = srcT.rotation;
            }
            EngineLoop.AddedTree(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name);
            map[src] = go;
            go.layer = src.layer;
            go.tag = src.tag;
            go.SetActiveRaw(src.activeSelf);
            Transform st = src.transform;
            if (st.GetType() != typeof(Transform)) go.ReplaceTransform((Transform)Serialized.New(st.GetType()));
            Transform t = go.transform;
            map[st] = t;
            pairs.Add(new KeyValuePair<Component, Component>(st, t));
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (parent != null) t.SetParentRaw(parent);
            foreach (Component c in src.components)
            {
                if (c.destroyed || c is Transform) continue;
                Component copy = (Component)Serialized.New(c.GetType());
                go.Attach(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st.children)
                CopyTree(child.gameObject, t, map, pairs);
            return go;
        }
    }
}
