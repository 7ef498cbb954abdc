// Stand-in for the Google Mobile Ads Unity plug-in (v3 era), GoogleMobileAds.Api.RewardBasedVideoAd:
// a rewarded video that loads on the next frame after LoadAd and,
// shown, plays to its end at once: OnAdOpening on the next frame, then OnAdRewarded and OnAdClosed
// on the frame after.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>The one rewarded video ad; a reset of the world gives a fresh one.</summary>
    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd _instance;

        private bool _loaded;

        static RewardBasedVideoAd()
        {
            EngineLoop.Resetting += () => _instance = null;
        }

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance
        {
            get { return _instance ?? (_instance = new RewardBasedVideoAd()); }
        }

        public event EventHandler<EventArgs> OnAdLoaded;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public event EventHandler<EventArgs> OnAdOpening;

        public event EventHandler<Reward> OnAdRewarded;

        public event EventHandler<EventArgs> OnAdClosed;

        /// <summary>Loads on the next frame: OnAdLoaded.</summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            EngineLoop.Later(() =>
            {
                if (_instance != this)
                {
                    return;
                }

                _loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        /// <summary>Plays a loaded video, which is then used up until the next LoadAd; nothing when none is loaded.</summary>
        public void Show()
        {
            if (!_loaded)
            {
                return;
            }

            _loaded = false;
            EngineLoop.Later(() =>
            {
                if (_instance != this)
                {
                    return;
                }

                EngineLoop.Later(() =>
                {
                    if (_instance != this)
                    {
                        return;
                    }

                    OnAdRewarded?.Invoke(this, new Reward {Type = "reward", Amount = 1});
                    OnAdClosed?.Invoke(this, EventArgs.Empty);
                });
                OnAdOpening?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
