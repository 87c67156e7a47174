// Stand-in for the Unity engine, written for this project: UnityEvent and UnityEvent<T>, with the
// listeners added by scripts and the persistent ones that a scene sets (as the inspector would).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>Calls set on the event in the editor: a target object, a method name and the inspector's
        /// argument if one was set (given instead of the event's own), kept by Instantiate.</summary>
        internal readonly List<(Object target, string method, object argument)> persistent = new List<(Object, string, object)>();

        public void RemoveAllListeners() => ClearRuntime();

        internal abstract void ClearRuntime();

        internal void AddPersistentListener(Object target, string method, object argument = null) => persistent.Add((target, method, argument));

        protected void InvokePersistent(object argument)
        {
            foreach (var (target, method, set) in persistent.ToArray())
            {
                if (!Object.IsAlive(target)) continue;
                object arg = set ?? argument;
                MethodInfo m = arg == null ? Messages.Find(target.GetType(), method) : Messages.FindForMessage(target.GetType(), method, arg);
                if (m == null) { Debug.LogError($"Missing method {method} on {target.name}"); continue; }
                Messages.Invoke(target, m, m.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { arg });
            }
        }

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var (target, method, argument) in persistent)
                copy.persistent.Add((target != null && map.TryGetValue(target, out Object mapped) ? mapped : target, method, argument));
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        internal override void ClearRuntime() => calls.Clear();

        public void Invoke()
        {
            InvokePersistent(null);
            foreach (UnityAction call in calls.ToArray())
            {
                // A listener that throws is only logged here and the later listeners still run,
                // unlike Unity, where the exception leaves Invoke and the remaining listeners are
                // skipped.
                try { call(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        internal override void ClearRuntime() => calls.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                // As in the parameterless event, a throwing listener is logged and the loop goes
                // on, where Unity would let the exception out of Invoke.
                try { call(arg0); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
