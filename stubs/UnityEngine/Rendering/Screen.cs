// Stand-in for Unity's Screen and Cursor: not the engine; only what the game calls.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        // A console has no pointer image to change; the call is taken and nothing is drawn.
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
