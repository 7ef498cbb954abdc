/*
 * Runs the tower mode's game-over panel: on a game-over event it fills in tips, prices, booster
 * state, ad buttons and pending-upgrade counts, then fades the panel in. Event handlers registered
 * in OnEnable keep the ad button, the remove-ads button and the panel height current while it is
 * shown, and Update ticks the double-coins countdown and applies the height every frame. Public
 * methods are button actions that spend currency or open other scenes. A tap off the UI restarts
 * the scene, and Escape returns to the city. Both wait for a short delay after game over.
 */
using System;
using I2.Loc;
using GameAnalyticsSDK;
using UI.LocationTabs;
using Enums;
using Events;
using Ads;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Gamelogic.Extensions;
using Lean.Touch;
using Locations;
using Sound;
using Store;
using Tower;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

namespace UI
{
    /// <summary>
    /// The panel is shown and hidden by changing its CanvasGroup alpha, and Awake starts it at
    /// zero.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class TowerGameOverUiSystem : Singleton<TowerGameOverUiSystem>
    {
        public OtherSettings Settings;
        public ActionsCost ActionsCost;
        public GameOverTips GameOverTips;
        public CanvasGroup MainGroup;
        public RectTransform ShareButton;
        public ImprovementsCountPanel BackCountPanel;

        [Header("Prices")] public CurrencyGroup ContinuePrice;
        public CurrencyGroup X2BoosterPrice;
        public CurrencyGroup MoneyRainPrice;
        public CurrencyGroup MoneyRainBonus;
        public CurrencyGroup VideoAdPrice;

        [Header("Tips")] public CanvasGroup TipGroup;
        public Text TipText;

        [Header("Boosters")] public RollingTween X2BoosterButton;
        public RollingTween MoneyRainButton;
        public Text X2TimeLeftText;
        public Button ContinueButton;

        [Header("Ads")] public RectTransform BottomPanel;
        public RectTransform VideoAdButton;
        public RectTransform RemoveAdsButton;

        private EventManager _eventManager;

        /// <summary>
        /// Counts ContinueUsedEvents since Start; nothing in this class reads it.
        /// </summary>
        private int _continueUsed;
        /// <summary>
        /// Time.time at the last game over; tap, Escape and shop actions compare against it, so the
        /// input that ended the run does not also fire them.
        /// </summary>
        private float _gameOverTime;

        private Tween _boostersTween;

        private RectTransform _mainGroupRect;
        private Vector2 _mainGroupStartSize;

        /// <summary>
        /// Height the panel should have; CheckSize sets it and Update writes it to the rect every
        /// frame.
        /// </summary>
        private float _targetGroupHeight;
        /// <summary>
        /// Countdown for an active double-coins booster, ticked in Update; null when none is
        /// running.
        /// </summary>
        private Clock _x2TimeLeftClock;

        /// <summary>
        /// Location whose prices and balances are used; refreshed on every game over.
        /// </summary>
        private Locations.LocationInfo _currentLocation;
        /// <summary>
        /// Length of a bought double-coins booster in seconds, which is one day.
        /// </summary>
        private const int X2DurationSeconds = 86400;
        /// <summary>
        /// True while a tower screenshot is being taken, so taps do not restart the scene during
        /// capture.
        /// </summary>
        private bool _sharing;

        private void Awake()
        {
            MainGroup.alpha = 0f;
            // The start size is cached once, so banner shrinking in CheckSize is always computed
            // from the full height and never from an already reduced one.
            _mainGroupRect = MainGroup.GetComponent<RectTransform>();
            _mainGroupStartSize = _mainGroupRect.sizeDelta;
            _targetGroupHeight = _mainGroupRect.sizeDelta.y;

            if (Settings == null)
            {
                Settings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
            }
        }

        private void OnEnable()
        {
            if (ActionsCost == null)
            {
                // Falls back to the score system's cost table when none is assigned in the
                // inspector.
                ActionsCost = PersistentSingleton<ScoreSystem>.Instance.ActionsCost;
            }

            LeanTouch.OnFingerTap += OnFingerTap;
            _eventManager = PersistentSingleton<EventManager>.Instance;

            // Every listener added here is removed in OnDisable, so a disabled panel gets no
            // events.
            _eventManager.AddListener<GameOverEvent>(OnGameOver);
            _eventManager.AddListener<ContinueUsedEvent>(OnContinueUsed);
            _eventManager.AddListener<PurchaseSuccessEvent>(OnPurchaseSuccess);
            _eventManager.AddListener<BannerShowEvent>(OnBannerShow);
            _eventManager.AddListener<BannerHideEvent>(OnBannerHide);
            _eventManager.AddListener<VideoAdLoadedEvent>(OnAdAvailable);
            _eventManager.AddListener<VideoAdClosedEvent>(OnVideoAdClosed);
        }

        private void OnDisable()
        {
            _eventManager.RemoveListener<GameOverEvent>(OnGameOver);
            _eventManager.RemoveListener<ContinueUsedEvent>(OnContinueUsed);
            _eventManager.RemoveListener<PurchaseSuccessEvent>(OnPurchaseSuccess);
            _eventManager.RemoveListener<BannerShowEvent>(OnBannerShow);
            _eventManager.RemoveListener<BannerHideEvent>(OnBannerHide);
            _eventManager.RemoveListener<VideoAdLoadedEvent>(OnAdAvailable);
            _eventManager.RemoveListener<VideoAdClosedEvent>(OnVideoAdClosed);

            LeanTouch.OnFingerTap -= OnFingerTap;

            // Dropping the clock stops Update from ticking it and its callbacks from touching the
            // UI.
            _x2TimeLeftClock = null;
        }

        private void Start()
        {
            _continueUsed = 0;

            _currentLocation = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;

            // Booster buttons and the panel start hidden until the first game over.
            X2BoosterButton.gameObject.SetActive(false);
            MoneyRainButton.gameObject.SetActive(false);

            MainGroup.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (_x2TimeLeftClock != null)
            {
                _x2TimeLeftClock.Update(Time.deltaTime);
            }

            // Escape counts only during game over and only after the tap threshold has passed
            // since it began.
            if (TowerGameSystem.Instance.CurrentState == GameStates.GameOver && Input.GetKeyDown(KeyCode.Escape)
                                                                             && Time.time - _gameOverTime >
                                                                             LeanTouch.CurrentTapThreshold)
            {
                BackToCity();
            }

            // Applied every frame, so a height change from CheckSize shows up on the next Update.
            _mainGroupRect.sizeDelta = new Vector2(_mainGroupStartSize.x, _targetGroupHeight);
        }

        private void OnFingerTap(Lean.Touch.LeanFinger leanFinger)
        {
            // Taps on UI elements, taps outside game over and taps during screenshot capture are
            // ignored.
            if (TowerGameSystem.Instance.CurrentState != GameStates.GameOver || leanFinger.IsOverGui || _sharing)
            {
                return;
            }

            if (Time.time - _gameOverTime < LeanTouch.CurrentTapThreshold)
            {
                return;
            }

            // Reloading the active scene restarts the tower run.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        private void OnGameOver(GameOverEvent gameOverEvent)
        {
            _currentLocation = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
            _gameOverTime = Time.time;

            //tips
            var showTips = false;
            // Tips show when the saved game countdown reaches zero or when ShowEveryMSeconds have
            // passed since the last tip, and never in tutorial mode. Example: a countdown of 3
            // with a recent tip is saved as 2.
            var gamesToNextTip = PlayerPrefs.GetInt(PrefNames.GamesToNextTip, 0);
            var lastTipTime = TimeHelper.GetDate(PrefNames.LastTipShow, DateTime.MinValue);
            var secondsAgo = (DateTime.UtcNow - lastTipTime).TotalSeconds;
            var tutorialMode = TowerPlayUiSystem.Instance.TutorialMode;

            if (!tutorialMode && (gamesToNextTip <= 0 || secondsAgo >= GameOverTips.ShowEveryMSeconds))
            {
                showTips = true;
            }
            else
            {
                // Tutorial games still count down, so the first game after the tutorial may show a
                // tip.
                gamesToNextTip--;
            }

            if (showTips)
            {
                // The countdown resets to the full interval whenever a tip is shown.
                gamesToNextTip = GameOverTips.ShowEveryNGames;
                TipGroup.gameObject.SetActive(true);
                TipGroup.alpha = 1f;
                var tipIndex = UnityEngine.Random.Range(0, GameOverTips.Tips.Length);
                TipText.text = ScriptLocalization.Get(GameOverTips.Tips[tipIndex]);
                // The show time is stored in UTC, matching the DateTime.UtcNow it is compared
                // with.
                TimeHelper.SetDate(PrefNames.LastTipShow, DateTime.UtcNow);
            }
            else
            {
                TipGroup.gameObject.SetActive(false);
            }

            PlayerPrefs.SetInt(PrefNames.GamesToNextTip, gamesToNextTip);

            var scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            // Tower count minus one is taken as the reached height. A tie with the best score also
            // pulses the share button.
            var lastHeight = gameOverEvent.Tower.Count - 1;
            var bestScore = scoreSystem.GetBestScore(_currentLocation.Name);
            ShareButton.gameObject.SetActive(!tutorialMode);
            if (lastHeight >= bestScore)
            {
                Shake(ShareButton);
            }
            else if (_shakeTween != null && _shakeTween.IsPlaying())
            {
                _shakeTween.Kill(false);
            }

            var builder = TowerGameSystem.Instance.ActiveBuilder;
            var checkpointHeight = builder.GetCheckpointHeight();
            // Continue is offered only once a checkpoint exists. Example: with CheckpointEvery 10,
            // the checkpoint height must be at least 9.
            var canContinueFromCheckpoint = checkpointHeight >= builder.Settings.CheckpointEvery - 1;
            ContinueButton.gameObject.SetActive(canContinueFromCheckpoint);
            ContinuePrice.SetValue(ActionsCost.Continue);
            MoneyRainPrice.SetValue(ActionsCost.MoneyRainBooster);
            MoneyRainBonus.SetValue(NumberFormat.ToFormattedString(scoreSystem.GetMoneyRainCoins(_currentLocation.Name)),
                Currency.Coins, true);
            // SetValue writes the formatted coin amount first, and the plus sign is then added to
            // that text.
            MoneyRainBonus.Count.text = "+" + MoneyRainBonus.Count.text;
            MoneyRainButton.GetComponent<Button>().interactable = scoreSystem.MoneyRainIsActive;

            // While the booster runs, its buy button is disabled and shows the remaining time
            // instead of a price.
            if (scoreSystem.X2BoosterIsActive)
            {
                X2BoosterButton.GetComponent<Button>().interactable = false;
                X2BoosterPrice.gameObject.SetActive(false);
                X2TimeLeftText.gameObject.SetActive(true);
                SetX2TimeLeft(scoreSystem.X2BoosterTimeLeft);
            }
            else
            {
                X2BoosterButton.GetComponent<Button>().interactable = true;
                X2TimeLeftText.gameObject.SetActive(false);
                X2BoosterPrice.gameObject.SetActive(true);
                X2BoosterPrice.SetValue(ActionsCost.X2Booster);
            }

            var newImprovements = PersistentSingleton<ImprovementsSystem>.Instance.GetPreparedImprovementsCount();
            var newBuildings = BuildingsCountPanel.GetPreparedBuildingCount(_currentLocation.Name);
            var newWonders = WondersCountPanel.GetNewWondersCount();
            // The back button badge shows the sum of ready improvements, ready buildings and new
            // wonders.
            BackCountPanel.SetCount(newImprovements + newBuildings + newWonders);

            CheckVideoAdButton();
            CheckRemoveAdsButton();
            CheckSize();
            TweenHelper.FadeIn(MainGroup, 0.3f, Ease.InSine);
        }

        private void CheckVideoAdButton()
        {
            var lastAdStr = ObscuredPrefs.GetString(PrefNames.LastTowerAdView);
            // An unparsable or missing stamp becomes DateTime.MinValue, so the interval counts as
            // elapsed and the ad can be offered.
            if (!DateTime.TryParse(lastAdStr, out var lastAdTime))
            {
                lastAdTime = DateTime.MinValue;
            }
            // The stamp is written in UTC and read back as local time.
            lastAdTime = lastAdTime.ToUniversalTime();

            // Requires more than TowerVideoIntervalSec seconds since the last video started from
            // this panel.
            var canShowAd = (DateTime.UtcNow - lastAdTime).TotalSeconds > Settings.TowerVideoIntervalSec;
            if (canShowAd)
            {
                if (AdService.Instance.VideoAvailable)
                {
                    VideoAdPrice.SetValue("+" + Settings.TowerVideoGemsReward, Currency.Gems, true);
                    VideoAdButton.gameObject.SetActive(true);
                }
                else
                {
                    VideoAdButton.gameObject.SetActive(false);
                    // When no video is loaded, one is requested; the VideoAdLoadedEvent it raises
                    // calls this method again to show the button.
                    AdService.Instance.RequestVideoAd();
                }
            }
            else
            {
                VideoAdButton.gameObject.SetActive(false);
            }
        }

        private void CheckRemoveAdsButton()
        {
            var donated = PersistentSingleton<Saves.SaveSystem>.Instance.GetLastSave().Donated;
            RemoveAdsButton.gameObject.SetActive(!donated);
        }

        private void CheckSize()
        {
            // The panel is shortened by the banner's share of the screen. Example: with a start
            // height of 1000, a banner of 150 px and a screen of 1920 px, the factor is 0.078125,
            // 78 is removed and the target height is 922.
            if (AdService.Instance.BannerOnScreen)
            {
                float bannerPixels = AdService.Instance.BannerHeightInPixels;
                var koef = bannerPixels / Screen.height;
                var height = Mathf.RoundToInt(_mainGroupStartSize.y * koef);
                _targetGroupHeight = _mainGroupStartSize.y - height;
            }
            else
            {
                _targetGroupHeight = _mainGroupStartSize.y;
            }
        }

        private void OnContinueUsed(ContinueUsedEvent e)
        {
            _continueUsed++;
            // Hides the panel while play continues from the checkpoint.
            TweenHelper.FadeOut(MainGroup, true, 0.3f, Ease.InSine);
        }

        private void OnPurchaseSuccess(PurchaseSuccessEvent e)
        {
            // A purchase may change the donated flag, which hides the remove-ads button.
            CheckRemoveAdsButton();
        }

        private void OnAdAvailable(VideoAdLoadedEvent e)
        {
            CheckVideoAdButton();
        }

        private void OnVideoAdClosed(VideoAdClosedEvent e)
        {
            // The button stays hidden until the next game over rechecks the interval, because
            // ShowVideoAd already stored the view time.
            VideoAdButton.gameObject.SetActive(false);
        }

        private void OnBannerShow(BannerShowEvent e)
        {
            CheckSize();
        }

        private void OnBannerHide(BannerHideEvent e)
        {
            CheckSize();
        }

        public void BackToCity()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            // Goes back to the last location with no menu tab selected.
            PersistentSingleton<SceneSystem>.Instance.LoadLastLocation(MenuTabs.None);
        }

        public void ChangeCity(string locationName)
        {
            // The chosen location is stored before the Tower scene loads, so the new scene picks
            // it up.
            var location = PersistentSingleton<ScoreSystem>.Instance.LocationsList.GetByName(locationName);
            PersistentSingleton<DataShareSystem>.Instance.CurrentLocation = location;
            PersistentSingleton<SceneSystem>.Instance.ChangeScene("Tower");
        }

        public void ToogleBoosters()
        {
            // Only the double-coins button's tween is tracked, so a call while it is still running
            // is ignored and both buttons stay in step.
            if (_boostersTween != null && _boostersTween.IsPlaying())
            {
                return;
            }

            MoneyRainButton.Toggle();
            _boostersTween = X2BoosterButton.Toggle();
        }

        public void ContinueGame()
        {
            // Ignored outside game over, so a continue cannot be triggered during play.
            if (TowerGameSystem.Instance.CurrentState != GameStates.GameOver)
            {
                return;
            }

            var scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            var continuePrice = ActionsCost.Continue;
            // HaveEnough is only checked here; returning to the checkpoint happens through the
            // builder.
            if (scoreSystem.HaveEnough(continuePrice, _currentLocation.Name))
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                Singleton<AbstractTowerBuilder>.Instance.ReturnToCheckpoint();
            }
            else
            {
                // When the player cannot afford it, a store offer is chosen from the gem balance
                // and the missing price and shown in a popup.
                var closest = scoreSystem.StoreItemsList.GetClosestToPrice((int) PersistentSingleton<ScoreSystem>.Instance.Gems, continuePrice);
                PersistentSingleton<MainUiSystem>.Instance.ShowNeedMoneyPopup(closest);
            }
        }

