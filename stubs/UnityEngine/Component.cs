// Stands in for the Unity engine: Component and Behaviour (a part of a GameObject; enabled state).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner != null ? owner.transform : null; } }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        /// <summary>
        /// This reads and writes the owner's tag, so any string is kept here, unlike Unity, whose
        /// setter throws when the tag is not defined.
        /// </summary>
        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public Component GetComponent(string type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

        // Removes this component from its object (OnDisable/OnDestroy for a MonoBehaviour).
        internal void DestroyComponent(bool withObject = false)
        {
            if (destroyed) return;
            if (!withObject && this is Transform)
            {
                Debug.LogError("Destroying the Transform of a GameObject is not allowed.");
                return;
            }
            MonoBehaviour mb = this as MonoBehaviour;
            if (mb != null) EngineLoop.Removed(mb);
            OnObjectDestroyed();
            if (!withObject && owner != null) owner.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null) EngineLoop.EnabledChanged(mb);
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && !destroyed && owner != null && owner.activeInHierarchy; } }
    }
}
