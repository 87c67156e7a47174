// Stand-in for the Unity engine, written for this project: SceneManager.LoadScene, which asks the
// host to load a registered scene (at the end of the current frame, or at once between frames).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
    }
}
