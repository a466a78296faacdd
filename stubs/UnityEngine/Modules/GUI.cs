// Stand-in for the Unity engine (immediate-mode GUI: GUI, GUILayout, GUILayoutOption, GUISkin): the OnGUI pass never runs here,
// nothing is drawn and no IMGUI button is ever pressed; text fields hand back the text they were given.
namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin { get; set; }
        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) => false;
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static GUILayoutOption Width(float width) => new GUILayoutOption(width, true);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(height, false);
    }

    public sealed class GUILayoutOption
    {
        readonly float value;
        readonly bool isWidth;
        internal GUILayoutOption(float value, bool isWidth) { this.value = value; this.isWidth = isWidth; }
    }

    public sealed class GUISkin : Object { }
}
