// Stand-in for the Unity engine, written for this project: the internal player loop. It keeps the
// scene's objects, runs Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnDisable/OnDestroy in
// Unity's order, resumes coroutines, runs Invoke timers and destroys objects at the end of a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> assets = new List<Object>();
        private static readonly List<(Object target, float time)> pendingDestroy = new List<(Object, float)>();
        private static readonly List<GameObject> loadedDuringLoad = new List<GameObject>();
        private static int loading;
        private static int buildingAsset;

        internal static bool BuildingAsset => buildingAsset > 0;
        internal static bool InFixedStep;

        internal static void RegisterGameObject(GameObject go)
        {
            if (go.isAsset) return;
            objects.Add(go);
            if (loading > 0) loadedDuringLoad.Add(go);
        }

        internal static void RegisterAsset(Object asset)
        {
            if (!assets.Contains(asset)) assets.Add(asset);
        }

        internal static IEnumerable<Object> Assets => assets;

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.isDestroyed) yield return go;
        }

        /// <summary>The scene's objects and components of that type, on active objects unless includeInactive.</summary>
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive = false)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- building scenes and prefabs ----

        internal static void BeginLoad() => loading++;

        internal static void EndLoad()
        {
            if (--loading > 0) return;
            GameObject[] loaded = loadedDuringLoad.ToArray();
            loadedDuringLoad.Clear();
            foreach (GameObject go in loaded)
                foreach (Component c in go.components)
                    Cloner.Normalize(c);
            foreach (GameObject go in loaded)
                if (!go.isDestroyed && go.activeInHierarchy) Activate(go);
        }

        internal static void BeginAsset() => buildingAsset++;
        internal static void EndAsset() => buildingAsset--;

        // ---- activation ----

        internal static void ComponentAdded(Component c)
        {
            if (c is not MonoBehaviour mb) return;
            if (loading > 0 || c.gameObject.isAsset || !c.gameObject.activeInHierarchy) return;
            Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.awakened)
            {
                mb.awakened = true;
                behaviours.Add(mb);
                Messages.Call(mb, "Awake");
                if (!Object.IsAlive(mb) || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabledFlag && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        /// <summary>The object has just become active in the hierarchy: wakes its scripts and those of its active children.</summary>
        internal static void Activate(GameObject go)
        {
            if (loading > 0 || go.isAsset || go.isDestroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !c.isDestroyed) Wake(mb);
                if (!go.activeInHierarchy) return;
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) Activate(child.gameObject);
        }

        /// <summary>The object has just left the active hierarchy: disables its scripts and stops their coroutines.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) Deactivate(child.gameObject);
            foreach (Component c in go.components.ToArray())
            {
                if (c is not MonoBehaviour mb) continue;
                mb.StopAllCoroutines();
                if (mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Messages.Call(mb, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is not MonoBehaviour mb || !mb.awakened || mb.isDestroyed) return;
            if (mb.enabledFlag && !mb.onEnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Messages.Call(mb, "OnEnable");
            }
            else if (!mb.enabledFlag && mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        // ---- destruction ----

        internal static void Destroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject g && g.isAsset || obj is Component c && c.gameObject.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            pendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void FlushDestroyed()
        {
            if (pendingDestroy.Count == 0) return;
            var due = pendingDestroy.Where(p => p.time <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.time <= Time.time || !Object.IsAlive(p.target));
            foreach (var (target, _) in due) DestroyNow(target);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    break;
                default:
                    obj.isDestroyed = true;
                    // In this stub a destroyed ScriptableObject gets only OnDestroy; Unity sends
                    // it OnDisable before OnDestroy.
                    if (obj is ScriptableObject so) Messages.Call(so, "OnDestroy");
                    assets.Remove(obj);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.isDestroyed || destroying.Contains(go)) return;
            if (go.activeInHierarchy) Deactivate(go);
            var gone = new List<Object>();
            DestroyTree(go, gone);
            // As in Unity, the tree's objects stay readable until every one of its OnDestroy calls has run.
            foreach (Object o in gone) { o.isDestroyed = true; destroying.Remove(o); }
            go.transform.parentTransform?.children.Remove(go.transform);
            go.transform.parentTransform = null;
        }

        private static void DestroyTree(GameObject go, List<Object> gone)
        {
            destroying.Add(go);
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject, gone);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c, false);
            gone.AddRange(go.components);
            gone.Add(go);
            objects.Remove(go);
        }

        /// <summary>What is being destroyed and not yet marked so, that a second destroy leaves alone.</summary>
        private static readonly HashSet<Object> destroying = new HashSet<Object>();

        private static void DestroyComponent(Component c, bool alone)
        {
            if (c.isDestroyed || !destroying.Add(c)) return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (alone && mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Messages.Call(mb, "OnDisable");
                }
                if (mb.awakened) Messages.Call(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            ComponentDestroyed?.Invoke(c);
            if (!alone) return;
            c.gameObject.components.Remove(c);
            c.isDestroyed = true;
            destroying.Remove(c);
        }

        /// <summary>Subsystems (physics) forget a component here.</summary>
        internal static event Action<Component> ComponentDestroyed;

        // ---- the frame ----

        internal static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || mb.isDestroyed || !mb.enabledFlag || !mb.gameObject.activeInHierarchy) continue;
                mb.started = true;
                MethodInfo start = Messages.Find(mb.GetType(), "Start");
                if (start == null) continue;
                if (typeof(System.Collections.IEnumerator).IsAssignableFrom(start.ReturnType))
                {
                    var routine = (System.Collections.IEnumerator)Messages.Invoke(mb, start, Array.Empty<object>());
                    if (routine != null && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
                }
                else Messages.Invoke(mb, start, Array.Empty<object>());
            }
        }

        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started || mb.isDestroyed || !mb.enabledFlag || !mb.gameObject.activeInHierarchy) continue;
                Messages.Call(mb, message);
            }
        }

        /// <summary>Unloads the scene: everything not kept by DontDestroyOnLoad goes.</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.isDestroyed && go.transform.parentTransform == null && !go.keepOnLoad) DestroyGameObject(go);
            pendingDestroy.RemoveAll(p => !Object.IsAlive(p.target));
        }

        internal static void Clear()
        {
            // Until none is left: a script's OnDestroy may make an object (a lazy singleton) meanwhile.
            while (objects.Any(go => !go.isDestroyed && go.transform.parentTransform == null))
                foreach (GameObject go in objects.ToArray())
                    if (!go.isDestroyed && go.transform.parentTransform == null) DestroyGameObject(go);
            foreach (Object asset in assets.ToArray()) asset.isDestroyed = true;
            objects.Clear();
            behaviours.Clear();
            assets.Clear();
            pendingDestroy.Clear();
            loadedDuringLoad.Clear();
            loading = 0;
            buildingAsset = 0;
            InFixedStep = false;
            Scheduler.Clear();
        }
    }

    /// <summary>Finds and calls script methods by name, as Unity finds its messages.</summary>
    internal static class Messages
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo found)) return found;
            MethodInfo method = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                method = t.GetMethods(All | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethod)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (method != null) break;
            }
            cache[(type, name)] = method;
            return method;
        }

        /// <summary>The method for a message with one argument: one taking that argument, or one taking none.</summary>
        internal static MethodInfo FindForMessage(Type type, string name, object argument)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(All | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethod) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (argument == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(argument))) return m;
                }
                foreach (MethodInfo m in t.GetMethods(All | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethod && m.GetParameters().All(p => p.IsOptional)) return m;
            }
            return null;
        }

        internal static void Call(Object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null || method.GetParameters().Length != 0) return;
            Invoke(target, method, Array.Empty<object>());
        }

        internal static void Call(Object target, string name, object argument)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null) return;
            int count = method.GetParameters().Length;
            if (count > 1) return;
            Invoke(target, method, count == 0 ? Array.Empty<object>() : new[] { argument });
        }

        internal static object Invoke(object target, MethodInfo method, object[] args)
        {
            try
            {
                ParameterInfo[] ps = method.GetParameters();
                if (args.Length < ps.Length)
                {
                    var full = new object[ps.Length];
                    Array.Copy(args, full, args.Length);
                    for (int i = args.Length; i < ps.Length; i++) full[i] = ps[i].DefaultValue;
                    args = full;
                }
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
