// Stand-in for Unity's Input and KeyCode (UnityEngine): key, axis and mouse state set by the host through EngineHost.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downAt = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upAt = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly bool[] mouseHeld = new bool[3];
        static readonly int[] mouseDownAt = { -1, -1, -1 }, mouseUpAt = { -1, -1, -1 };
        static Vector3 mouse;

        // ---- host side ----
        internal static void setKey(KeyCode key, bool down)
        {
            if (down == held.Contains(key)) return;
            if (down) { held.Add(key); downAt[key] = Time.frameCount + 1; }
            else { held.Remove(key); upAt[key] = Time.frameCount + 1; }
        }

        internal static void setAxis(string name, float value) { axes[name] = value; }
        internal static void setMouse(Vector3 pos) { mouse = pos; }

        internal static void setMouseButton(int button, bool down)
        {
            if (button < 0 || button > 2 || mouseHeld[button] == down) return;
            mouseHeld[button] = down;
            if (down) mouseDownAt[button] = Time.frameCount + 1; else mouseUpAt[button] = Time.frameCount + 1;
        }

        internal static void reset()
        {
            held.Clear(); downAt.Clear(); upAt.Clear(); axes.Clear();
            for (int i = 0; i < 3; i++) { mouseHeld[i] = false; mouseDownAt[i] = mouseUpAt[i] = -1; }
            mouse = Vector3.zero;
        }

        internal static KeyCode keyOf(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            string n = name.ToLowerInvariant();
            if (n.Length == 1)
            {
                char c = n[0];
                if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
                if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
                if (c == '`') return KeyCode.BackQuote;
            }
            switch (n)
            {
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
            }
            if (n.Length >= 2 && n[0] == 'f')
            {
                int f;
                if (int.TryParse(n.Substring(1), out f) && f >= 1 && f <= 12) return KeyCode.F1 + (f - 1);
            }
            return KeyCode.None;
        }

        static float keyAxis(KeyCode plus1, KeyCode plus2, KeyCode minus1, KeyCode minus2)
        {
            float v = 0f;
            if (held.Contains(plus1) || held.Contains(plus2)) v += 1f;
            if (held.Contains(minus1) || held.Contains(minus2)) v -= 1f;
            return v;
        }

        /// <summary>
        /// An axis name other than Horizontal or Vertical that the host never set gives 0 in this
        /// stub, unlike Unity, which throws for an axis that is not set up in the Input Manager.
        /// </summary>
        static float axis(string name)
        {
            float v;
            if (axes.TryGetValue(name, out v) && v != 0f) return v;
            if (name == "Horizontal") return keyAxis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
            if (name == "Vertical") return keyAxis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
            return 0f;
        }

        // ---- game side ----
        public static bool anyKey
        {
            get { return held.Count > 0 || mouseHeld[0] || mouseHeld[1] || mouseHeld[2]; }
        }

        // a locked cursor stays at the screen's centre, as in Unity
        public static Vector3 mousePosition { get { return Cursor.lockState == CursorLockMode.Locked ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0f) : mouse; } }
        public static Vector2 mouseScrollDelta { get { return new Vector2(0f, axis("Mouse ScrollWheel")); } }

        /// <summary>
        /// Returns the same unsmoothed value as GetAxisRaw, so key axes jump straight between -1, 0
        /// and 1, unlike Unity, where GetAxis eases keyboard axes by their sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string axisName) { return axis(axisName); }
        public static float GetAxisRaw(string axisName) { return axis(axisName); }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyDown(KeyCode key)
        {
            int f;
            return downAt.TryGetValue(key, out f) && f == Time.frameCount;
        }

        /// <summary>
        /// A key name keyOf does not know maps to KeyCode.None and gives false here, unlike Unity,
        /// which throws for an unknown key name.
        /// </summary>
        public static bool GetKeyDown(string name) { return GetKeyDown(keyOf(name)); }

        public static bool GetKeyUp(KeyCode key)
        {
            int f;
            return upAt.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && mouseDownAt[button] == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && mouseUpAt[button] == Time.frameCount; }
    }
}
