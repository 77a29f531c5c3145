// Stands in for the Unity engine: Input. All keys and buttons are up and axes 0 unless a caller sets them
// (SetKey, TapKey, SetMouseButton, SetAxis, mousePosition); a press or release counts as "Down"/"Up" in the frame it
// happens in, or, when set between frames, until the next frame ends. A key or button press or release is also an event
// that the player loop hands to OnGUI code (Event.current) in the next frame, as is a move with a button held.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        private struct Change
        {
            public int frame;
            public bool betweenFrames;
        }

        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, Change> s_Pressed = new Dictionary<KeyCode, Change>();
        private static readonly Dictionary<KeyCode, Change> s_Released = new Dictionary<KeyCode, Change>();
        private static readonly HashSet<int> s_Buttons = new HashSet<int>();
        private static readonly Dictionary<int, Change> s_ButtonPressed = new Dictionary<int, Change>();
        private static readonly Dictionary<int, Change> s_ButtonReleased = new Dictionary<int, Change>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        private static Vector3 s_MousePosition;

        // Moving the mouse with a button held is a MouseDrag event for OnGUI code.
        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
            set
            {
                if (value != s_MousePosition && s_Buttons.Count > 0)
                    s_Events.Add(new Event { type = EventType.MouseDrag, button = s_Buttons.Min(),
                        mousePosition = new Vector2(value.x, Screen.height - value.y) });
                s_MousePosition = value;
            }
        }

        private static Change Now() { return new Change { frame = Time.frameCount, betweenFrames = !EngineLoop.InFrame }; }

        private static bool IsCurrent<T>(Dictionary<T, Change> changes, T key)
        {
            Change c;
            if (!changes.TryGetValue(key, out c)) return false;
            return c.frame == Time.frameCount || (c.betweenFrames && c.frame + 1 == Time.frameCount);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && s_Held.Add(key)) s_Pressed[key] = Now();
            else if (!down && s_Held.Remove(key)) s_Released[key] = Now();
            else return;
            s_Events.Add(new Event { type = down ? EventType.KeyDown : EventType.KeyUp, keyCode = key });
        }

        private static readonly List<KeyCode> s_Tapped = new List<KeyCode>();

        // A key pressed now and released in the next frame once its LateUpdate has run, so that frame's OnGUI sees
        // its KeyDown and then its KeyUp.
        public static void TapKey(KeyCode key)
        {
            SetKey(key, true);
            s_Tapped.Add(key);
        }

        internal static void ReleaseTapped()
        {
            foreach (KeyCode key in s_Tapped) SetKey(key, false);
            s_Tapped.Clear();
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down && s_Buttons.Add(button)) s_ButtonPressed[button] = Now();
            else if (!down && s_Buttons.Remove(button)) s_ButtonReleased[button] = Now();
            else return;
            // GUI events count y from the top of the screen.
            s_Events.Add(new Event { type = down ? EventType.MouseDown : EventType.MouseUp, button = button,
                mousePosition = new Vector2(mousePosition.x, Screen.height - mousePosition.y) });
        }

        private static readonly List<Event> s_Events = new List<Event>();

        // The input events not yet handed to OnGUI, oldest first.
        internal static List<Event> TakeEvents()
        {
            List<Event> events = new List<Event>(s_Events);
            s_Events.Clear();
            return events;
        }

        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return IsCurrent(s_Pressed, key); }

        public static bool GetMouseButton(int button) { return s_Buttons.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return IsCurrent(s_ButtonPressed, button); }
        public static bool GetMouseButtonUp(int button) { return IsCurrent(s_ButtonReleased, button); }

        public static float GetAxis(string axisName)
        {
            float value;
            return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static bool anyKey { get { return s_Held.Count > 0 || s_Buttons.Count > 0; } }

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode k in s_Pressed.Keys) if (IsCurrent(s_Pressed, k)) return true;
                foreach (int b in s_ButtonPressed.Keys) if (IsCurrent(s_ButtonPressed, b)) return true;
                return false;
            }
        }
    }

    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, F = 102, G = 103, H = 104, L = 108, M = 109,
        P = 112, Q = 113, R = 114, S = 115, U = 117, W = 119,
        Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261,
        Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287,
        F7 = 288, F8 = 289, F9 = 290, F10 = 291, F12 = 293,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        private static bool s_Visible = true;

        public static bool visible { get { return s_Visible; } set { s_Visible = value; } }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            // Nothing is drawn here.
        }
    }
}
