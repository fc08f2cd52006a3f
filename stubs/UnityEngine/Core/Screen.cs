// Stand-in for the Unity engine: the window size and display settings (held values; the host may set them).
namespace UnityEngine
{
    public static class Screen
    {
        private static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen { get; set; }

        /// <summary>The display's resolution (host may set it); SetResolution changes only the window size.</summary>
        public static Resolution currentResolution
        {
            get { return current; }
            set { current = value; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
