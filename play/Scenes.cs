// The start's list of the game's scenes, built in code as the editor's scene files would hold them.
using UnityEngine;

namespace Play
{
    public static class Scenes
    {
        public static void Register()
        {
            EngineHost.RegisterScene("MainMenu", MenuScenes.MainMenu);
            EngineHost.RegisterScene("Hangar", MenuScenes.Hangar);
            EngineHost.RegisterScene("SampleScene", SampleScene.Build);
        }
    }
}
