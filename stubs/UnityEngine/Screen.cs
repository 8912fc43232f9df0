// Stand-in for Unity's Screen: the game window's size in pixels (set by the host with Frames.SetScreen).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }
}
