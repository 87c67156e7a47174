// Stand-in for the Unity engine, written for this project: the host-only class. It does what the
// editor and the player do around the scripts (reset the engine, build scenes and prefabs, register
// resources, run frames), for the start (play/) and the tests only: it is internal, so no script of
// src/ can reach it. Other parts of the stand-in add to it (input, clicks, texts).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class EngineHost
    {
        internal const float FrameTime = 1f / 60f;
        private const float MaximumDeltaTime = 1f / 3f;

        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static float fixedAccumulator;
        private static string pendingScene;
        private static bool inFrame;

        internal static string CurrentScene { get; private set; }
        internal static bool QuitRequested => Application.quitRequested;
        internal static IReadOnlyList<(LogType type, string message)> Log => Debug.Lines;

        /// <summary>Forgets every object, asset, scene, resource and time, and reads PlayerPrefs from dataDir.</summary>
        internal static void Reset(string dataDir = null, int seed = 0)
        {
            bool echo = Debug.Echo;
            Debug.Echo = false;
            Engine.Clear();
            Debug.Echo = echo;
            scenes.Clear();
            pendingScene = null;
            CurrentScene = null;
            fixedAccumulator = 0f;
            inFrame = false;
            Time.Reset();
            Random.Seed(seed);
            Debug.Lines.Clear();
            Application.quitRequested = false;
            Resources.Clear();
            if (dataDir != null) Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            PlayerPrefs.Reload();
            ResetPhysics();
            ResetInput();
            ResetUI();
        }

        static partial void ResetPhysics();
        static partial void ResetInput();
        static partial void ResetUI();
        static partial void PhysicsStep();
        static partial void InputEndFrame();

        internal static void RegisterScene(string name, Action build) => scenes[name] = build;

        internal static bool HasScene(string name) => name != null && scenes.ContainsKey(name);

        internal static void RegisterResource(string path, Object asset) => Resources.Register(path, asset);

        /// <summary>SceneManager.LoadScene: within a frame the load happens when the frame ends, as in Unity.</summary>
        internal static void RequestScene(string name)
        {
            if (!HasScene(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            if (inFrame) pendingScene = name;
            else LoadScene(name);
        }

        /// <summary>Destroys everything not kept by DontDestroyOnLoad, then builds the named scene.</summary>
        internal static void LoadScene(string name)
        {
            if (!HasScene(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Engine.UnloadScene();
            CurrentScene = name;
            Build(scenes[name]);
        }

        /// <summary>Runs the builder as a scene load: the objects it makes wake only once all are built and set.</summary>
        internal static void Build(Action build)
        {
            Engine.BeginLoad();
            try { build(); }
            finally { Engine.EndLoad(); }
        }

        /// <summary>Makes a prefab asset: an object that is never awakened, found or unloaded, only instantiated.</summary>
        internal static GameObject Prefab(string name, Action<GameObject> build)
        {
            Engine.BeginAsset();
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                var components = new List<Component>();
                go.CollectInChildren(components, true);
                foreach (Component c in components) Cloner.Normalize(c);
                return go;
            }
            finally { Engine.EndAsset(); }
        }

        /// <summary>Makes a data asset, as a .asset file would hold it.</summary>
        internal static T Asset<T>(string name, Action<T> fill = null) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            fill?.Invoke(asset);
            Cloner.Normalize(asset);
            return asset;
        }

        /// <summary>One frame: fixed steps with physics, then Update, coroutines, LateUpdate, end of frame.</summary>
        internal static void Frame(float dt = FrameTime)
        {
            inFrame = true;
            try
            {
                Time.BeginFrame(dt);
                fixedAccumulator += Math.Min(dt, MaximumDeltaTime) * Time.timeScale;
                int steps = 0;
                while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && steps < 50)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    steps++;
                    Time.fixedTime += Time.fixedDeltaTime;
                    Engine.InFixedStep = true;
                    try
                    {
                        Engine.RunStarts();
                        Engine.Broadcast("FixedUpdate");
                        PhysicsStep();
                        Scheduler.Resume(Coroutine.Wake.FixedUpdate);
                    }
                    finally { Engine.InFixedStep = false; }
                }
                if (steps == 50) fixedAccumulator = 0f;
                Engine.RunStarts();
                Engine.Broadcast("Update");
                Scheduler.RunInvokes();
                Scheduler.Resume(Coroutine.Wake.NextFrame);
                Engine.Broadcast("LateUpdate");
                Renderer.SendVisibility();
                Scheduler.Resume(Coroutine.Wake.EndOfFrame);
                Engine.FlushDestroyed();
                InputEndFrame();
            }
            finally { inFrame = false; }
            if (pendingScene != null)
            {
                string next = pendingScene;
                pendingScene = null;
                LoadScene(next);
            }
        }

        /// <summary>Runs frames of 1/60 s for the given game-independent (real) time.</summary>
        internal static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Calls the [ContextMenu(item)] method on the object's scripts, as the editor does.</summary>
        internal static bool ContextMenu(GameObject go, string item)
        {
            bool called = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c is not MonoBehaviour mb) continue;
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item)) continue;
                        Messages.Invoke(mb, m, Array.Empty<object>());
                        called = true;
                    }
                }
            }
            return called;
        }

        /// <summary>The active object of that name in the scene, if any.</summary>
        internal static GameObject Find(string name) =>
            Engine.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        internal static IEnumerable<GameObject> SceneObjects() => Engine.SceneObjects();

        /// <summary>The live scene objects or components of that type, active or not.</summary>
        internal static IEnumerable<T> FindAll<T>() where T : Object => Engine.FindObjects(typeof(T), true).Cast<T>();
    }
}
