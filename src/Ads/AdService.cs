using System;
using System.Collections.Generic;
using Enums;
using Events;
using GoogleMobileAds.Api;
using Locations;
using UnityEngine;
using Utils;

namespace Ads
{
    /// <summary>
    /// AdMob: the banner shown on request and one rewarded video kept ready. The ad ids come from
    /// the AdMobSettings asset. The SDK's callbacks are handed over to Update, so the game events
    /// (Banner*, VideoAd*) are always raised on the main thread. Whether a player gets a banner at
    /// all (donated players do not) is for the caller to decide.
    /// </summary>
    public class AdService : PersistentSingleton<AdService>
    {
        public AdMobSettings Settings;

        /// <summary>
        /// Used only when no settings were assigned in the inspector.
        /// </summary>
        private const string SettingsPath = "AdMobSettings";

        private readonly Queue<Action> _callbacks = new Queue<Action>();

        private BannerView _banner;
        private bool _bannerLoaded;
        private bool _bannerWanted;

        private RewardBasedVideoAd _video;
        private bool _videoLoading;
        /// <summary>
        /// Set by ShowVideo and cleared by the reward, so a video pays once and for the source and
        /// building it was shown for.
        /// </summary>
        private bool _rewardPending;
        private VideoAdSources _videoSource;
        private UserBuilding _videoBuilding;

        public bool BannerOnScreen { get; private set; }

        /// <summary>
        /// 0 while no banner is on screen.
        /// </summary>
        public float BannerHeightInPixels
        {
            get { return BannerOnScreen && _banner != null ? _banner.GetHeightInPixels() : 0f; }
        }

        public bool VideoAvailable
        {
            get { return _video != null && _video.IsLoaded(); }
        }

        private bool IsApple
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        /// <summary>
        /// Test ids in the editor and in debug builds, release ids otherwise.
        /// </summary>
        private AdMobSettings.AdIds Ids
        {
            get
            {
                bool test = Application.isEditor || Debug.isDebugBuild;
                AdMobSettings.AdIds ids;
                if (IsApple)
                {
                    ids = test ? Settings.AppleTestIds : Settings.AppleReleaseIds;
                }
                else
                {
                    ids = test ? Settings.AndroidTestIds : Settings.AndroidReleaseIds;
                }

                return ids ?? new AdMobSettings.AdIds();
            }
        }

        public override void Awake()
        {
            base.Awake();
            // A second copy is destroyed by the base class and must not hook the SDK.
            if (this == null)
            {
                return;
            }

            if (Settings == null)
            {
                Settings = ResourceLoader.GetData<AdMobSettings>(SettingsPath);
            }

            if (Settings == null)
            {
                Debug.LogError("AdMob settings not found, ads are off");
                return;
            }

            MobileAds.Initialize(IsApple ? Settings.AppleAppId : Settings.AndroidAppId);

            _video = RewardBasedVideoAd.Instance;
            _video.OnAdLoaded += OnVideoLoaded;
            _video.OnAdFailedToLoad += OnVideoFailedToLoad;
            _video.OnAdOpening += OnVideoOpening;
            _video.OnAdRewarded += OnVideoRewarded;
            _video.OnAdClosed += OnVideoClosed;
        }

        /// <summary>
        /// A video is asked for at once, so one is usually ready when a button offers it.
        /// </summary>
        private void Start()
        {
            RequestVideoAd();
        }

        private void Update()
        {
            while (true)
            {
                Action callback;
                lock (_callbacks)
                {
                    if (_callbacks.Count == 0)
                    {
                        break;
                    }

                    callback = _callbacks.Dequeue();
                }

                callback();
            }
        }

        private void OnDestroy()
        {
            if (_video != null)
            {
                _video.OnAdLoaded -= OnVideoLoaded;
                _video.OnAdFailedToLoad -= OnVideoFailedToLoad;
                _video.OnAdOpening -= OnVideoOpening;
                _video.OnAdRewarded -= OnVideoRewarded;
                _video.OnAdClosed -= OnVideoClosed;
                _video = null;
            }

            DestroyBanner();
        }

        /// <summary>
        /// The banner goes up once it has loaded; BannerShowEvent tells when.
        /// </summary>
        public void ShowBanner()
        {
            if (Settings == null || string.IsNullOrEmpty(Ids.BannerAdUnitId))
            {
                return;
            }

            _bannerWanted = true;
            if (_banner == null)
            {
                _bannerLoaded = false;
                _banner = new BannerView(Ids.BannerAdUnitId, AdSize.SmartBanner, Settings.AdPosition);
                _banner.OnAdLoaded += OnBannerLoaded;
                _banner.OnAdFailedToLoad += OnBannerFailedToLoad;
                _banner.LoadAd(new AdRequest.Builder().Build());
                return;
            }

            if (_bannerLoaded)
            {
                _banner.Show();
                SetBannerOnScreen(true);
            }
        }

