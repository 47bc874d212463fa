// Stand-in for the Unity engine (not Unity's code): MonoBehaviour, coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, startQueued;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            // An inactive object gets a coroutine that is already done, with no message. Unity
            // instead logs an error that the coroutine couldn't be started.
            if (!gameObject.activeInHierarchy) { co.done = true; return co; }
            World.Coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in World.Coroutines) if (co.owner == this && co.root == routine) co.done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in World.Coroutines) if (co.owner == this) co.done = true;
        }

        public void Invoke(string methodName, float time) => World.Invokes.Add(new World.PendingInvoke(this, methodName, Time.time + time));
        public void CancelInvoke() => World.Invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => World.Invokes.RemoveAll(i => i.target == this && i.method == methodName);
        public bool IsInvoking(string methodName) => World.Invokes.Exists(i => i.target == this && i.method == methodName);
        public bool IsInvoking() => World.Invokes.Exists(i => i.target == this);
    }

    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until - 1e-5f;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private float resumeAt = float.MinValue;
        private Coroutine waitingFor;
        internal bool waitsEndOfFrame;
        private int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool Ready =>
            !done && lastFrame != Time.frameCount && !waitsEndOfFrame && Time.time >= resumeAt - 1e-5f && (waitingFor == null || waitingFor.done);

        // Runs the routine until its next yield.
        internal void Step()
        {
            lastFrame = Time.frameCount;
            waitingFor = null;
            waitsEndOfFrame = false;
            resumeAt = float.MinValue;
            while (!done)
            {
                if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { done = true; Debug.LogError(e.ToString()); return; }
                if (top is CustomYieldInstruction)
                {
                    if (more) return;
                    stack.Pop();
                    continue;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: waitsEndOfFrame = true; return;
                    case Coroutine c: if (!c.done) { waitingFor = c; return; } continue;
                    case CustomYieldInstruction cy: stack.Push(cy); if (cy.keepWaiting) return; stack.Pop(); continue;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return;
                }
            }
        }

        internal void StepEndOfFrame()
        {
            waitsEndOfFrame = false;
            lastFrame = -1;
            Step();
        }
    }
}
