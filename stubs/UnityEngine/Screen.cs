// Stands in for the Unity engine: Screen, with a size that callers set (1920x1080 unless set).
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;
        private static Resolution s_Display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get { return s_Width; } set { s_Width = value; } }
        public static int height { get { return s_Height; } set { s_Height = value; } }
        public static bool fullScreen { get; set; }
        public static float dpi { get; set; } = 96f;

        // The display's own mode.
        public static Resolution currentResolution { get { return s_Display; } set { s_Display = value; } }

        // The modes the display offers, smallest first; the last one is the display's own.
        public static Resolution[] resolutions { get; set; } = { s_Display };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }
}
