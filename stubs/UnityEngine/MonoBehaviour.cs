// Stands in for the Unity engine: MonoBehaviour (coroutines, print) and the yield instructions.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's MonoBehaviour, this stub has no Invoke, InvokeRepeating, CancelInvoke or
    /// IsInvoking, so delayed calls have to go through coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        // Player loop state (see EngineLoop).
        [NonSerialized] internal bool awoken, onEnableCalled, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return StartRoutine(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Messages.Call(this, methodName, value) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartRoutine(routine, methodName);
        }

        Coroutine StartRoutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.Running)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine, methodName);
            EngineLoop.StartRoutine(co);
            return co;
        }

        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopRoutines(c => c.owner == this && c.root == routine); }
        public void StopCoroutine(Coroutine routine) { EngineLoop.StopRoutines(c => c == routine); }
        public void StopCoroutine(string methodName) { EngineLoop.StopRoutines(c => c.owner == this && c.methodName == methodName); }
        public void StopAllCoroutines() { EngineLoop.StopRoutines(c => c.owner == this); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object waitFor;
        internal int waitFrame;
        internal float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            this.owner = owner;
            this.root = root;
            this.methodName = methodName;
            stack.Push(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>
    /// Unity's AsyncOperation also has a completed event, allowSceneActivation and priority, but
    /// this stub has none of them, so callers can only poll isDone and progress.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressValue;
        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : progressValue; } }

        internal void Complete() { done = true; }
    }
}
