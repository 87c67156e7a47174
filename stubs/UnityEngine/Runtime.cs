// Stand-in for the Unity engine, written for this project: Time (driven by the frame loop, never by
// the wall clock), Debug (one line on standard output per call), Application, Camera (orthographic,
// size 5, at z = -10, on a 1920 x 1080 screen), PlayerPrefs (kept in a file), Resources, Gizmos and
// the project's tag and layer table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        private static float scaledTime;
        private static float frameDelta;
        private static float timeScaleValue = 1f;

        public static float time => Engine.InFixedStep ? fixedTime : scaledTime;
        public static float deltaTime => Engine.InFixedStep ? fixedDeltaTime : frameDelta * timeScaleValue;
        public static float unscaledDeltaTime => frameDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        internal static float unscaledTime { get; private set; }
        /// <summary>
        /// In this stub this is the sum of frame deltas given to BeginFrame. Unity's
        /// realtimeSinceStartup follows the real clock.
        /// </summary>
        internal static float realtimeSinceStartup => unscaledTime;
        internal static int frameCount { get; private set; }

        public static float timeScale
        {
            get => timeScaleValue;
            set
            {
                if (value < 0f || value > 100f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                timeScaleValue = value;
            }
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            frameDelta = dt;
            unscaledTime += dt;
            scaledTime += dt * timeScaleValue;
        }

        internal static void Reset()
        {
            scaledTime = 0f;
            frameDelta = 0f;
            timeScaleValue = 1f;
            fixedDeltaTime = 0.02f;
            fixedTime = 0f;
            unscaledTime = 0f;
            frameCount = 0;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>Every line logged since the engine was reset, for the start and the tests.</summary>
        internal static readonly List<(LogType type, string message)> Lines = new List<(LogType, string)>();
        internal static bool Echo = true;

        /// <summary>
        /// This is always true here. Unity gives false in a release player.
        /// </summary>
        public static bool isDebugBuild => true;

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Lines.Add((type, text));
            if (Echo) Console.Out.WriteLine(text);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context argument is ignored. Unity uses it only to point at the object from the
        /// editor's console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        internal static void LogException(Exception e) =>
            Write(LogType.Exception, $"{e.GetType().Name}: {e.Message}\n{e.StackTrace}");

        internal static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Application
    {
        internal static bool quitRequested;

        public static bool isPlaying => true;
        public static bool isEditor => false;

        public static void Quit()
        {
            quitRequested = true;
            PlayerPrefs.Save();
        }

        internal static string persistentDataPath
        {
            get
            {
                // Unity derives this path from the platform and the player settings. This stub
                // reads the GAME_DATA_DIR environment variable and otherwise uses a folder under
                // the local application data directory.
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ShmupGame");
                return dir;
            }
        }
    }

    internal static class Screen
    {
        internal const int width = 1920;
        internal const int height = 1080;
    }

    public class Camera : Behaviour
    {
        internal float orthographicSize = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindObjects(typeof(Camera)))
                {
                    var cam = (Camera)o;
                    if (cam.enabled && cam.gameObject.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }

        /// <summary>
        /// Unity's Camera.current is the camera rendering right now and is null outside rendering.
        /// Here it is always Camera.main.
        /// </summary>
        public static Camera current => main;

        private float HalfHeight => orthographicSize;
        private float HalfWidth => orthographicSize * Screen.width / Screen.height;

        /// <summary>
        /// This assumes an unrotated orthographic camera looking along +z. Unity's version applies
        /// the camera's rotation and projection, perspective included.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - 0.5f) * 2f * HalfWidth, c.y + (position.y - 0.5f) * 2f * HalfHeight, c.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) / (2f * HalfWidth) + 0.5f, (position.y - c.y) / (2f * HalfHeight) + 0.5f, position.z - c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        internal Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
    }

    /// <summary>Kept in a file under Application.persistentDataPath, written by Save() and read at start.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private static bool loaded;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static void EnsureLoaded()
        {
            if (loaded) return;
            loaded = true;
            values.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }

        internal static void Reload()
        {
            loaded = false;
            EnsureLoaded();
        }

        internal static IReadOnlyDictionary<string, string> All
        {
            get { EnsureLoaded(); return values; }
        }

        public static int GetInt(string key, int defaultValue)
        {
            EnsureLoaded();
            return values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            EnsureLoaded();
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void DeleteAll()
        {
            EnsureLoaded();
            values.Clear();
        }

        public static void Save()
        {
            EnsureLoaded();
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, values.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        internal static void Register(string path, Object asset) => registered[path] = asset;
        internal static void Clear() => registered.Clear();

        /// <summary>
        /// Only paths passed to Register are found here, while Unity loads from the project's
        /// Resources folders. A missing path, or an asset that is not a T, gives null.
        /// </summary>
        public static T Load<T>(string path) where T : Object =>
            registered.TryGetValue(path, out Object asset) ? asset as T : null;

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object asset in Engine.Assets) if (asset is T t && !asset.isDestroyed) found.Add(t);
            foreach (Object asset in registered.Values) if (asset is T t && !asset.isDestroyed && !found.Contains(t)) found.Add(t);
            found.AddRange(Engine.FindObjects(typeof(T), true).Cast<T>());
            return found.ToArray();
        }
    }

    /// <summary>Editor drawing: draws nothing here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>The project's settings: its tags and its layers, holding every name that the scripts use.</summary>
    internal static partial class ProjectSettings
    {
        internal static readonly string[] Tags =
        {
            "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController",
            "Enemy", "EnemyProjectile", "Environment", "HomingMine", "PlayerAfterimage", "PlayerPlasma", "PlayerProjectile",
        };

        internal static readonly string[] Layers = BuildLayers();

        private static string[] BuildLayers()
        {
            var layers = new string[32];
            layers[0] = "Default";
            layers[1] = "TransparentFX";
            layers[2] = "Ignore Raycast";
            layers[4] = "Water";
            layers[5] = "UI";
            layers[6] = "Player";
            layers[7] = "Enemy";
            layers[8] = "PlayerProjectile";
            layers[9] = "EnemyProjectile";
            layers[10] = "PlayerIntangible";
            layers[11] = "PlayerGhostActive";
            layers[12] = "BattedProjectiles";
            layers[13] = "BossPhasing";
            layers[14] = "BossDive";
            layers[15] = "BossProjectile";
            layers[16] = "TracerLaser";
            layers[17] = "HomingMine";
            layers[18] = "Pickup";
            return layers;
        }

        internal static bool IsTagDefined(string tag) => tag != null && Array.IndexOf(Tags, tag) >= 0;

        internal static int LayerIndex(string name) => name == null ? -1 : Array.IndexOf(Layers, name);

        internal static string LayerName(int layer) => layer >= 0 && layer < 32 ? Layers[layer] ?? "" : "";
    }
}
