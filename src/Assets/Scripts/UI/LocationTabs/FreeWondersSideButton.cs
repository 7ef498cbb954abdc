/*
 * Fills a progress bar with how far the player's crowns have moved from the previous free-wonder
 * threshold toward the next one. The bar is recomputed on enable and on every coin change event.
 * Links left empty are filled in Awake, from a child ProgressBar or from loaded settings.
 */
using Utils;
using Events;
using DG.Tweening;
using UI.LocationTabs;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.LocationTabs
{
    public class FreeWondersSideButton : MonoBehaviour
    {
        public OtherSettings OtherSettings;
        public CanvasGroup TooltipGroup;
        public ProgressBar ProgressBar;

        private EventManager _eventManager;

        private void Awake()
        {
            if (ProgressBar == null)
                ProgressBar = GetComponentInChildren<ProgressBar>();
            if (OtherSettings == null)
            {
                OtherSettings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
            }
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<CoinsChanged>(OnCoinsChanged);
            UpdateProgress();
        }

        private void OnDisable()
        {
            _eventManager.RemoveListener<CoinsChanged>(OnCoinsChanged);
            DOTween.Kill(TooltipGroup);
            TweenHelper.FadeOut(TooltipGroup, true);
        }

        private void OnCoinsChanged(CoinsChanged e)
        {
            UpdateProgress();
        }

        /// <summary>
        /// Percent is (AllCrowns - Prev) / (Next - Prev) * 100. With Prev 100, Next 200 and 150
        /// crowns that is 50 / 100 * 100 = 50.
        /// </summary>
        private void UpdateProgress()
        {
            ScoreSystem scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            float diff = scoreSystem.NextFreeWonderPrestige - scoreSystem.PrevFreeWonderPrestige;
            double count = scoreSystem.AllCrowns - scoreSystem.PrevFreeWonderPrestige;
            float percent = (float)(count / diff * 100);
            ProgressBar.SetPercent(percent, 0f);
        }
    }
}
