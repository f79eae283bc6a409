/*
 * Runs queued actions from the Update of a hidden runner component, which ScheduleTask creates
 * when none exists. Update takes the due tasks out of the shared list under its lock and runs them
 * after releasing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CV
{
    /// <summary>
    /// Runs actions on the main thread, in the frame loop, once their delay has passed. Can be
    /// called from any thread.
    /// </summary>
    public static class MainThreadTaskScheduler
    {
        private static readonly List<KeyValuePair<float, Action>> _tasks = new List<KeyValuePair<float, Action>>();
        private static MainThreadTaskRunner _runner;

        public static void ScheduleTask(Action task, int delayInMilliseconds)
        {
            lock (_tasks)
            {
                if (_runner == null) _runner = new GameObject(nameof(MainThreadTaskScheduler)).AddComponent<MainThreadTaskRunner>();
                // At Time.time 10, a 1500 ms delay gives a due time of 11.5, so the task runs in
                // the first frame whose Time.time is at least 11.5.
                _tasks.Add(new KeyValuePair<float, Action>(Time.time + delayInMilliseconds / 1000f, task));
            }
        }

        private class MainThreadTaskRunner : MonoBehaviour
        {
            private void Update()
            {
                List<Action> due;
                lock (_tasks)
                {
                    due = _tasks.Where(x => x.Key <= Time.time).Select(x => x.Value).ToList();
                    _tasks.RemoveAll(x => x.Key <= Time.time);
                }
                // Because this runs outside the lock, a task can schedule another; that one is
                // added after RemoveAll, so it waits for a later frame.
                due.ForEach(x => x());
            }

            private void OnDestroy()
            {
                // The next ScheduleTask makes a new runner; queued tasks stay in the list.
                lock (_tasks) _runner = null;
            }
        }
    }
}
