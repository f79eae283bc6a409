// Stand-in for the Unity engine API (not Unity itself): Time, advanced by
// UnityEngine.StandIn.EngineLoop.Frame.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Seconds since the loop started (or was last reset).</summary>
        public static float time => EngineLoop.Time;
    }
}
