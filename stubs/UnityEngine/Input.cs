// Stand-in for the Unity engine's Input, KeyCode, Touch and TouchPhase (not the engine itself): the host sets what is
// held (keys, touches, mouse); each frame takes that state, and Down/Up and touch phases come from the change against
// the previous frame, as in Unity. No named button or axis is ever held.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
        static readonly HashSet<string> heldButtons = new HashSet<string>();
        static HashSet<string> buttons = new HashSet<string>(), lastButtons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] heldTouches = new Touch[0], current = new Touch[0];
        static string[] joysticks = new string[0];
        static Vector3 heldMouse;
        static bool heldMouse0, mouse0, lastMouse0;

        /// <summary>
        /// Nothing here reads this flag, so setting it to false still reports every touch, whereas
        /// in Unity false limits input to a single touch.
        /// </summary>
        public static bool multiTouchEnabled = true;
        public static Vector3 mousePosition { get; private set; }

        // Host side: the state for the next frames (until changed).
        public static void SetKey(KeyCode key, bool down) { if (down) heldKeys.Add(key); else heldKeys.Remove(key); }
        public static void SetJoystickNames(params string[] names) => joysticks = names.ToArray();
        public static void SetMouse(Vector3 position, bool button0) { heldMouse = position; heldMouse0 = button0; }

        /// <summary>Fingers on the screen (fingerId tells them apart; duplicates are numbered by position); none = lifted.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            heldTouches = touches.ToArray();
            if (heldTouches.Select(t => t.fingerId).Distinct().Count() < heldTouches.Length)
                for (int i = 0; i < heldTouches.Length; i++) heldTouches[i].fingerId = i;
        }

        internal static void NextFrame()
        {
            (lastKeys, keys) = (keys, new HashSet<KeyCode>(heldKeys));
            (lastButtons, buttons) = (buttons, new HashSet<string>(heldButtons));
            lastMouse0 = mouse0;
            mouse0 = heldMouse0;
            mousePosition = heldMouse;
            var next = new List<Touch>();
            foreach (Touch h in heldTouches)
            {
                Touch t = h;
                int i = System.Array.FindIndex(current, c => c.fingerId == h.fingerId && c.phase != TouchPhase.Ended);
                t.deltaPosition = i < 0 ? Vector2.zero : h.position - current[i].position;
                t.phase = i < 0 ? TouchPhase.Began : t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                t.deltaTime = Time.unscaledDeltaTime;
                // Every touch reports a tapCount of 1; Unity counts quick repeated taps.
                t.tapCount = 1;
                next.Add(t);
            }
            foreach (Touch c in current)
                if (c.phase != TouchPhase.Ended && !heldTouches.Any(h => h.fingerId == c.fingerId))
                    next.Add(new Touch { fingerId = c.fingerId, position = c.position, phase = TouchPhase.Ended, tapCount = 1 });
            current = next.ToArray();
        }

        internal static void Reset()
        {
            heldKeys.Clear(); keys.Clear(); lastKeys.Clear();
            heldButtons.Clear(); buttons.Clear(); lastButtons.Clear();
            axes.Clear();
            heldTouches = current = new Touch[0];
            joysticks = new string[0];
            heldMouse = mousePosition = Vector3.zero;
            heldMouse0 = mouse0 = lastMouse0 = false;
        }

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !lastKeys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && lastKeys.Contains(key);
        /// <summary>
        /// heldButtons is never filled, so GetButton and GetButtonUp always give false; Unity
        /// reports the buttons set up in its input settings.
        /// </summary>
        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => !buttons.Contains(buttonName) && lastButtons.Contains(buttonName);
        /// <summary>
        /// The axes table is never filled, so every axis reads 0, unlike Unity, which returns the
        /// configured axis value.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 never report a release here, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => button == 0 && !mouse0 && lastMouse0;
        public static string[] GetJoystickNames() => joysticks.ToArray();

        public static int touchCount => current.Length;
        public static Touch[] touches => current.ToArray();
        public static Touch GetTouch(int index) => current[index];
    }
}
