// Stand-in for the Google Mobile Ads Unity plug-in (v3 era), GoogleMobileAds.Api.BannerView: a
// banner that loads on the next frame (or fails, when a test asks) and shows or hides. Visible
// and AnyVisible tell a test whether a banner would be on screen; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>A banner ad. Like the plug-in's, it is on screen once loaded, until hidden or destroyed.</summary>
    public class BannerView
    {
        private static readonly List<BannerView> _live = new List<BannerView>();

        private readonly AdSize _size;
        private bool _loaded;
        private bool _hidden;
        private bool _destroyed;

        static BannerView()
        {
            EngineLoop.Resetting += () =>
            {
                lock (_live)
                {
                    _live.Clear();
                }

                NextLoadFails = false;
            };
        }

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            _size = adSize;
            lock (_live)
            {
                _live.Add(this);
            }
        }

        public event EventHandler<EventArgs> OnAdLoaded;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public event EventHandler<EventArgs> OnAdOpening;

        public event EventHandler<EventArgs> OnAdClosed;

        /// <summary>Test switch: the next banner load fails (consumed by that load).</summary>
        public static bool NextLoadFails { get; set; }

        /// <summary>For tests: whether this banner would be on screen (loaded, not hidden or destroyed).</summary>
        public bool Visible
        {
            get { return _loaded && !_hidden && !_destroyed; }
        }

        /// <summary>For tests: whether any banner would be on screen.</summary>
        public static bool AnyVisible
        {
            get
            {
                lock (_live)
                {
                    return _live.Any(b => b.Visible);
                }
            }
        }

        /// <summary>Loads on the next frame: OnAdLoaded, or OnAdFailedToLoad when a test asked.</summary>
        public void LoadAd(AdRequest request)
        {
            bool fail = NextLoadFails;
            NextLoadFails = false;
            AdEvents.Enqueue(() =>
            {
                if (_destroyed)
                {
                    return;
                }

                if (fail)
                {
                    OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs {Message = "No fill"});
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
            lock (_live)
            {
                _live.Remove(this);
            }
        }

        /// <summary>The banner's height in screen pixels.</summary>
        public float GetHeightInPixels()
        {
            return _size.HeightInPixels();
        }
    }
}
