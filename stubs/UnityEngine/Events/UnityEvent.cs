// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent and UnityEvent<T0>, with the calls a data file wires to them).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [Serializable]
    public class ArgumentCache
    {
        [SerializeField] Object m_ObjectArgument;
        [SerializeField] int m_IntArgument;
        [SerializeField] float m_FloatArgument;
        [SerializeField] string m_StringArgument;
        [SerializeField] bool m_BoolArgument;

        internal object Value(PersistentListenerMode mode, out Type type)
        {
            switch (mode)
            {
                case PersistentListenerMode.Object: type = m_ObjectArgument != null ? m_ObjectArgument.GetType() : typeof(Object); return m_ObjectArgument;
                case PersistentListenerMode.Int: type = typeof(int); return m_IntArgument;
                case PersistentListenerMode.Float: type = typeof(float); return m_FloatArgument;
                case PersistentListenerMode.String: type = typeof(string); return m_StringArgument;
                default: type = typeof(bool); return m_BoolArgument;
            }
        }
    }

    // A call set up in the editor and kept in the data: a method of a target object, with the event's argument or a fixed one.
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] Object m_Target;
        [SerializeField] string m_MethodName;
        [SerializeField] PersistentListenerMode m_Mode;
        [SerializeField] ArgumentCache m_Arguments = new ArgumentCache();

        /// <summary>
        /// Every stored call that has a target and a method name runs here, because no call state
        /// is kept; Unity skips a call whose state in the data is Off.
        /// </summary>
        internal void Invoke(object[] eventArgs, Type[] eventTypes)
        {
            if (m_Target == null || string.IsNullOrEmpty(m_MethodName))
                return;
            object[] args;
            Type[] types;
            if (m_Mode == PersistentListenerMode.EventDefined)
            {
                args = eventArgs;
                types = eventTypes;
            }
            else if (m_Mode == PersistentListenerMode.Void)
            {
                args = new object[0];
                types = Type.EmptyTypes;
            }
            else
            {
                Type type;
                args = new[] { m_Arguments.Value(m_Mode, out type) };
                types = new[] { type };
            }
            for (Type t = m_Target.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != m_MethodName || !Fits(m.GetParameters(), types))
                        continue;
                    try
                    {
                        m.Invoke(m.IsStatic ? null : m_Target, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }

        static bool Fits(ParameterInfo[] ps, Type[] types)
        {
            if (ps.Length != types.Length)
                return false;
            for (int i = 0; i < ps.Length; i++)
                if (!ps[i].ParameterType.IsAssignableFrom(types[i]))
                    return false;
            return true;
        }
    }

    [Serializable]
    public class PersistentCallGroup
    {
        [SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();

        internal List<PersistentCall> Calls { get { return m_Calls; } }
    }

    // Invoke runs the calls from the data first, then the listeners code added, in the order they were added.
    public abstract class UnityEventBase<TAction> where TAction : class
    {
        // Protected, so a data file reaches it through the event class that derives from this one.
        [SerializeField] protected PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        [NonSerialized] readonly List<TAction> _listeners = new List<TAction>();

        public void AddListener(TAction call) { if (call != null) _listeners.Add(call); }
        /// <summary>
        /// Removes only the first listener equal to the one given, unlike Unity, which removes
        /// every runtime listener with the same target and method.
        /// </summary>
        public void RemoveListener(TAction call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        // A copy of the list, so a listener may change it.
        protected TAction[] Listeners(object[] eventArgs, Type[] eventTypes)
        {
            if (m_PersistentCalls != null)
                foreach (var call in m_PersistentCalls.Calls.ToArray())
                    call.Invoke(eventArgs, eventTypes);
            return _listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var a in Listeners(new object[0], Type.EmptyTypes)) a(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var a in Listeners(new object[] { arg0 }, new[] { typeof(T0) })) a(arg0); }
    }
}
