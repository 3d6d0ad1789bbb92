// Stand-in for the engine's Screen: the window size in pixels (1920x1080 unless the host sets it; settable only here).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
