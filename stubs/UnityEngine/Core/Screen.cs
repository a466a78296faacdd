// Stand-in for the Unity engine (UnityEngine.Screen): a phone screen in landscape; the host may set its size.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
