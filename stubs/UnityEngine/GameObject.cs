// Stands in for the Unity engine: GameObject (components, active state, tag, layer, Find, CreatePrimitive).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        // Every live GameObject (scene objects and loaded prefab templates), in creation order.
        internal static readonly List<GameObject> Live = new List<GameObject>();

        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] Transform transformComponent;
        [NonSerialized] bool selfActive = true;
        [NonSerialized] internal bool dontDestroyOnLoad;
        // A prefab loaded by Resources: kept out of the loop and Find until instantiated.
        [NonSerialized] internal bool template;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            transformComponent = new Transform();
            Attach(transformComponent);
            Live.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return transformComponent; } }
        /// <summary>
        /// Any int is stored in this stub, unlike Unity, which rejects a layer outside 0 to 31 with
        /// an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted in this stub, unlike Unity, whose setter throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; }

        public bool activeSelf { get { return selfActive; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                    if (!t.gameObject.selfActive) return false;
                return true;
            }
        }

        internal bool IsTemplate { get { return transformComponent.root.gameObject.template; } }

        // Active in the running scene: the loop sends messages only then.
        internal bool Running { get { return !destroyed && activeInHierarchy && !IsTemplate; } }

        internal void SetActiveRaw(bool value) { selfActive = value; }

        public void SetActive(bool value)
        {
            if (destroyed || selfActive == value) return;
            if (!value) EngineLoop.Deactivate(this);
            selfActive = value;
            if (value) EngineLoop.Activate(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                // A Transform of another kind (RectTransform) takes the place of the plain one.
                if (componentType.IsInstanceOfType(transformComponent)) return transformComponent;
                Transform t = (Transform)Activator.CreateInstance(componentType, true);
                ReplaceTransform(t);
                return t;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            EngineLoop.Added(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        internal void ReplaceTransform(Transform t)
        {
            Transform old = transformComponent;
            t.owner = this;
            t.CopyFrom(old);
            components[components.IndexOf(old)] = t;
            transformComponent = t;
            old.destroyed = true;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        internal Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }


        // Depth first, this object first; inactive objects are skipped unless asked for.
        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in GetComponents(type)) yield return c;
            foreach (Transform child in transformComponent.children.ToList())
                foreach (Component c in child.gameObject.InChildren(type, includeInactive))
                    yield return c;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
                if (t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null) return found;
                }
            return default(T);
        }

        // ---- messages ----
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Inactive objects get no messages.
            if (activeInHierarchy)
                foreach (Component c in components.ToList())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.destroyed) continue;
                    received |= Messages.Send(mb, methodName, value, true);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Live.ToList())
            {
                if (!go.Running || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parentTransform;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!name.StartsWith("/") || t.parentTransform == null)) return go;
            }
            return null;
        }

        // ---- destroy ----
        internal void DestroyTree()
        {
            if (destroyed) return;
            if (activeInHierarchy) EngineLoop.Deactivate(this);
            foreach (Transform child in transformComponent.children.ToList()) child.gameObject.DestroyTree();
            foreach (Component c in components.ToList()) c.DestroyComponent(true);
            transformComponent.SetParentRaw(null);
            Live.Remove(this);
            destroyed = true;
        }
    }
}
