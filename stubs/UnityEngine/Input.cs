// Stand-in for the Unity engine API (not Unity itself): Input, KeyCode, Screen and
// TouchScreenKeyboard. No key is ever pressed; the screen size comes from
// UnityEngine.StandIn.EngineLoop.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public static class Input
    {
        /// <summary>False: the stand-in has no keyboard.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }
    }

    public static class Screen
    {
        public static int width => EngineLoop.ScreenWidth;

        public static int height => EngineLoop.ScreenHeight;
    }

    public sealed class TouchScreenKeyboard
    {
        private TouchScreenKeyboard()
        {
        }

        /// <summary>No on-screen keyboard in the stand-in.</summary>
        public static bool isSupported => false;
    }
}
