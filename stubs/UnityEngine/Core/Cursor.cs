// Stand-in for the Unity engine: the mouse cursor's image and state (held, nothing drawn).
namespace UnityEngine
{
    public static class Cursor
    {
        /// <summary>The texture last set (null for the system cursor).</summary>
        public static Texture2D CurrentTexture { get; private set; }

        public static Vector2 CurrentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }
}
