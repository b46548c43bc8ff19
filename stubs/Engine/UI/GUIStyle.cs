// Stand-in for Unity's GUIStyle, GUIStyleState, GUISkin and TextAnchor (UnityEngine): plain holders of style values.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);

        internal GUIStyleState copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }

    public sealed class GUIStyle
    {
        public string name { get; set; } = "";
        public TextAnchor alignment { get; set; }
        public float fixedHeight { get; set; }
        public float fixedWidth { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; alignment = other.alignment; fixedHeight = other.fixedHeight; fixedWidth = other.fixedWidth;
            normal = other.normal.copy(); hover = other.hover.copy(); onActive = other.onActive.copy(); onFocused = other.onFocused.copy();
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        /// <summary>
        /// Only five named styles exist in this stub, where Unity's skin has many more, such as
        /// toggle and textField, so GetStyle makes a custom style for those.
        /// </summary>
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle[] customStyles { get; set; } = { new GUIStyle { name = "custom" } };

        // a style missing from the skin is added under its name, so values set on it are kept
        public GUIStyle GetStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { box, button, label, textArea, verticalScrollbar })
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            GUIStyle[] custom = customStyles ?? new GUIStyle[0];
            foreach (GUIStyle s in custom)
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            // A missing name gives a new style in this stub, while Unity logs a warning and
            // returns its error style, leaving the skin as it was.
            GUIStyle made = new GUIStyle { name = styleName ?? "" };
            GUIStyle[] grown = new GUIStyle[custom.Length + 1];
            custom.CopyTo(grown, 0);
            grown[custom.Length] = made;
            customStyles = grown;
            return made;
        }
    }
}
