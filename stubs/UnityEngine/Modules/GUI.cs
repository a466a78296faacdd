// Stand-in for the Unity engine (immediate-mode GUI: GUI, GUILayout, GUILayoutOption, GUISkin): the engine runs the OnGUI pass
// once a frame after LateUpdate; what a pass draws (labels, buttons, text fields) is kept as lines of text until the next
// pass. No IMGUI button is ever pressed; text fields hand back the text they were given.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<string> drawn = new List<string>();
        static readonly List<string> drawing = new List<string>();

        // What the last OnGUI pass drew, one line each, buttons in brackets (read by tests; not Unity API).
        public static IReadOnlyList<string> Drawn => drawn;

        internal static void BeginPass() => drawing.Clear();
        internal static void EndPass()
        {
            drawn.Clear();
            drawn.AddRange(drawing);
        }
        internal static void Draw(string line) => drawing.Add(line);

        public static GUISkin skin { get; set; }
        public static void Label(Rect position, string text) => Draw(text);
        public static bool Button(Rect position, string text)
        {
            Draw("[" + text + "]");
            return false;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Draw(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Button(new Rect(), text);
        public static string TextField(string text, params GUILayoutOption[] options)
        {
            GUI.Draw(text);
            return text;
        }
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
