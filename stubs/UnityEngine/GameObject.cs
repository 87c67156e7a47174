// Stand-in for the Unity engine, written for this project: GameObject (components, activation,
// tags and layers, lookups by tag and by type, SendMessage).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfFlag = true;
        [NonSerialized] internal bool keepOnLoad;
        /// <summary>A prefab asset: never awakened, never found, never unloaded with a scene.</summary>
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal string tagInternal = "Untagged";
        [NonSerialized] private int layerIndex;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        internal GameObject(string name, Type transformType)
        {
            this.name = name;
            isAsset = Engine.BuildingAsset;
            var t = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
            t.Attach(this);
            components.Add(t);
            Engine.RegisterGameObject(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || isAsset) return false;
                for (Transform t = transform; t != null; t = t.parentTransform)
                    if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }

        public string tag
        {
            get => tagInternal;
            set
            {
                if (!ProjectSettings.IsTagDefined(value)) throw new UnityException($"Tag: {value} is not defined.");
                tagInternal = value;
            }
        }

        public int layer
        {
            get => layerIndex;
            set
            {
                if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                layerIndex = value;
            }
        }

        public bool CompareTag(string tag)
        {
            if (!ProjectSettings.IsTagDefined(tag))
            {
                Debug.LogError($"Tag: {tag} is not defined.");
                return false;
            }
            return tagInternal == tag;
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || isDestroyed) return;
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool nowActive = activeInHierarchy;
            if (!wasActive && nowActive) Engine.Activate(this);
            else if (wasActive && !nowActive) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Types being added right now, so that two components requiring each other add each other once.</summary>
        private static readonly HashSet<Type> adding = new HashSet<Type>();

        internal Component AddComponent(Type type)
        {
            if (type.IsAbstract) throw new ArgumentException($"Cannot add component of abstract type {type.Name}");
            // One per object of a class marked DisallowMultipleComponent (or derived from it), even one destroyed later this frame.
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (!t.IsDefined(typeof(DisallowMultipleComponent), false) || GetComponentOfType(t) == null) continue;
                Debug.LogError($"Can't add component '{type.Name}' to {name} because it conflicts with the existing '{GetComponentOfType(t).GetType().Name}' derived component!");
                return null;
            }
            adding.Add(type);
            try { AddRequired(type); }
            finally { adding.Remove(type); }
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform)) Transform.MakeRect(this);
                return transform;
            }
            if (UsesRectTransform(type)) Transform.MakeRect(this);
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        private void AddRequired(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed == null || GetComponentOfType(needed) != null || adding.Contains(needed)) continue;
                    if (needed == typeof(RectTransform)) { Transform.MakeRect(this); continue; }
                    if (needed.IsAbstract) continue;
                    AddComponent(needed);
                }
            }
        }

        private static bool UsesRectTransform(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns == "UnityEngine.UI" || ns == "UnityEngine.EventSystems" && type.Name != "EventSystem"
                || type.Name == "Canvas" || type.Name == "CanvasGroup" || ns == "TMPro";
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponentOfType(typeof(T));

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !isAsset) return default;
            object own = GetComponentOfType(typeof(T));
            if (own != null) return (T)own;
            foreach (Transform child in transform.children.ToArray())
            {
                if (!includeInactive && !child.gameObject.activeSelfFlag) continue;
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        /// <summary>
        /// Unlike Unity, whose default GetComponentInParent skips inactive game objects, this stub
        /// returns a component from any object up the parent chain, active or not; only destroyed
        /// components are passed over.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentTransform)
            {
                object found = t.gameObject.GetComponentOfType(typeof(T));
                if (found != null) return (T)found;
            }
            return default;
        }

        internal void CollectInChildren<T>(List<T> into, bool includeInactive)
        {
            foreach (Component c in components)
                if (!c.isDestroyed && c is T t) into.Add(t);
            foreach (Transform child in transform.children)
                if (includeInactive || child.gameObject.activeSelfFlag)
                    child.gameObject.CollectInChildren(into, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            if (activeInHierarchy || isAsset) CollectInChildren(list, false);
            return list.ToArray();
        }

        internal T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.isDestroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            if (!ProjectSettings.IsTagDefined(tag)) throw new UnityException($"Tag: {tag} is not defined.");
            foreach (GameObject go in Engine.SceneObjects())
                if (go.tagInternal == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            if (!ProjectSettings.IsTagDefined(tag)) throw new UnityException($"Tag: {tag} is not defined.");
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjects())
                if (go.tagInternal == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }

        /// <summary>Calls the named method on every script of this object, as Unity's SendMessage does.</summary>
        internal void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is not MonoBehaviour mb || c.isDestroyed) continue;
                MethodInfo method = Messages.FindForMessage(mb.GetType(), methodName, value);
                if (method == null) continue;
                received = true;
                object[] args = method.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { value };
                Messages.Invoke(mb, method, args);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
