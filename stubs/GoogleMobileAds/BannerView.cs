// Stand-in for the Google Mobile Ads Unity plug-in (v3 era), GoogleMobileAds.Api.BannerView: a
// banner that loads on the next frame and shows or hides; nothing is drawn.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>A banner ad. Like the plug-in's, it is on screen once loaded, until hidden or destroyed.</summary>
    public class BannerView
    {
        private readonly AdSize _size;
        private bool _loaded;
        private bool _hidden;
        private bool _destroyed;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            _size = adSize;
        }

        public event EventHandler<EventArgs> OnAdLoaded;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public event EventHandler<EventArgs> OnAdOpening;

        public event EventHandler<EventArgs> OnAdClosed;

        /// <summary>Loads on the next frame: OnAdLoaded.</summary>
        public void LoadAd(AdRequest request)
        {
            EngineLoop.Later(() =>
            {
                if (_destroyed)
                {
                    return;
                }

                _loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Show()
        {
            _hidden = false;
        }

        public void Hide()
        {
            _hidden = true;
        }

        public void Destroy()
        {
            _destroyed = true;
        }

        /// <summary>The banner's height in screen pixels.</summary>
        public float GetHeightInPixels()
        {
            return _size.HeightInPixels();
        }
    }
}
