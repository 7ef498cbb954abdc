/*
 * Drives the in-game HUD of a tower run by reacting to events from the shared EventManager. A game
 * start resets the counters; block hits and cancels update the height label, the undo button and
 * the streak banner; coin changes add to a per-game earnings group; game over shows the best
 * score. Listeners are added in OnEnable and removed in OnDisable, so events reach it only while
 * it is enabled. The location stored on game start is read by later handlers and by UndoBlock, so
 * a GameStartEvent must come first. It also shows or hides the ad banner and handles undo
 * requests.
 */
using System;
using DG.Tweening;
using Ads;
using Enums;
using Events;
using Gamelogic.Extensions;
using I2.Loc;
using Locations;
using Saves;
using Store;
using Sound;
using Tower;
using UI.iPhoneX;
using UI.LocationTabs;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class TowerPlayUiSystem : Singleton<TowerPlayUiSystem>
    {
        /// <summary>
        /// Source of the undo price. If it is left empty in the inspector, OnEnable takes the one
        /// held by the score system.
        /// </summary>
        public ActionsCost        ActionsCost;                
        [Header("Undo button")]
        public CanvasGroup        UndoBtn;
        public CurrencyGroup      UndoCost;
        
        [Header("Score")]        
        public RectTransform CurrencyPanel;        
        
        public Text              CoinsText;
        public Text              GemsText;

        public CanvasGroup       LastScoreGroup;

        public CurrencyGroup   LastScoreCurrency;

        [Header("Streak")]
        public CanvasGroup StreakGroup;
        public Text        StreakTypeText;
        public Text        StreakCountText;

        [Header("Other")]
        public Text TowerHeightText;
        public Text BestScoreText;        
        
        public CanvasGroup Booster2X;               
        
        [HideInInspector]
        public bool TutorialMode;                

        private EventManager              _eventManager;
        private ScoreSystem               _score;        
        private Locations.LocationInfo _currentLocation;        

        /// <summary>
        /// Sum of positive coin deltas since the last game start, shown in the last-score group as
        /// "+N".
        /// </summary>
        private double     _coinsPerGame = 0;
        
        /// <summary>
        /// Pending delayed fade-out of the streak group. It is non-null only while that hide is
        /// scheduled, which stops a second hide from being stacked and lets later hits, cancels or
        /// game over kill it.
        /// </summary>
        private Tween      _streakTween;        
        private Tween      _coinsTween;

        private const float StreakHideDelay = 0.2f;
        
        private const float LastScoreHideDelay  = 0.6f;
        private const float LastScoreShowTime   = 0.2f;
        
        /// <summary>
        /// Location name compared with the ordinal, case-sensitive String.Equals to pick the
        /// alternate streak wording.
        /// </summary>
        private const string ItalyName = "Italy";
        
        /// <summary>
        /// Every group starts transparent and inactive, so the first fade-in starts from zero
        /// alpha.
        /// </summary>
        private void Awake()
        {
            UndoBtn.alpha    = 0;
            StreakGroup.alpha   = 0;
            LastScoreGroup.alpha = 0;

            Booster2X.gameObject.SetActive(false);
            UndoBtn.gameObject.SetActive(false);
            StreakGroup.gameObject.SetActive(false);                        
            LastScoreGroup.gameObject.SetActive(false);            
            
            TowerHeightText.text = "0";            
            BestScoreText.text   = "0";
            BestScoreText.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _score        = PersistentSingleton<ScoreSystem>.Instance;
            // Fallback only; an ActionsCost assigned in the inspector is kept.
            if (ActionsCost == null)
                ActionsCost = _score.ActionsCost;
            
            _eventManager.AddListener<GameStartEvent>(OnGameStart);
            _eventManager.AddListener<GameOverEvent>(OnGameOver);
            _eventManager.AddListener<BlockHitEvent>(OnBlockHit);
            _eventManager.AddListener<BlockCancelEvent>(OnBlockCancel);
            _eventManager.AddListener<ContinueUsedEvent>(OnContinueUsed);
            _eventManager.AddListener<CoinsChanged>(OnCoinsChanged);
            _eventManager.AddListener<PurchaseSuccessEvent>(OnPurchaseSuccessEvent);

            // Moves the undo button, currency panel and last-score group to fixed y positions,
            // keeping their x.
            if (PhoneXDetecter.IsIPhoneX())
            {
                var undoRectTransform = UndoBtn.GetComponent<RectTransform>();
                var lastScoreRectTransform = LastScoreGroup.GetComponent<RectTransform>();
                
                undoRectTransform.anchoredPosition = new Vector2(undoRectTransform.anchoredPosition.x,-70);
                CurrencyPanel.anchoredPosition = new Vector2(CurrencyPanel.anchoredPosition.x,-90);
                lastScoreRectTransform.anchoredPosition = new Vector2(lastScoreRectTransform.anchoredPosition.x,-170);
            }
        }

        /// <summary>
        /// Must remove exactly the seven listeners added in OnEnable, or the event manager keeps
        /// calling into a disabled object.
        /// </summary>
        private void OnDisable()
        {
            _eventManager.RemoveListener<GameStartEvent>(OnGameStart);            
            _eventManager.RemoveListener<GameOverEvent>(OnGameOver);
            _eventManager.RemoveListener<BlockHitEvent>(OnBlockHit);
            _eventManager.RemoveListener<BlockCancelEvent>(OnBlockCancel);
            _eventManager.RemoveListener<ContinueUsedEvent>(OnContinueUsed);
            _eventManager.RemoveListener<CoinsChanged>(OnCoinsChanged);
            _eventManager.RemoveListener<PurchaseSuccessEvent>(OnPurchaseSuccessEvent);
        }

        /// <summary>
        /// Runs once; a successful purchase runs the same check again later.
        /// </summary>
        private void Start()
        {
            CheckBanner();
        }

        /// <summary>
        /// Resets the per-game coin total and all labels for a new run, and stores the location
        /// that later handlers and UndoBlock read.
        /// </summary>
        private void OnGameStart(GameStartEvent e)
        {          
            _coinsPerGame =  0;  
            _currentLocation = e.Location;
            UndoCost.SetValue(ActionsCost.Undo);
            UndoBtn.gameObject.SetActive(false);
            CoinsText.text = _score.GetCoins(_currentLocation.Name).ToFormattedString();
            GemsText.text  = _score.Gems.ToString();
            LastScoreGroup.gameObject.SetActive(false);            
            StreakGroup.gameObject.SetActive(false);
            Booster2X.gameObject.SetActive(PersistentSingleton<ScoreSystem>.Instance.X2BoosterIsActive);
            TowerHeightText.text = "0";
            BestScoreText.gameObject.SetActive(false);
        }

        private void OnGameOver(GameOverEvent e)
        {
            // A pending delayed streak hide is killed so it cannot fire after the game-over fade.
            if(_streakTween != null && _streakTween.IsActive())
            {
                _streakTween.Kill();
                _streakTween = null;
            }

            // A new record shows a localized label. Otherwise it shows the localized best word, a
            // colon and the stored best for this location, so a best of 42 ends in ": 42".
            if (e.IsBestResult)
                BestScoreText.text = ScriptLocalization.TowerScreen.best_result;
            else
            {
                var bestScore = PersistentSingleton<ScoreSystem>.Instance.GetBestScore(_currentLocation.Name);

                BestScoreText.text = $"{ScriptLocalization.TowerScreen.best}: {bestScore}";
            }

            BestScoreText.gameObject.SetActive(true);

            StreakGroup.FadeOut(true, 0.3f, Ease.InSine);
            UndoBtn.FadeOut(true, 0.3f, Ease.InSine);                                    
        }

        /// <summary>
        /// The label shows TowerHeight minus one, so a height of 4 shows 3. The undo button is
        /// faded in once height passes 1, and only while it is inactive, so later hits do not
        /// restart the fade.
        /// </summary>
        private void OnBlockHit(BlockHitEvent blockHitEvent)
        {
            TowerHeightText.text = (blockHitEvent.TowerHeight - 1).ToString();
            
            if (blockHitEvent.TowerHeight > 1 && !UndoBtn.gameObject.activeSelf)
            {
                UndoBtn.FadeIn(0.3f, Ease.InSine);                
            }

            // Any streak of one or more refreshes the banner. Hit types other than Good and
            // Perfect leave the previous type text in place.
            if (blockHitEvent.StreakCount >= 1)                                        
            {              
                if (blockHitEvent.HitType == HitTypes.Good)
                {
                    StreakTypeText.text =  String.Equals(_currentLocation.Name, ItalyName) ? ScriptLocalization.TowerScreen.ideally : ScriptLocalization.TowerScreen.good;
                }

                if (blockHitEvent.HitType == HitTypes.Perfect)
                {
                    StreakTypeText.text = String.Equals(_currentLocation.Name, ItalyName) ? ScriptLocalization.TowerScreen.steady : ScriptLocalization.TowerScreen.perfect;
                }

                StreakCountText.text = $"{blockHitEvent.StreakCount}x";
                // The count, such as "3x", is visible only from a streak of 2, so a first hit
                // shows just the type label.
                StreakCountText.gameObject.SetActive(blockHitEvent.StreakCount > 1);

                // Kills a pending delayed hide so it cannot hide the banner that this hit has just
                // refreshed.
                if(_streakTween != null && _streakTween.IsActive())
                {
                    _streakTween.Kill();
                    _streakTween = null;
                }    

                // Fades in only when the banner is hidden or partly faded, so a fully shown banner
                // is not faded again on each hit.
                if (!StreakGroup.gameObject.activeSelf || StreakGroup.alpha < 1)
                {                    
                    StreakGroup.FadeIn(0.3f, Ease.InSine);                                        
                }                                              
            }
            else if(StreakGroup.gameObject.activeSelf && _streakTween == null)            
            {
              
                // The streak is broken. After StreakHideDelay the banner fades out, then it is
                // deactivated and the field is cleared so the next break can schedule a new hide.
                _streakTween = StreakGroup.FadeOut(false, 0.3f, Ease.InSine).SetDelay(StreakHideDelay).OnComplete(() =>
                {
                    StreakGroup.gameObject.SetActive(false);
                    _streakTween = null;
                });                                
            }                        
        }           

        /// <summary>
        /// Kills any pending streak hide, fades the banner out and shows TowerHeight minus one. At
        /// height 1 the undo button fades out, which mirrors the height &gt; 1 rule that shows it
        /// in OnBlockHit.
        /// </summary>
        private void OnBlockCancel(BlockCancelEvent blockCancelEvent)
        {
            if(_streakTween != null && _streakTween.IsActive())
            {
                _streakTween.Kill();
                _streakTween = null;
            }

            StreakGroup.FadeOut(true, 0.3f, Ease.InSine);

            TowerHeightText.text = (blockCancelEvent.TowerHeight - 1).ToString();
            if (blockCancelEvent.TowerHeight == 1)
            {
                UndoBtn.FadeOut(true,0.3f, Ease.InSine);
            }
        }

        /// <summary>
        /// The run goes on after a continue, so the best-score label set at game over is hidden
        /// again.
        /// </summary>
        private void OnContinueUsed(ContinueUsedEvent e)
        {
            TowerHeightText.text = (e.TowerHeight-1).ToString();
            
            BestScoreText.gameObject.SetActive(false);
        }                                

        private void OnCoinsChanged(CoinsChanged e)
        {            
            if (_coinsTween != null)
            {
                _coinsTween.Kill();
                LastScoreGroup.alpha = 1;              
            }                

            // Negative deltas are ignored: deltas of +5, -3 and +10 show "+15", not "+12".
            if (e.CoinsDelta > 0)
                _coinsPerGame += e.CoinsDelta;

            LastScoreCurrency.SetValue($"+{_coinsPerGame.ToFormattedString()}", Currency.Coins, true);
            
            // The text is refreshed on every change, but the fade starts only when the group is
            // hidden or partly faded.
            if (!LastScoreGroup.gameObject.activeSelf || LastScoreGroup.alpha < 1)
            {
                LastScoreGroup.FadeIn(LastScoreShowTime, Ease.InSine);
            }                                                               

            LastScoreGroup.gameObject.SetActive(true);
        }

        private void OnPurchaseSuccessEvent(PurchaseSuccessEvent e)
        {
            CheckBanner();
        }

        /// <summary>
        /// Shows the ad banner only for saves without the Donated flag and outside tutorial mode;
        /// in every other case the banner is hidden.
        /// </summary>
        private void CheckBanner()
        {
            bool isDonated = PersistentSingleton<SaveSystem>.Instance.GetLastSave().Donated;
            
            if (!isDonated && !TutorialMode)
                PersistentSingleton<AdService>.Instance.ShowBanner();
            else
                PersistentSingleton<AdService>.Instance.HideBanner();
        }
        
        /// <summary>
        /// If the score system reports enough funds for the undo price in this location, a click
        /// sound plays and CancelBlock is called on the tower builder. Otherwise, outside tutorial
        /// mode, the store item closest to the price given the current gems is offered in a
        /// need-money popup.
        /// </summary>
        public void UndoBlock()
        {
            var scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            var undoPrice = ActionsCost.Undo;

            if (scoreSystem.HaveEnough(undoPrice, _currentLocation.Name))
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                Singleton<AbstractTowerBuilder>.Instance.CancelBlock();
            }
            else
            {
                // In tutorial mode there is no feedback when funds are short.
                if (TutorialMode)
                    return;
                
                var closestItem = scoreSystem.StoreItemsList.GetClosestToPrice((int)PersistentSingleton<ScoreSystem>.Instance.Gems, undoPrice);
                PersistentSingleton<MainUiSystem>.Instance.ShowNeedMoneyPopup(closestItem);
            }
        }
        
        /// <summary>
        /// Returns the height label text: TowerHeight minus one from the latest hit, cancel or
        /// continue, or "0" after a game start.
        /// </summary>
        public string GetScore()
        {           
            return TowerHeightText.text;
        }

        /// <summary>
        /// Hides the currency panel and the last-score group. ReturnFromTowerScreenshoot activates
        /// both again afterwards, whatever their state was before.
        /// </summary>
        public void PrepareToTowerScreenshoot()
        {
            CurrencyPanel.gameObject.SetActive(false);
            LastScoreGroup.gameObject.SetActive(false);
        }
        
        public void ReturnFromTowerScreenshoot()
        {
            CurrencyPanel.gameObject.SetActive(true);
            LastScoreGroup.gameObject.SetActive(true);
        }    
    }
}
