// Stand-in for Gamelogic Extensions' Clock: a countdown advanced by hand with Update(deltaTime).
using System;
using UnityEngine;

namespace Gamelogic.Extensions
{
    /// <summary>
    /// A countdown timer. A new clock is paused at 0. While unpaused, Update counts the time down;
    /// when it reaches 0 the clock is done and OnClockExpired fires once (IsDone is already true
    /// inside the handler, so the handler may Reset the clock to run it again).
    /// </summary>
    public class Clock
    {
        private float _time;
        private int _timeInSeconds;

        /// <summary>Raised once when the time runs out.</summary>
        public event Action OnClockExpired;

        /// <summary>Raised whenever TimeInSeconds (seconds left, rounded up) changes.</summary>
        public event Action OnSecondsChanged;

        public Clock()
        {
            IsPaused = true;
        }

        public bool IsPaused { get; private set; }

        public bool IsDone { get; private set; }

        /// <summary>Seconds left.</summary>
        public float Time
        {
            get { return _time; }
        }

        /// <summary>Seconds left, rounded up to a whole second.</summary>
        public int TimeInSeconds
        {
            get { return _timeInSeconds; }
        }

        /// <summary>Sets the time left and re-arms the clock; the paused state is kept.</summary>
        public void Reset(float time)
        {
            _time = time;
            IsDone = false;
            CheckSeconds();
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Unpause()
        {
            IsPaused = false;
        }

        public void AddTime(float time)
        {
            _time += time;
            CheckSeconds();
        }

        /// <summary>Counts down by deltaTime unless paused or done.</summary>
        public void Update(float deltaTime)
        {
            if (IsPaused || IsDone)
            {
                return;
            }

            _time -= deltaTime;
            bool expired = _time <= 0f;
            if (expired)
            {
                _time = 0f;
                IsDone = true;
            }

            CheckSeconds();
            if (expired)
            {
                OnClockExpired?.Invoke();
            }
        }

        private void CheckSeconds()
        {
            int seconds = Mathf.CeilToInt(_time);
            if (seconds != _timeInSeconds)
            {
                _timeInSeconds = seconds;
                OnSecondsChanged?.Invoke();
            }
        }
    }
}
