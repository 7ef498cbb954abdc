/*
 * Shows the remaining time of the 2x booster as a progress bar and removes the icon when that time
 * runs out. UpdateView rebuilds a local countdown from the score system's time left on enable and
 * whenever the app regains focus or resumes. Update advances the countdown each frame, and the bar
 * is refreshed every 30 seconds.
 */
using Gamelogic.Extensions;
using UI.LocationTabs;
using UnityEngine;
using Utils;

namespace UI
{
    public class X2BoosterIcon : MonoBehaviour
    {
        public ProgressBar ProgressBar;
        private Clock _timer;

        private float _updateTimer = 0;
        private const float UpdateTime = 30;

        private void OnApplicationFocus(bool focus)
        {
            if (focus)
                UpdateView();
        }

        private void OnApplicationPause(bool pause)
        {
            if (!pause)
                UpdateView();
        }

        private void OnEnable()
        {
            UpdateView();
        }

        private void OnDisable()
        {
            // Dropping the clock stops ticks while the icon is disabled; OnEnable builds a fresh
            // one.
            _timer = null;
        }

        private void Update()
        {
            if (_timer != null)
                _timer.Update(Time.deltaTime);

            _updateTimer += Time.deltaTime;
            if (_updateTimer > UpdateTime)
            {
                _updateTimer = 0;                
                UpdateProgress();
            }
        }
        
        private void UpdateView()
        {
            // With under one second left, the icon is hidden instead of starting a countdown, and
            // OnDisable then drops the timer.
            if (PersistentSingleton<ScoreSystem>.Instance.X2BoosterTimeLeft.TotalSeconds < 1)
            {
                gameObject.SetActive(false);
                return;
            }

            _timer = new Clock();
            // The expiry handler destroys the whole icon object rather than just hiding it.
            _timer.OnClockExpired += () => { Destroy(gameObject); };

            _timer.Reset((float)PersistentSingleton<ScoreSystem>.Instance.X2BoosterTimeLeft.TotalSeconds);
            _timer.Unpause();

            UpdateProgress();
        }

        private void UpdateProgress()
        {
            var durationSeconds = (double) PersistentSingleton<ScoreSystem>.Instance.X2BoosterDurationSeconds;
            var timeLeftSeconds = PersistentSingleton<ScoreSystem>.Instance.X2BoosterTimeLeft.TotalSeconds;
            // Percentage of the booster left, clamped to 0..100: 900 s left of 3600 s gives 25.
            var progress = Mathf.Clamp((float) (timeLeftSeconds / durationSeconds * 100), 0, 100);
            ProgressBar.SetPercent(progress, 0f);
        }
    }
}
