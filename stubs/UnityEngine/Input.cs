// Stand-in for Unity's clock, screen, device and input (keys, text, touches and
// the on-screen keyboard). The player loop (UnityPlayer) feeds the input.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime = 1f / 60f;
    }

    public static class Screen
    {
        public static int width = 1136;
        public static int height = 640;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum KeyCode
    {
        None, Backspace, Delete, Escape, Slash, B, C, P, S, T, X, Z, LeftShift, RightShift
    }

    public enum TouchPhase
    {
        Began, Moved, Stationary, Ended, Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static List<Touch> _touches = new List<Touch>();

        public static string inputString = string.Empty;

        public static bool GetKeyDown(KeyCode k) { return _down.Contains(k); }
        /// <summary>
        /// In Unity, GetKey stays true for every frame a key is held. Here a key, and the left
        /// shift that Press adds, counts only until EndFrame clears both sets.
        /// </summary>
        public static bool GetKey(KeyCode k) { return _down.Contains(k) || _held.Contains(k); }

        public static int touchCount { get { return _touches.Count; } }
        public static Touch GetTouch(int i) { return _touches[i]; }

        internal static void Press(KeyCode k, bool shift)
        {
            _down.Add(k);
            if (shift) _held.Add(KeyCode.LeftShift);
        }

        internal static void SetTouch(Vector2 position, TouchPhase phase)
        {
            Touch t = new Touch();
            t.position = position;
            t.phase = phase;
            _touches.Add(t);
        }

        internal static void EndFrame()
        {
            _down.Clear();
            _held.Clear();
            _touches.Clear();
            inputString = string.Empty;
        }
    }

    public enum DeviceType
    {
        Unknown, Handheld, Console, Desktop
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = "stand-in-device";
        public static DeviceType deviceType = DeviceType.Handheld;
    }

    public enum TouchScreenKeyboardType
    {
        Default, ASCIICapable
    }

    public class TouchScreenKeyboard
    {
        internal static TouchScreenKeyboard current;

        public string text = string.Empty;
        public bool done;
        bool _active = true;

        public bool active
        {
            get { return _active; }
            set { _active = value; if (!value && current == this) current = null; }
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType t, bool autocorrection)
        {
            // The keyboard type and autocorrection are ignored here, and the overload below also
            // drops its other options; Unity passes all of them to the device keyboard.
            current = new TouchScreenKeyboard();
            current.text = text ?? string.Empty;
            return current;
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType t, bool autocorrection, bool multiline, bool secure, bool alert, string placeholder)
        {
            return Open(text, t, autocorrection);
        }
    }
}
