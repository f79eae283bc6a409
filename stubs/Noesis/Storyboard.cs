// Stand-in for NoesisGUI (not the real library): Storyboard. Nothing is animated; Begin raises
// Completed on a later frame of the stand-in Unity frame loop (never inside Begin), from a
// coroutine of a hidden component. Pause cancels a pending Completed.
using System.Collections;

namespace Noesis
{
    public class Storyboard
    {
        private static UnityEngine.MonoBehaviour _clock;

        /// <summary>Counts Begin and Pause calls: a run completes only if none came after it.</summary>
        private int _run;

        public event EventHandler Completed;

        public void Begin()
        {
            if (_clock == null)
            {
                _clock = new UnityEngine.GameObject("Noesis storyboard clock").AddComponent<UnityEngine.MonoBehaviour>();
            }
            _clock.StartCoroutine(completeLater(++_run));
        }

        public void Pause()
        {
            _run++;
        }

        private IEnumerator completeLater(int run)
        {
            yield return null;
            if (run == _run)
            {
                Completed?.Invoke(this, new EventArgs());
            }
        }
    }
}
