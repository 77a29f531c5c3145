// Stands in for the Unity engine: the player loop.
// A start program or a test runs frames with UnityEngine.EngineLoop.RunFrame() (one frame; Time advances by
// EngineLoop.FrameStep seconds, times Time.timeScale) or EngineLoop.RunFrames(n). A frame runs, in order: Start of new
// behaviours, FixedUpdate (as often as Time.fixedDeltaTime fits), Update, coroutines, LateUpdate, OnPostRender of the
// behaviours on a camera (its frame rendered; nothing is drawn), WaitForEndOfFrame coroutines, OnGUI once for each input event (Event.current set to it) and once to repaint, the Destroy calls that are due, and a scene load asked for during the frame. Application.Quit sends
// OnApplicationQuit and sets EngineLoop.QuitRequested, for the start program to stop.
// Awake and OnEnable run when a behaviour is added to an object active in the hierarchy or its object becomes so;
// OnDisable when it is disabled or its object deactivated; OnDestroy when it is destroyed (if it had awoken).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float FrameStep = 1f / 60f;

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static float fixedTime;

        internal static bool InFrame { get; private set; }

        // Set by Application.Quit.
        public static bool QuitRequested { get; private set; }

        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.awoken && !mb.destroyed && mb.owner.Running) Messages.Send(mb, "OnApplicationQuit", null);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static void RunFrame()
        {
            InFrame = true;
            try
            {
                Time.Advance(FrameStep);
                StartPending();

                float frameDelta = Time.deltaTime;
                while (fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    fixedTime += Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    foreach (MonoBehaviour mb in behaviours.ToList())
                        if (mb.started && mb.isActiveAndEnabled && mb.owner.Running) Messages.Send(mb, "FixedUpdate", null);
                    Resume(r => r.waitFor is WaitForFixedUpdate);
                }
                Time.deltaTime = frameDelta;

                foreach (MonoBehaviour mb in behaviours.ToList())
                {
                    if (!mb.isActiveAndEnabled || !mb.owner.Running) continue;
                    if (!mb.started) CallStart(mb);
                    if (mb.isActiveAndEnabled) Messages.Send(mb, "Update", null);
                }
                Resume(ReadyInUpdate);
                foreach (MonoBehaviour mb in behaviours.ToList())
                    if (mb.started && mb.isActiveAndEnabled && mb.owner.Running) Messages.Send(mb, "LateUpdate", null);
                foreach (MonoBehaviour mb in behaviours.ToList())
                    if (mb.started && mb.isActiveAndEnabled && mb.owner.Running && mb.GetComponent<Camera>() != null) Messages.Send(mb, "OnPostRender", null);
                Resume(r => r.waitFor is WaitForEndOfFrame);
                Input.ReleaseTapped();
                foreach (Event ev in Input.TakeEvents()) SendGUI(ev);
                GUI.ButtonsDrawn.Clear();
                GUI.LabelsDrawn.Clear();
                SendGUI(new Event { type = EventType.Repaint });
                GUI.PressButton(null);

                foreach (KeyValuePair<Object, float> d in pendingDestroy.ToList())
                {
                    if (d.Value > Time.time) continue;
                    pendingDestroy.Remove(d);
                    Object.DestroyNow(d.Key);
                }
            }
            finally
            {
                InFrame = false;
            }
            SceneManagement.SceneManager.RunPendingLoad();
        }

        static void SendGUI(Event ev)
        {
            Event.current = ev;
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && mb.isActiveAndEnabled && mb.owner.Running) Messages.Send(mb, "OnGUI", null);
            Event.current = null;
        }

        static void StartPending()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.started && mb.isActiveAndEnabled && mb.owner.Running) CallStart(mb);
        }

        static void CallStart(MonoBehaviour mb)
        {
            mb.started = true;
            IEnumerator routine = Messages.Send(mb, "Start", null) ? Messages.LastResult as IEnumerator : null;
            if (routine != null) mb.StartCoroutine(routine);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        // ---- lifecycle ----

        // A behaviour added to an object: Awake and OnEnable if the object is active in the scene.
        internal static void Added(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            behaviours.Add(mb);
            if (mb.owner.Running) Wake(mb);
        }

        // Registers the behaviours of a tree built by Instantiate or Resources (fields already set), then wakes them.
        internal static void AddedTree(GameObject root)
        {
            foreach (GameObject go in Tree(root))
                foreach (Component c in go.components)
                    if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
            Activate(root);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake", null);
            }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.owner.Running)
            {
                mb.onEnableCalled = true;
                Messages.Send(mb, "OnEnable", null);
            }
        }

        // The object became active: Awake/OnEnable on the behaviours of the tree that are now active in the scene.
        internal static void Activate(GameObject go)
        {
            foreach (GameObject g in Tree(go))
            {
                if (!g.Running) continue;
                foreach (Component c in g.components.ToList())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed && g.Running) Wake(mb);
                }
            }
        }

        // The object is about to become inactive: OnDisable on the enabled behaviours of the tree; coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject g in Tree(go))
                foreach (Component c in g.components.ToList())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null) continue;
                    StopRoutines(r => r.owner == mb);
                    if (mb.onEnableCalled)
                    {
                        mb.onEnableCalled = false;
                        Messages.Send(mb, "OnDisable", null);
                    }
                }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.owner == null || !mb.owner.Running) return;
            if (mb.enabled) Wake(mb);
            else if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Messages.Send(mb, "OnDisable", null);
            }
        }

        internal static void Removed(MonoBehaviour mb)
        {
            StopRoutines(r => r.owner == mb);
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Messages.Send(mb, "OnDisable", null);
            }
            if (mb.awoken) Messages.Send(mb, "OnDestroy", null);
            behaviours.Remove(mb);
        }

        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
                foreach (GameObject g in Tree(child.gameObject))
                    yield return g;
        }

        // ---- coroutines ----

        internal static void StartRoutine(Coroutine co)
        {
            routines.Add(co);
            Step(co);
        }

        internal static void StopRoutines(Predicate<Coroutine> which)
        {
            foreach (Coroutine co in routines.Where(r => which(r)).ToList())
            {
                co.done = true;
                routines.Remove(co);
            }
        }

        static bool ReadyInUpdate(Coroutine r)
        {
            if (r.waitFor == null) return Time.frameCount > r.waitFrame;
            WaitForSeconds seconds = r.waitFor as WaitForSeconds;
            if (seconds != null) return Time.time >= r.resumeAt;
            Coroutine inner = r.waitFor as Coroutine;
            if (inner != null) return inner.done;
            AsyncOperation op = r.waitFor as AsyncOperation;
            if (op != null) return op.isDone;
            return !(r.waitFor is WaitForEndOfFrame) && !(r.waitFor is WaitForFixedUpdate);
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in routines.ToList())
                if (!co.done && ready(co)) Step(co);
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested at once.
        static void Step(Coroutine co)
        {
            co.waitFor = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    co.stack.Clear();
                }
                if (!more)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        routines.Remove(co);
                    }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitFor = current;
                co.waitFrame = Time.frameCount;
                WaitForSeconds seconds = current as WaitForSeconds;
                if (seconds != null) co.resumeAt = Time.time + seconds.seconds;
                return;
            }
        }
    }

    // Calls a method of a behaviour by name (private or public, declared on the class or a base class); cached per type.
    internal static class Messages
    {
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        internal static object LastResult;

        static MethodInfo[] Find(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!cache.TryGetValue(type, out byName)) cache[type] = byName = new Dictionary<string, MethodInfo[]>();
            MethodInfo[] found;
            if (!byName.TryGetValue(name, out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
                byName[name] = found = list.ToArray();
            }
            return found;
        }

        // Calls the most derived method of that name taking no argument (or, given a value, one that takes it);
        // false if there is none. An exception in it is logged, as the engine does.
        internal static bool Send(MonoBehaviour mb, string name, object value, bool withValue = false)
        {
            LastResult = null;
            foreach (MethodInfo m in Find(mb.GetType(), name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && (!withValue || (value == null ? ps[0].ParameterType.IsValueType : !ps[0].ParameterType.IsInstanceOfType(value))))
                    continue;
                try
                {
                    LastResult = m.Invoke(mb, ps.Length == 0 ? null : new[] { value });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return true;
            }
            return false;
        }

        internal static object Call(MonoBehaviour mb, string name, object value)
        {
            return Send(mb, name, value, value != null) ? LastResult : null;
        }
    }
}
