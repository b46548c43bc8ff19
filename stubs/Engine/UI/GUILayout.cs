// Stand-in for Unity's GUILayout and GUILayoutOption (UnityEngine): layout passes through, controls share GUI's record and host input.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public class GUILayout
    {
        /// <summary>
        /// Areas, groups and layout options do nothing in this stub, so controls get no size or
        /// place, whereas Unity's GUILayout measures and positions them.
        /// </summary>
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// The position comes back unchanged here, while Unity returns the position as the user has
        /// scrolled it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption("width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("height", height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("minWidth", minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("maxWidth", maxWidth); }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.label(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.label(text); }
        public static void Box(string text, params GUILayoutOption[] options) { GUI.box(text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.button(text); }
        public static bool Toggle(bool value, Texture image, params GUILayoutOption[] options) { return GUI.toggle(value, image == null ? null : image.name); }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return GUI.slider(value, leftValue, rightValue); }
        public static string TextArea(string text, params GUILayoutOption[] options) { return GUI.field(text, 0, '*', false); }
        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return GUI.field(text, maxLength, '*', false); }
        public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options) { return GUI.field(password, maxLength, maskChar, true); }
    }
}
