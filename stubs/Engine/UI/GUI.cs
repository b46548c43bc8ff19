// Stand-in for Unity's immediate-mode GUI class (UnityEngine.GUI): records each call of the frame and answers the host's clicks and typing.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class GUI
    {
        // host API: lines of the last frame, and input for the next one
        public static List<string> recorded = new List<string>();
        static List<string> pendingClicks = new List<string>(), clicks = new List<string>();
        static List<KeyValuePair<string, string>> pendingTyped = new List<KeyValuePair<string, string>>(), typed = new List<KeyValuePair<string, string>>();

        public static void click(string text) { pendingClicks.Add(text ?? ""); }
        public static void type(string key, string text) { pendingTyped.Add(new KeyValuePair<string, string>(key ?? "", text ?? "")); }

        static int buttons, fields, toggles, sliders;
        static string lastLabel, nextName;
        static GUISkin current, builtin;

        internal static void beginFrame()
        {
            recorded.Clear();
            clicks = pendingClicks; pendingClicks = new List<string>();
            typed = pendingTyped; pendingTyped = new List<KeyValuePair<string, string>>();
            buttons = fields = toggles = sliders = 0;
            lastLabel = null; nextName = null;
            changed = false; enabled = true; current = null;
            Event.current = Event.fromInput();
        }

        internal static void endFrame()
        {
            clicks.Clear(); typed.Clear();
        }

        public static bool changed { get; set; }
        /// <summary>
        /// Depth is only stored in this stub and orders nothing, whereas in Unity it sets the order
        /// in which different behaviours' GUI is drawn.
        /// </summary>
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;

        public static GUISkin skin
        {
            get
            {
                if (current == null) { if (builtin == null) builtin = new GUISkin(); current = builtin; }
                return current;
            }
            set { current = value; }
        }

        public static void SetNextControlName(string name) { nextName = name; }

        /// <summary>
        /// Position and style are ignored in this stub, which draws nothing and only records the
        /// text, while Unity draws the control in that rect with that style.
        /// </summary>
        public static void Label(Rect position, string text) { label(text); }
        public static void Label(Rect position, string text, GUIStyle style) { label(text); }
        public static void Label(Rect position, Texture image) { recorded.Add("texture: " + texName(image)); }
        public static void Box(Rect position, string text, GUIStyle style) { box(text); }
        public static void DrawTexture(Rect position, Texture image) { recorded.Add("texture: " + texName(image)); }
        /// <summary>
        /// Here a button returns true only when the host has queued a click naming its text, its
        /// button#N id or the name from SetNextControlName; Unity instead reacts to real mouse and
        /// keyboard events over its rect.
        /// </summary>
        public static bool Button(Rect position, string text) { return button(text); }
        public static bool Button(Rect position, string text, GUIStyle style) { return button(text); }

        // shared by GUI and GUILayout
        internal static void label(string text) { text = text ?? ""; recorded.Add("label: " + text); lastLabel = text; nextName = null; }
        internal static void box(string text) { recorded.Add("box: " + (text ?? "")); nextName = null; }

        internal static bool button(string text)
        {
            string id = "button#" + buttons++, name = takeName();
            string shown = string.IsNullOrEmpty(text) ? id : text;
            lastLabel = null;
            recorded.Add("button: " + shown + (enabled ? "" : " (disabled)"));
            return enabled && takeClick(name, shown, id);
        }

        internal static bool toggle(bool value, string text)
        {
            string id = "toggle#" + toggles++, name = takeName();
            string shown = string.IsNullOrEmpty(text) ? id : text;
            lastLabel = null;
            if (enabled && takeClick(name, shown, id)) { value = !value; changed = true; }
            recorded.Add("toggle: [" + (value ? "x" : " ") + "] " + shown);
            return value;
        }

        internal static string field(string value, int maxLength, char mask, bool password)
        {
            int index = fields++;
            string name = takeName(), label = lastLabel, text;
            string result = value ?? "";
            lastLabel = null;
            if (enabled && takeTyped(name, label, "#" + index, out text))
            {
                if (maxLength > 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
                if (text != result) changed = true;
                result = text;
            }
            recorded.Add((password ? "password[" : "field[") + index + "]: " + (password ? new string(mask, result.Length) : result));
            return result;
        }

        internal static float slider(float value, float left, float right)
        {
            string id = "slider#" + sliders++, name = takeName(), label = lastLabel, text;
            float f;
            lastLabel = null;
            if (enabled && takeTyped(name, label, id, out text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
            {
                f = left <= right ? Mathf.Clamp(f, left, right) : Mathf.Clamp(f, right, left);
                if (f != value) changed = true;
                value = f;
            }
            recorded.Add("slider: " + (string.IsNullOrEmpty(label) ? id : label) + " = " + value.ToString(CultureInfo.InvariantCulture));
            return value;
        }

        internal static string texName(Texture image) { return image == null ? "(none)" : image.name; }

        static string takeName() { string n = nextName; nextName = null; return n; }

        static bool takeClick(string name, string shown, string id)
        {
            for (int i = 0; i < clicks.Count; i++)
            {
                string c = clicks[i];
                if (c == shown || c == id || (!string.IsNullOrEmpty(name) && c == name)) { clicks.RemoveAt(i); return true; }
            }
            return false;
        }

        static bool takeTyped(string name, string label, string id, out string text)
        {
            string bare = label == null ? null : label.Trim().TrimEnd(':').Trim();
            for (int i = 0; i < typed.Count; i++)
            {
                string k = typed[i].Key;
                if (k == id || (!string.IsNullOrEmpty(name) && k == name) || (!string.IsNullOrEmpty(label) && (k == label || k == bare)))
                {
                    text = typed[i].Value; typed.RemoveAt(i); return true;
                }
            }
            text = null;
            return false;
        }
    }
}
