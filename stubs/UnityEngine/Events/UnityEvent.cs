// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent and its generic forms).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // Holds listeners in the order they were added; Invoke runs a copy of the list so a listener may change it.
    public abstract class UnityEventBase<TAction> where TAction : class
    {
        readonly List<TAction> _listeners = new List<TAction>();

        public void AddListener(TAction call) { if (call != null) _listeners.Add(call); }
        public void RemoveListener(TAction call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        protected TAction[] Listeners() { return _listeners.ToArray(); }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var a in Listeners()) a(); }
    }

    [System.Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var a in Listeners()) a(arg0); }
    }

    [System.Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1) { foreach (var a in Listeners()) a(arg0, arg1); }
    }

    [System.Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var a in Listeners()) a(arg0, arg1, arg2); }
    }

    [System.Serializable]
    public abstract class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (var a in Listeners()) a(arg0, arg1, arg2, arg3); }
    }
}
