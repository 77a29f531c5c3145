// Stands in for the Unity engine: UnityEngine.Object (identity, Instantiate, Destroy, Find; a destroyed object equals null).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;

        [NonSerialized] internal int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        // For an object made without running its constructor.
        internal void InitIdentity()
        {
            instanceId = System.Threading.Interlocked.Increment(ref nextId);
            objectName = "";
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return instanceId; }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return Same(this, (Object)other);
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        static bool Same(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Same(a, b); }
        public static bool operator !=(Object a, Object b) { return !Same(a, b); }
        public static implicit operator bool(Object o) { return IsAlive(o); }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored here. Unity refuses to destroy an asset and logs an
        /// error unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (!IsAlive(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null) { go.DestroyTree(); return; }
            Component c = obj as Component;
            if (c != null) { c.DestroyComponent(); return; }
            obj.OnObjectDestroyed();
            obj.destroyed = true;
        }

        internal virtual void OnObjectDestroyed() { }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            // The stub marks the root of the target's hierarchy even when the target is a child.
            // Unity applies DontDestroyOnLoad only to root GameObjects, or to components on them,
            // and otherwise logs a warning.
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- Find ----
        public static T[] FindObjectsOfType<T>() where T : Object { return FindAll(typeof(T)).Cast<T>().ToArray(); }

        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in GameObject.Live.ToList())
            {
                if (!go || go.IsTemplate || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToList())
                    if (c && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
