/*
 * Slides the location screen's side buttons in from the screen edges when their conditions hold:
 * specials, daily gift, workers and video ad. Start, app resume or focus, and a return to the
 * Empty menu screen set _needUpdate, and the next Update calls Reset. Reset parks the buttons
 * off-screen and inactive, then starts CheckButtons. CheckButtons waits for DailyGiftsService's
 * internet time check, then runs the per-button checks, which call MoveInScreen only for a button
 * that is still inactive. Purchase, booster and ad events re-run checks without the Reset step.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Gamelogic.Extensions;
using Utils;

namespace Assets.Scripts.UI.LocationTabs
{
    public class LocationSideButtons : MonoBehaviour
    {
        /// <summary>
        /// Supplies the crown thresholds PrestigeForWondersUnlock and PrestigeForVideoAds that gate
        /// the workers and video ad buttons.
        /// </summary>
        public OtherSettings OtherSettings;

        [Header("Links")]
        public RectTransform QuestsButton;
        public RectTransform SpecialsButton;
        public RectTransform DailyGiftButton;
        public RectTransform WorkersButton;
        public RectTransform VideoAdButton;

        [Header("Icons")]
        public Image SpecialImage;
        public Sprite NoviceSprite;
        public Sprite RegularSprite;
        public Sprite BuyerSprite;

        /// <summary>
        /// Seconds each slide takes. The delays below stagger the left-side buttons, so specials
        /// enters after 1 s and the gift after 1.5 s, while right-side buttons start at once.
        /// </summary>
        private const float AnimationTime = 0.4f;
        private const float SpecialsDelay = 1f;
        private const float GiftsDelay = 1.5f;

        private EventManager _eventManager;
        /// <summary>
        /// Consumed in Update, so several triggers within one frame cause a single Reset.
        /// </summary>
        private bool _needUpdate;

        private void OnApplicationPause(bool paused)
        {
            if (!paused )
                _needUpdate = true;
        }

        private void OnApplicationFocus(bool focus)
        {
            if ( focus )
                _needUpdate = true;
        }

        private void OnEnable()
        {
            // The manager is cached so that OnDisable removes the listeners from the same instance
            // they were added to.
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<Events.PurchaseSuccessEvent>(OnPurchasSuccess);
            _eventManager.AddListener<Events.X2BoosterUsed>(OnX2BoosterUsed);
            _eventManager.AddListener<Events.MenuScreenShowEvent>(OnMenuShow);
            _eventManager.AddListener<Events.VideoAdLoadedEvent>(OnAdAvailable);
            _eventManager.AddListener<Events.VideoAdClosedEvent>(OnVideoAdClosed);
        }

        private void OnDisable()
        {
            if(_eventManager == null)
                return;

            _eventManager.RemoveListener<Events.PurchaseSuccessEvent>(OnPurchasSuccess);
            _eventManager.RemoveListener<Events.X2BoosterUsed>(OnX2BoosterUsed);
            _eventManager.RemoveListener<Events.MenuScreenShowEvent>(OnMenuShow);
            _eventManager.RemoveListener<Events.VideoAdLoadedEvent>(OnAdAvailable);
            _eventManager.RemoveListener<Events.VideoAdClosedEvent>(OnVideoAdClosed);
        }

        private void Start()
        {
            _needUpdate = true;
        }

        private void Update()
        {
            if (_needUpdate)
            {
                _needUpdate = false;
                Reset();
            }
        }

        private void Reset()
        {
            // Quests stays at x = 0. Left buttons are parked at minus their width and right
            // buttons at plus their width; for example, a 120-wide specials button sits at x =
            // -120, which is where MoveInScreen starts it.
            QuestsButton.anchoredPosition = new Vector2(0, QuestsButton.anchoredPosition.y);
            SpecialsButton.anchoredPosition = new Vector2(-SpecialsButton.rect.width, SpecialsButton.anchoredPosition.y);
            DailyGiftButton.anchoredPosition = new Vector2(-DailyGiftButton.rect.width, DailyGiftButton.anchoredPosition.y);
            WorkersButton.anchoredPosition = new Vector2(WorkersButton.rect.width, WorkersButton.anchoredPosition.y);
            VideoAdButton.anchoredPosition = new Vector2(VideoAdButton.rect.width, VideoAdButton.anchoredPosition.y);

            // Deactivating lets the checks slide these buttons in again, because each check skips
            // a button that is already active.
            SpecialsButton.gameObject.SetActive(false);
            DailyGiftButton.gameObject.SetActive(false);
            WorkersButton.gameObject.SetActive(false);
            VideoAdButton.gameObject.SetActive(false);

            StartCoroutine(CheckButtons());
        }

        private IEnumerator CheckButtons()
        {
            yield return new WaitForEndOfFrame();

            // The checks run in the Finally callback, after the time check ends, because the gift
            // and workers checks read CanActivate, HaveInternet and TimeCheated from this service.
            PersistentSingleton<Store.DailyGiftsService>.Instance.CheckInternetTime().Finally(() =>
            {
                CheckSpecialButton();
                CheckWorkersButton();
                CheckGiftsButton();
                CheckVideoAdButton();
            });
        }

        private void CheckGiftsButton()
        {
            if (PersistentSingleton<Store. DailyGiftsService>.Instance.CanActivate &&
                !DailyGiftButton.gameObject.activeSelf)
                MoveInScreen(DailyGiftButton, Enums.Direction.Left, GiftsDelay);
        }

        private void CheckSpecialButton()
        {
            // Defaults to 0 when nothing is stored. The stored type is compared with the current
            // special to detect a change.
            Enums.Specials lastType = (Enums.Specials) ObscuredPrefs.GetInt(PrefNames.SpecialLastType, 0);
            Enums.Specials currentType = Singleton<SpecialsUi>.Instance.GetCurrentSpecial();
            bool needSave = false;

            // Seeding with UtcNow makes the elapsed time zero when the type changed, so a new
            // special always shows.
            var lastSeen = DateTime.UtcNow;
            if (lastType != currentType)
                needSave = true;
            else
            {
                // An empty or unparsable stored value counts as a first sighting, and the current
                // time is saved below.
                var dateTimeStr = ObscuredPrefs.GetString(PrefNames.SpecialLastSeen, String.Empty);
                if (!DateTime.TryParse(dateTimeStr, out lastSeen))
                {
                    needSave = true;
                    lastSeen = DateTime.UtcNow;
                }
            }

            // The time is stored in round-trip "O" format from UtcNow, and TryParse can return it
            // as local time, so it is converted back to UTC before subtracting.
            lastSeen = lastSeen.ToUniversalTime();
            var dif = DateTime.UtcNow - lastSeen;

            // The button shows when the type changed or when the whole elapsed days are even. For
            // example, 10 hours gives Days 0 and shows, 30 hours gives Days 1 and does not, and 50
            // hours gives Days 2 and shows. The saved time is not rewritten on these shows, so
            // days keep counting from the first sighting.
            if (needSave || dif.Days % 2 == 0)
            {
                ChangeSpecialIcon(currentType);
                ObscuredPrefs.SetInt(PrefNames.SpecialLastType, (int)currentType);
                // Move icon in screen
                if (!SpecialsButton.gameObject.activeSelf)
                    MoveInScreen(SpecialsButton, Enums.Direction.Left, SpecialsDelay);
            }

            if (needSave)
                ObscuredPrefs.SetString(PrefNames.SpecialLastSeen, DateTime.UtcNow.ToString("O"));
        }

        private void ChangeSpecialIcon(Enums.Specials special)
        {
            // A special outside these three cases leaves the current sprite unchanged.
            switch (special)
            {
                case Enums.Specials.Novice:
                    SpecialImage.sprite = NoviceSprite;
                    break;
                case Enums.Specials.Regular:
                    SpecialImage.sprite = RegularSprite;
                    break;
                case Enums.Specials.Buyer:
                    SpecialImage.sprite = BuyerSprite;
                    break;
                
            }
        }

        private void CheckWorkersButton()
        {
            // Below the threshold, the button stays where Reset left it: inactive and off-screen
            // right.
            if (PersistentSingleton<ScoreSystem>.Instance.AllCrowns < OtherSettings.PrestigeForWondersUnlock)
                return;

            // Check Prestige, Internet and TimeCheating
            if (PersistentSingleton<Store.DailyGiftsService>.Instance.HaveInternet &&
                    !PersistentSingleton<Store.DailyGiftsService>.Instance.TimeCheated &&
                    !WorkersButton.gameObject.activeSelf)
            {
                MoveInScreen(WorkersButton, Enums.Direction.Right);
            }
        }

        private void CheckVideoAdButton()
        {
            // Under the threshold or while the x2 booster is active, the button is only moved
            // off-screen right, and its active state is left as it is.
            if (PersistentSingleton<ScoreSystem>.Instance.AllCrowns < OtherSettings.PrestigeForVideoAds ||
                 PersistentSingleton<ScoreSystem>.Instance.X2BoosterIsActive)
            {
                VideoAdButton.anchoredPosition = new Vector2(VideoAdButton.rect.width, VideoAdButton.anchoredPosition.y);
            }
            else
            {
                if (PersistentSingleton<Ads.AdService>.Instance.VideoAvailable && !VideoAdButton.gameObject.activeSelf)
                {
                    MoveInScreen(VideoAdButton, Enums.Direction.Right);
                }
                else
                {
                    // Reached when no video is available or the button is already active. An ad is
                    // requested, and the VideoAdLoadedEvent listener calls this method again.
                    PersistentSingleton<Ads.AdService>.Instance.RequestVideoAd();
                }
            }
        }

        /// <summary>
        /// The tween ends at x = 0 on the current y. OnStart fires only after the delay, so the
        /// button stays inactive until then; for example, the gift button waits 1.5 s, then snaps
        /// to -width, activates and eases in over 0.4 s.
        /// </summary>
        private void MoveInScreen(RectTransform rectTransform, Enums.Direction side, float delay = 0f)
        {
            Vector2 startPos = side == Enums.Direction.Left
                ? new Vector2(-rectTransform.rect.width, rectTransform.anchoredPosition.y)
                : new Vector2(rectTransform.rect.width, rectTransform.anchoredPosition.y);

            var endPos = new Vector2(0, rectTransform.anchoredPosition.y);

            rectTransform
                .DOAnchorPos(endPos, AnimationTime, false)
                .OnStart(() =>
                {
                    rectTransform.anchoredPosition = startPos;
                    rectTransform.gameObject.SetActive(true);
                })
                .SetEase(Ease.OutSine)
                .SetDelay(delay);
        }

        /// <summary>
        /// Snaps to x = 0 when the tween starts, eases out to the chosen edge, and deactivates the
        /// button on completion so a later check can bring it back.
        /// </summary>
        private void MoveOutScreen(RectTransform rectTransform, Enums.Direction side, float delay = 0f)
        {
            Vector2 endPos = side == Enums.Direction.Left
                ? new Vector2(-rectTransform.rect.width, rectTransform.anchoredPosition.y)
                : new Vector2(rectTransform.rect.width, rectTransform.anchoredPosition.y);

            var startPos = new Vector2(0, rectTransform.anchoredPosition.y);

            rectTransform
                .DOAnchorPos(endPos, AnimationTime, false)
                .OnStart(() =>
                {
                    rectTransform.anchoredPosition = startPos;
                })
                .OnComplete((() =>
                {
                    rectTransform.gameObject.SetActive(false);
                }))
                .SetEase(Ease.InSine)
                .SetDelay(delay);
        }

        public void GiftClick()
        {
            // The gift button leaves to the left while the Gifts screen enters from the left. The
            // screen's ScreenChangeButton is then set up once to go back to the Empty screen,
            // which OnMenuShow answers with a refresh.
            MoveOutScreen(DailyGiftButton, Enums.Direction.Left);
            PersistentSingleton<global::UI.MainUiSystem>.Instance.ShowScreen(Enums.MenuScreens.Gifts, Enums.Direction.Left);

            var screenChangeButton = PersistentSingleton<global::UI.MainUiSystem>.Instance.GiftsScreen.gameObject.GetComponentInChildren<global::UI.Buttons.ScreenChangeButton>();
            screenChangeButton.SetOneUse(Enums.MenuScreens.Empty, Enums.Direction.Right);
        }

        public void VideoAdCancelClick()
        {
            ObscuredPrefs.SetBool(PrefNames.X2TweenPaused, true);
            Singleton<global::UI.LocationTabs.LocationUiSystem>.Instance.ClosePopup();
        }

        private void OnPurchasSuccess(Events.PurchaseSuccessEvent e)
        {
            // The icon is refreshed at once, and CheckButtons runs without Reset, so buttons
            // already shown stay in place and only inactive ones can slide in.
            ChangeSpecialIcon(Singleton<SpecialsUi>.Instance.GetCurrentSpecial());
            StartCoroutine(CheckButtons());
        }

        private void OnAdAvailable(Events.VideoAdLoadedEvent e)
        {
            CheckVideoAdButton();
        }

        private void OnVideoAdClosed(Events.VideoAdClosedEvent e)
        {
            // The button stays active, so CheckVideoAdButton will not slide it in again until a
            // Reset deactivates it.
            VideoAdButton.anchoredPosition = new Vector2(VideoAdButton.rect.width, VideoAdButton.anchoredPosition.y);
        }

        private void OnX2BoosterUsed(Events.X2BoosterUsed e)
        {
            CheckVideoAdButton();
        }

        private void OnMenuShow(Events.MenuScreenShowEvent e)
        {
            if (e.NextScreen == Enums.MenuScreens.Empty)
            {
                _needUpdate = true;
            }
        }
    }
}
