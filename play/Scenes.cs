// The game's scenes, built in code as the editor's scene files would hold them.
using UnityEngine;

namespace Play
{
    public static class Scenes
    {
        public static void Register()
        {
            EngineHost.RegisterScene("MainMenu", () => { });
            EngineHost.RegisterScene("Hangar", () => { });
            EngineHost.RegisterScene("SampleScene", () => { });
        }
    }
}
