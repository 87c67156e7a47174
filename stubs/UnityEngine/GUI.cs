// Stand-in for the Unity engine, written for this project: the immediate-mode GUI (GUI, GUILayout)
// that OnGUI debug panels call. Nothing is drawn and nothing is ever pressed.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool Button(Rect position, string text) => false;
        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text) { }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
    }
}
