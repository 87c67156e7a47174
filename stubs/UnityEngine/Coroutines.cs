// Stand-in for the Unity engine, written for this project: coroutines and the yield instructions,
// resumed by the frame loop at the points where Unity resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each Coroutine keeps a stack of enumerators. Advance steps the top one until it yields,
    /// pushes nested enumerators and waiting custom instructions, and records a Wake kind with its
    /// wake time or awaited coroutine. Scheduler.Resume is called with one phase; it asks each
    /// coroutine whose owner is alive whether it is Ready in that phase, advances it if so, and
    /// then drops finished coroutines and those with dead owners. RunInvokes fires due invocations
    /// on active objects, moves repeating ones forward by their rate, and stops tracking behaviours
    /// that are dead or have no invocations left.
    /// </summary>
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float seconds;
        private float waitUntil = -1f;

        public WaitForSecondsRealtime(float time) { seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + seconds;
                if (Time.realtimeSinceStartup < waitUntil) return true;
                waitUntil = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wake { NextFrame, Time, EndOfFrame, FixedUpdate, Other }

        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal Wake wake = Wake.NextFrame;
        internal float wakeTime;
        internal Coroutine waitingFor;
        private int yieldFrame;
        private bool running;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
            stack.Clear();
        }

        internal bool Ready(Wake phase)
        {
            if (finished) return false;
            if (phase == Wake.NextFrame && Time.frameCount <= yieldFrame) return false;
            switch (wake)
            {
                case Wake.NextFrame: return phase == Wake.NextFrame;
                case Wake.Time: return phase == Wake.NextFrame && Time.time >= wakeTime;
                case Wake.EndOfFrame: return phase == Wake.EndOfFrame;
                case Wake.FixedUpdate: return phase == Wake.FixedUpdate;
                case Wake.Other: return phase == Wake.NextFrame && (waitingFor == null || waitingFor.finished);
            }
            return false;
        }

        /// <summary>Runs the routine until its next yield, then records what it waits for.</summary>
        internal void Advance()
        {
            if (running || finished) return;
            running = true;
            yieldFrame = Time.frameCount;
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    bool more;
                    try
                    {
                        more = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Finish();
                        return;
                    }
                    if (finished) return;
                    if (!more)
                    {
                        stack.Pop();
                        if (stack.Count == 0) { Finish(); return; }
                        continue;
                    }
                    object current = top.Current;
                    if (top is CustomYieldInstruction) { wake = Wake.NextFrame; return; }
                    switch (current)
                    {
                        case null:
                            wake = Wake.NextFrame;
                            return;
                        case WaitForSeconds w:
                            wake = Wake.Time;
                            wakeTime = Time.time + w.seconds;
                            return;
                        case WaitForEndOfFrame _:
                            wake = Wake.EndOfFrame;
                            return;
                        case WaitForFixedUpdate _:
                            wake = Wake.FixedUpdate;
                            return;
                        case Coroutine other:
                            wake = Wake.Other;
                            waitingFor = other;
                            if (other.finished) continue;
                            return;
                        case CustomYieldInstruction custom:
                            if (!custom.keepWaiting) continue;
                            stack.Push(custom);
                            wake = Wake.NextFrame;
                            return;
                        case IEnumerator nested:
                            stack.Push(nested);
                            continue;
                        default:
                            wake = Wake.NextFrame;
                            return;
                    }
                }
                Finish();
            }
            finally
            {
                running = false;
            }
        }

        private void Finish()
        {
            finished = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }
    }

    /// <summary>Resumes coroutines and runs Invoke timers for the frame loop.</summary>
    internal static class Scheduler
    {
        private static readonly List<Coroutine> active = new List<Coroutine>();
        private static readonly List<MonoBehaviour> invoking = new List<MonoBehaviour>();

        internal static void Add(Coroutine c) => active.Add(c);

        internal static void Track(MonoBehaviour mb)
        {
            if (!invoking.Contains(mb)) invoking.Add(mb);
        }

        internal static void Clear()
        {
            active.Clear();
            invoking.Clear();
        }

        internal static void Resume(Coroutine.Wake phase)
        {
            foreach (Coroutine c in active.ToArray())
            {
                if (c.finished || !Object.IsAlive(c.owner)) continue;
                if (c.Ready(phase)) c.Advance();
            }
            active.RemoveAll(c => c.finished || !Object.IsAlive(c.owner));
        }

        internal static void RunInvokes()
        {
            foreach (MonoBehaviour mb in invoking.ToArray())
            {
                if (!Object.IsAlive(mb)) continue;
                foreach (MonoBehaviour.Invocation inv in mb.invocations.ToArray())
                {
                    if (!mb.invocations.Contains(inv) || Time.time < inv.dueTime) continue;
                    if (!mb.gameObject.activeInHierarchy) continue;
                    if (inv.repeatRate > 0f) inv.dueTime += inv.repeatRate;
                    else mb.invocations.Remove(inv);
                    Messages.Invoke(mb, inv.method, Array.Empty<object>());
                }
            }
            invoking.RemoveAll(mb => !Object.IsAlive(mb) || mb.invocations.Count == 0);
        }
    }
}
