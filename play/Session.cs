// The start's session: resets the engine stand-in, registers the game's scenes and loads one.
using UnityEngine;

namespace Play
{
    public static class Session
    {
        /// <summary>Resets the engine (PlayerPrefs read from dataDir, or GAME_DATA_DIR), registers the scenes, loads one and runs its first frame.</summary>
        public static bool Start(string scene, string dataDir = null, int seed = 0)
        {
            EngineHost.Reset(dataDir, seed);
            Assets.Load();
            Scenes.Register();
            if (!EngineHost.HasScene(scene))
            {
                System.Console.Error.WriteLine($"No scene named '{scene}'. Scenes: MainMenu, Hangar, SampleScene.");
                return false;
            }
            EngineHost.LoadScene(scene);
            EngineHost.Frame();
            return true;
        }
    }
}
