// Stand-in for the Unity engine (UnityEngine.Input): input state fed by the host (touches, mouse, keys) and read by the game.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly List<Touch> touchList = new List<Touch>();
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3];
        static readonly bool[] mouseDown = new bool[3];
        static readonly bool[] mouseUp = new bool[3];
        static int stateFrame = -1;

        /// <summary>
        /// Settable here so the host can feed the pointer position; in Unity Input.mousePosition is
        /// read-only and comes from the device.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { Expire(); return touchList.Count; } }
        public static Touch[] touches { get { Expire(); return touchList.ToArray(); } }
        public static Touch GetTouch(int index) { Expire(); return touchList[index]; }

        public static bool GetMouseButton(int button) => mouseHeld[button];
        public static bool GetMouseButtonDown(int button) { Expire(); return mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { Expire(); return mouseUp[button]; }
        public static bool GetKeyDown(KeyCode key) { Expire(); return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { Expire(); return keysUp.Contains(key); }

        // ---- Fed by the host (not Unity API). Down/Up flags and ended touches last one frame. ----
        public static void SetMouseButton(int button, bool held)
        {
            Expire();
            MarkFrame();
            if (held && !mouseHeld[button]) mouseDown[button] = true;
            if (!held && mouseHeld[button]) mouseUp[button] = true;
            mouseHeld[button] = held;
        }
        public static void SetKey(KeyCode key, bool held)
        {
            Expire();
            MarkFrame();
            if (held && keysHeld.Add(key)) keysDown.Add(key);
            if (!held && keysHeld.Remove(key)) keysUp.Add(key);
        }
        public static void SetTouches(params Touch[] current)
        {
            MarkFrame();
            touchList.Clear();
            touchList.AddRange(current);
        }

        // Input fed between frames is seen during the next frame; the one-frame state clears after it.
        static void MarkFrame() => stateFrame = Time.frameCount + (UnityRuntime.inStep ? 0 : 1);
        static void Expire()
        {
            // Current until the frame that sees it has run.
            if (stateFrame < 0 || Time.frameCount < stateFrame || (Time.frameCount == stateFrame && UnityRuntime.inStep)) return;
            stateFrame = -1;
            keysDown.Clear(); keysUp.Clear();
            for (int i = 0; i < 3; i++) { mouseDown[i] = false; mouseUp[i] = false; }
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
        }

        internal static void ResetAll()
        {
            touchList.Clear(); keysHeld.Clear(); keysDown.Clear(); keysUp.Clear();
            for (int i = 0; i < 3; i++) { mouseHeld[i] = mouseDown[i] = mouseUp[i] = false; }
            mousePosition = Vector3.zero;
            stateFrame = -1;
        }
    }

    /// <summary>
    /// Only position, deltaPosition and phase exist here; Unity's Touch also carries fingerId,
    /// tapCount, deltaTime and more.
    /// </summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>
    /// Only a few of Unity's KeyCode members, with the same numeric values Unity gives them.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293
    }
}
