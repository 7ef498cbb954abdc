using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Work that runs on its own thread while a coroutine waits for it with WaitFor.
    /// </summary>
    public abstract class ThreadedJob
    {
        private volatile bool _isDone;

        public bool IsDone
        {
            get { return _isDone; }
        }

        public void Start()
        {
            var thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs on the job's thread, so it must not touch Unity objects.
        /// </summary>
        protected abstract void ThreadFunction();

        public IEnumerator WaitFor()
        {
            while (!IsDone)
            {
                yield return null;
            }
        }

        /// <summary>
        /// An exception is logged, as Unity does for its worker threads, and the job still ends, so
        /// WaitFor never hangs.
        /// </summary>
        private void Run()
        {
            try
            {
                ThreadFunction();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                _isDone = true;
            }
        }
    }
}