        public void UseX2Booster()
        {
            var scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            var x2Price = ActionsCost.X2Booster;
            if (scoreSystem.HaveEnough(x2Price, _currentLocation.Name))
            {
                // After activation, the same UI changes are made as in OnGameOver's active-booster
                // branch, and the in-play booster indicator is also shown.
                scoreSystem.ActivateX2Booster(X2DurationSeconds, false);
                X2BoosterButton.GetComponent<Button>().interactable = false;
                X2BoosterPrice.gameObject.SetActive(false);
                X2TimeLeftText.gameObject.SetActive(true);
                SetX2TimeLeft(scoreSystem.X2BoosterTimeLeft);
                TowerPlayUiSystem.Instance.Booster2X.gameObject.SetActive(true);
            }
            else
            {
                var closest = scoreSystem.StoreItemsList.GetClosestToPrice((int) PersistentSingleton<ScoreSystem>.Instance.Gems, x2Price);
                PersistentSingleton<MainUiSystem>.Instance.ShowNeedMoneyPopup(closest);
            }
        }

        public void UseMoneyRain()
        {
            var scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            var moneyRainPrice = ActionsCost.MoneyRainBooster;
            if (scoreSystem.HaveEnough(moneyRainPrice, _currentLocation.Name))
            {
                scoreSystem.ActivateMoneyRain(_currentLocation.Name);
                // Disabled after use for the rest of this game-over screen; the next game over
                // sets it again from MoneyRainIsActive.
                MoneyRainButton.GetComponent<Button>().interactable = false;
            }
            else
            {
                var closest = scoreSystem.StoreItemsList.GetClosestToPrice((int) PersistentSingleton<ScoreSystem>.Instance.Gems, moneyRainPrice);
                PersistentSingleton<MainUiSystem>.Instance.ShowNeedMoneyPopup(closest);
            }
        }

