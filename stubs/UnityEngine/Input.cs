// Stand-in of the engine's input: keyboard, mouse and touch state that the host or a test sets;
// "Down" and "Up" queries are true only in the frame after the change.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }
    public enum KeyCode
    {
        Escape = 27, Space = 32,
        Alpha1 = 49, Alpha2, Alpha3,
        A = 97, D = 100, E, P = 112, R = 114, S, W = 119,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304,
        Mouse0 = 323
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), downs = new HashSet<KeyCode>(), ups = new HashSet<KeyCode>();
        static readonly List<Touch> touches = new List<Touch>();
        public static Vector3 mousePosition { get; set; }
        public static bool touchSupported { get; set; }
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downs.Contains(key);
        public static bool GetKeyUp(KeyCode key) => ups.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>Presses or releases a key (mouse buttons are KeyCode.Mouse0 and on) for the next frame; a press and release before it report both.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down ? held.Add(key) : held.Remove(key)) (down ? downs : ups).Add(key); }
        /// <summary>Sets the touches the next frame reports; after it, ended and cancelled ones are dropped and the rest stay still.</summary>
        public static void SetTouches(params Touch[] current) { touches.Clear(); touches.AddRange(current); }
        internal static void EndFrame()
        {
            downs.Clear(); ups.Clear();
            touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touches.Count; i++) { var t = touches[i]; t.phase = TouchPhase.Stationary; touches[i] = t; }
        }
        internal static void Reset() { held.Clear(); downs.Clear(); ups.Clear(); touches.Clear(); mousePosition = Vector3.zero; touchSupported = false; simulateMouseWithTouches = true; }
    }
}
