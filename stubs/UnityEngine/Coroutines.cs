// Stand-in for the Unity engine API (not Unity itself): YieldInstruction, Coroutine and
// WaitForSeconds. UnityEngine.StandIn.EngineLoop advances coroutines once per frame.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal object Waiting;         // what the routine last yielded
        internal float WaitUntilTime;    // for WaitForSeconds
        internal int YieldedInFrame;     // frame number when it last yielded
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }
}