        private void SetX2TimeLeft(TimeSpan timeLeft)
        {
            // A new clock replaces any earlier one, and Update ticks only the current one.
            _x2TimeLeftClock = new Clock();
            _x2TimeLeftClock.AddTime((float) timeLeft.TotalSeconds);
            _x2TimeLeftClock.Unpause();
            // The text is updated only when the whole seconds change, not every frame.
            _x2TimeLeftClock.OnSecondsChanged += () => { X2TimeLeftText.text = TimeHelper.FormatTime(_x2TimeLeftClock.TimeInSeconds, false); };
            // On expiry the button returns to its buyable state and the in-play booster indicator
            // is hidden.
            _x2TimeLeftClock.OnClockExpired += () =>
            {
                X2TimeLeftText.gameObject.SetActive(false);
                X2BoosterPrice.gameObject.SetActive(true);
                X2BoosterButton.GetComponent<Button>().interactable = true;
                TowerPlayUiSystem.Instance.Booster2X.gameObject.SetActive(false);
            };
            // Writes the text at once, so the full time shows before the first seconds change.
            X2TimeLeftText.text = TimeHelper.FormatTime((int) timeLeft.TotalSeconds, false);
        }

        public void ShowVideoAd()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            // The stamp is written before the video starts, in round-trip "O" format, and
            // CheckVideoAdButton later reads it to enforce the interval.
            ObscuredPrefs.SetString(PrefNames.LastTowerAdView, DateTime.UtcNow.ToString("O"));
            AdService.Instance.ShowVideo(VideoAdSources.TowerGameOver);
        }
        
        public void ReturnToShop()
        {
            // A half-second guard after game over stops an early tap from opening the store.
            if (Time.time - _gameOverTime < 0.5f)
            {
                return;
            }

            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            GameAnalytics.NewDesignEvent(AnalyticsNames.AdRemoveClick);
            // Opens the last location with the store tab selected.
            PersistentSingleton<SceneSystem>.Instance.LoadLastLocation(MenuTabs.Store);
        }

        /// <summary>
        /// Looping pulse on the share button, kept so a later game over can stop it.
        /// </summary>
        private Tween _shakeTween;

        private void Shake(RectTransform rect)
        {
            // A pulse from an earlier game over is stopped first; its kill restores the scale.
            if (_shakeTween != null && _shakeTween.IsPlaying())
            {
                _shakeTween.Kill(false);
            }

            var startScale = rect.localScale;
            // Punches the scale by 0.3 on x and y, five times in one second, repeating without
            // end. Each callback restores the saved scale, so a stopped or looping pulse never
            // leaves the button enlarged, and the null check covers a destroyed button.
            _shakeTween = rect.DOPunchScale(new Vector3(0.3f, 0.3f), 1f, 5, 1f)
                  .SetEase(Ease.Linear)
                  .SetLoops(-1, LoopType.Restart)
                  .OnStepComplete(() =>
                   {
                       if (rect != null)
                       {
                           rect.localScale = startScale;
                       }
                   })
                  .OnComplete(() =>
                   {
                       if (rect != null)
                       {
                           rect.localScale = startScale;
                       }
                   })
                  .OnKill(() =>
                   {
                       if (rect != null)
                       {
                           rect.localScale = startScale;
                       }
                   });
        }

        public void PrepareToTowerScreenshoot()
        {
            // Hides the panel for the capture and blocks tap restarts until
            // ReturnFromTowerScreenshoot is called.
            MainGroup.gameObject.SetActive(false);
            _sharing = true;
        }

        public void ReturnFromTowerScreenshoot()
        {
            // Shows the panel again and lets taps restart the scene.
            MainGroup.gameObject.SetActive(true);
            _sharing = false;
        }
    }
}
