// Stand-in for Unity's Screen, Resolution, Cursor, QualitySettings and RenderSettings (UnityEngine): held values.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        static int w = 1280, h = 720;
        static bool full;
        static readonly int[,] modes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

        public static int width { get { return w; } }
        public static int height { get { return h; } }
        public static bool fullScreen { get { return full; } set { full = value; } }

        /// <summary>
        /// A fixed list of six modes, all at 60 Hz, unlike Unity, which lists the modes the display
        /// supports.
        /// </summary>
        public static Resolution[] resolutions
        {
            get
            {
                Resolution[] r = new Resolution[modes.GetLength(0)];
                for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = modes[i, 0], height = modes[i, 1], refreshRate = 60 };
                return r;
            }
        }

        public static bool lockCursor
        {
            get { return Cursor.lockState == CursorLockMode.Locked; }
            set { Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; Cursor.visible = !value; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width > 0) w = width;
            if (height > 0) h = height;
            full = fullscreen;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        internal static Texture2D texture;
        internal static Vector2 hotspot;

        /// <summary>
        /// Only stores texture and hotspot: cursorMode is ignored and nothing is drawn, unlike
        /// Unity, which swaps the hardware or software cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }

    public static class QualitySettings
    {
        static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int level = 3;

        public static string[] names { get { return (string[])levelNames.Clone(); } }
        public static float lodBias { get; set; } = 1f;
        public static float shadowDistance { get; set; } = 40f;

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = Mathf.Clamp(index, 0, levelNames.Length - 1); }
        public static void IncreaseLevel(bool applyExpensiveChanges) { SetQualityLevel(level + 1); }
        public static void DecreaseLevel(bool applyExpensiveChanges) { SetQualityLevel(level - 1); }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
    }
}