        /// <summary>
        /// The banner is kept loaded, only hidden, so it can come back at once.
        /// </summary>
        public void HideBanner()
        {
            _bannerWanted = false;
            if (_banner != null)
            {
                _banner.Hide();
            }

            SetBannerOnScreen(false);
        }

        /// <summary>
        /// Asks for a rewarded video unless one is ready or loading. VideoAdLoadedEvent tells
        /// when it is ready.
        /// </summary>
        public void RequestVideoAd()
        {
            if (_video == null || _videoLoading || _video.IsLoaded() || string.IsNullOrEmpty(Ids.VideoAdUnitId))
            {
                return;
            }

            _videoLoading = true;
            _video.LoadAd(new AdRequest.Builder().Build(), Ids.VideoAdUnitId);
        }

        /// <summary>
        /// Plays the ready video. Its reward is raised as VideoAdRewardEvent with this source and
        /// building; with no video ready nothing is shown and a new one is asked for.
        /// </summary>
        public void ShowVideo(VideoAdSources source, UserBuilding building = null)
        {
            if (!VideoAvailable)
            {
                Debug.LogWarningFormat("No video ad ready for {0}", source);
                RequestVideoAd();
                return;
            }

            _videoSource = source;
            _videoBuilding = building;
            _rewardPending = true;
            _video.Show();
        }

        private void SetBannerOnScreen(bool onScreen)
        {
            if (BannerOnScreen == onScreen)
            {
                return;
            }

            BannerOnScreen = onScreen;
            if (onScreen)
            {
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new BannerShowEvent());
            }
            else
            {
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new BannerHideEvent());
            }
        }

        private void DestroyBanner()
        {
            if (_banner == null)
            {
                return;
            }

            _banner.OnAdLoaded -= OnBannerLoaded;
            _banner.OnAdFailedToLoad -= OnBannerFailedToLoad;
            _banner.Destroy();
            _banner = null;
            _bannerLoaded = false;
        }

        private void Post(Action callback)
        {
            lock (_callbacks)
            {
                _callbacks.Enqueue(callback);
            }
        }

        private void OnBannerLoaded(object sender, EventArgs args)
        {
            Post(() =>
            {
                if (_banner == null)
                {
                    return;
                }

                _bannerLoaded = true;
                // A loaded banner shows itself; one hidden while it loaded stays hidden.
                if (_bannerWanted)
                {
                    _banner.Show();
                    SetBannerOnScreen(true);
                }
                else
                {
                    _banner.Hide();
                }
            });
        }

        /// <summary>
        /// The failed banner is dropped, so the next ShowBanner tries a new one.
        /// </summary>
        private void OnBannerFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            Post(() =>
            {
                Debug.LogWarningFormat("Banner failed to load: {0}", args.Message);
                DestroyBanner();
                SetBannerOnScreen(false);
            });
        }

        private void OnVideoLoaded(object sender, EventArgs args)
        {
            Post(() =>
            {
                _videoLoading = false;
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new VideoAdLoadedEvent());
            });
        }

        /// <summary>
        /// No retry here: the buttons that offer a video ask again when they are checked.
        /// </summary>
        private void OnVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            Post(() =>
            {
                _videoLoading = false;
                Debug.LogWarningFormat("Video ad failed to load: {0}", args.Message);
            });
        }

        private void OnVideoOpening(object sender, EventArgs args)
        {
            Post(() => PersistentSingleton<EventManager>.Instance.TriggerEvent(new VideoAdOpenedEvent()));
        }

        private void OnVideoRewarded(object sender, Reward reward)
        {
            Post(() =>
            {
                if (!_rewardPending)
                {
                    return;
                }

                _rewardPending = false;
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new VideoAdRewardEvent(_videoSource, _videoBuilding));
            });
        }

        /// <summary>
        /// The next video is asked for as soon as one closes. The reward may still follow the
        /// close, as the SDK sends them in either order.
        /// </summary>
        private void OnVideoClosed(object sender, EventArgs args)
        {
            Post(() =>
            {
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new VideoAdClosedEvent());
                RequestVideoAd();
            });
        }
    }
}
