// Stand-in for the Unity engine, written for this project: Component, Behaviour and MonoBehaviour
// (messages, coroutines, Invoke by name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        internal void Attach(GameObject go) { owner = go; }

        // As in Unity, a destroyed component's object and transform can no longer be read.
        public GameObject gameObject => isDestroyed ? throw new MissingReferenceException(this) : owner;
        public Transform transform => isDestroyed ? throw new MissingReferenceException(this) : owner?.transform;

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        public bool CompareTag(string tag) => owner.CompareTag(tag);

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        /// <summary>
        /// This stub has only this three-argument overload; Unity also has SendMessage with just a
        /// name, with a name and value, and with a name and options.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) =>
            owner.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }

        /// <summary>
        /// This is internal in this stub, so scripts cannot read it; in Unity, isActiveAndEnabled
        /// is public.
        /// </summary>
        internal bool isActiveAndEnabled => enabledFlag && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awakened;
        [NonSerialized] internal bool started;
        [NonSerialized] internal bool onEnableCalled;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<Invocation> invocations = new List<Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            Scheduler.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        /// <summary>
        /// This stub has only the Coroutine overload; Unity's StopCoroutine also takes an
        /// IEnumerator or a method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => AddInvocation(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            AddInvocation(methodName, time, repeatRate);
        }

        /// <summary>
        /// This is internal in this stub, so scripts cannot cancel all their invokes at once;
        /// Unity's parameterless CancelInvoke is public.
        /// </summary>
        internal void CancelInvoke() => invocations.Clear();

        public void CancelInvoke(string methodName) => invocations.RemoveAll(i => i.method.Name == methodName);

        private void AddInvocation(string methodName, float time, float repeatRate)
        {
            MethodInfo method = Messages.Find(GetType(), methodName);
            if (method == null)
            {
                Debug.LogError($"Trying to Invoke method: {GetType().Name}.{methodName} couldn't be called.");
                return;
            }
            invocations.Add(new Invocation { method = method, dueTime = Time.time + Math.Max(0f, time), repeatRate = repeatRate });
            Scheduler.Track(this);
        }

        internal sealed class Invocation
        {
            public MethodInfo method;
            public float dueTime;
            public float repeatRate;
        }
    }
}
