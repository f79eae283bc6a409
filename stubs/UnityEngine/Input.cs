// Stand-in for the Unity engine API (not Unity itself): Input, KeyCode, Screen and
// TouchScreenKeyboard. Keys are pressed and the screen size set through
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
        /// <summary>True during the frame after EngineLoop.PressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return EngineLoop.IsKeyDown(key);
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
