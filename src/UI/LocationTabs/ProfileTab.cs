/*
 * Drives the profile tab. Every frame it refreshes prestige, capital, income per second and
 * leaderboard rating from the save and score systems. The Facebook area is shown through a
 * four-state machine whose start and end callbacks toggle the spinner, login, no-friends and
 * friends panels. Friends come from CloudService and are cached in static fields shared by every
 * instance. On enable they are reloaded only when logged in and the cache is older than sixty
 * seconds. The state machine built in Awake must exist before OnEnable or any button handler
 * switches states.
 */
using System;
using System.Collections.Generic;
using Cloud;
using Events;
using Facebook.Unity;
using Gamelogic.Extensions;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Utils;
#pragma warning disable 0618

namespace UI.LocationTabs
{
    public class ProfileTab : MonoBehaviour
    {
        #region private data
        /// <summary>
        /// Each state's start callback shows its panel and its end callback hides it.
        /// </summary>
        private enum UiStates
        {
            Loading,
            NeedLogin,
            NoFriends,
            HaveFriends
        }

        /// <summary>
        /// Static, so it survives re-enables and is shared by every instance. It is set while a
        /// login or friends request is pending and cleared by both the success and the failure
        /// callbacks.
        /// </summary>
        private static bool _waitResponse;

        private ScoreSystem _score;

        private EventManager _eventManager;

        private string _currentLocation;

        private OtherSettings _otherSettings;

        private StateMachine<UiStates> _stateMachine;

        /// <summary>
        /// Null means never loaded or the last load failed, and an empty list means no friends.
        /// Both lead to the NoFriends state.
        /// </summary>
        private static List<FbUser> _friends;

        /// <summary>
        /// MinValue makes the first logged-in enable always load friends.
        /// </summary>
        private static DateTime _lastFriendsUpdate = DateTime.MinValue;

        private const int FriendsUpdateIntervalSec = 60;

        /// <summary>
        /// The rating is shown as "&gt;200" when the save holds no positive leaderboard result.
        /// </summary>
        private const int LeaderboardTopCount = 200;

        #endregion

        #region inspector data

        [TermsPopup]
        public string PrestigeNA = string.Empty;

        [Header("Stats")]
        public Image FlagImage;
        public Text RatingText;
        public Text PrestigeText;
        public Text CityCoinsText;
        public Text CpsText;

        [Header("Tooltips")]
        public CanvasGroup PrestigeTooltipGroup;
        public CanvasGroup RatingTooltipGroup;

        [Header("Facebook")]
        public GameObject AnonPanel;
        public GameObject FbLoginError;
        public GameObject FbNotHaveFriendsPanel;
        public GameObject FbFriendsPanel;
        public GameObject SpinnerPanel;
        public FriendsScrollPanel FriendsScrollPanel;
        public Text RewardValueText;

        #endregion

        #region MonoBehaviour
       
        private void Awake()
        {
            _otherSettings = ResourceLoader.GetData<OtherSettings>("OtherSettings");

            AnonPanel.gameObject.SetActive(false);
            FbLoginError.gameObject.SetActive(false);
            FbNotHaveFriendsPanel.gameObject.SetActive(false);
            FbFriendsPanel.gameObject.SetActive(false);
            SpinnerPanel.gameObject.SetActive(false);

            _stateMachine = new StateMachine<UiStates>();
            _stateMachine.AddState(UiStates.Loading, OnLoadingStart, null, OnLoadingEnd);
            _stateMachine.AddState(UiStates.NeedLogin, OnNeedLoginStart, null, OnNeedLoginEnd);
            _stateMachine.AddState(UiStates.NoFriends, OnNoFriendsStart, null, OnNoFriendsEnd);
            _stateMachine.AddState(UiStates.HaveFriends, OnHaveFriendsStart, null, OnHaveFriendsEnd);

            // Starts in NeedLogin; OnEnable then switches to the right state through UpdateFbView.
            _stateMachine.CurrentState = UiStates.NeedLogin;
        }

        private void OnEnable()
        {
            PrestigeTooltipGroup.gameObject.SetActive(false);
            RatingTooltipGroup.gameObject.SetActive(false);

            _score = PersistentSingleton<ScoreSystem>.Instance;
            _eventManager = PersistentSingleton<EventManager>.Instance;
            // The location is read once per enable, so the capital and income figures follow
            // whichever location was current at that moment.
            _currentLocation = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;

            // Falls back to the "INT" flag when no country has been stored.
            var locId = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(PrefNames.MyLastCountry, "INT");
            var flag = ResourceLoader.GetFlag(locId);
            FlagImage.sprite = flag;
            FlagImage.GetComponent<FitToSize>().Fit();

            _eventManager.AddListener<BuildingUpgradeCompleteEvent>(OnUpgradeComplete);
            CalcCps(_currentLocation);

            UpdateFbView();

            // Updating friends leaderboard, if logged in and cache expired
            // Empty friends leaderboard will be shown, if results wasn't received previously
            if (FB.IsLoggedIn && (DateTime.UtcNow - _lastFriendsUpdate).TotalSeconds > FriendsUpdateIntervalSec)
            {
                UpdateFriendsLeaderboard();
            }
        }

        private void OnDisable()
        {
            TweenHelper.FadeOut(PrestigeTooltipGroup);
            TweenHelper.FadeOut(RatingTooltipGroup);
            _eventManager.RemoveListener<BuildingUpgradeCompleteEvent>(OnUpgradeComplete);
        }

        private void Update()
        {
            if (_stateMachine != null)
            {
                _stateMachine.Update();
            }
            // Runs every frame, including CalcCps walking all the buildings of the location.
            UpdateStats();
        }

       #endregion

        private void UpdateFriendsLeaderboard()
        {
            _waitResponse = true;
            // The spinner shows only when nothing is cached. With a cached list, the old friends
            // stay visible while the reload runs.
            if (_friends == null)
            {
                _stateMachine.CurrentState = UiStates.Loading;
            }
            CloudService.LoadFriendsLeaderboard()
                .Then(friends =>
                {
                    _waitResponse = false;
                    FriendsUpdated(string.Empty, friends);
                })
                .Catch(exception =>
                {
                    _waitResponse = false;
                    // A failure clears the cache, so the tab falls back to NoFriends rather than
                    // showing stale friends.
                    FriendsUpdated(exception.Message, null);
                });
        }

        private void FriendsUpdated(string error, List<FbUser> fbUsers)
        {
            _waitResponse = false;
            _friends = string.IsNullOrEmpty(error) ? fbUsers : null;
            // The timestamp is updated on failure too, so a failed load is not retried on enable
            // for another sixty seconds.
            _lastFriendsUpdate = DateTime.UtcNow;
            UpdateFbView();
        }
        
        #region button handlers
        public void FacebookLogin()
        {
            // Ignores taps while a login or friends request is pending.
            if (_waitResponse)
            {
                return;
            }

            PersistentSingleton<Sound.SoundSystem>.Instance.PlayClickSound();
            // When already logged in, the button only reloads the friends list.
            if (FB.IsLoggedIn)
            {
                UpdateFriendsLeaderboard();
            }
            else
            {
                _stateMachine.CurrentState = UiStates.Loading;
                _waitResponse = true;
                CloudService.FacebookLogin()
                    .Then(cancelled =>
                    {
                        _waitResponse = false;
                        // A cancelled login returns to NeedLogin without the error line, whereas a
                        // thrown failure shows it.
                        if (cancelled)
                        {
                            ShowNeedLogin(false);
                        }
                        else
                        {
                            UpdateFriendsLeaderboard();
                            // Ask user to sync current progress
                            PersistentSingleton<MainUiSystem>.Instance.AddPopupAsLast(Enums.Popups.CloudAutosave);
                        }
                    })
                    .Catch(exception =>
                    {
                        _waitResponse = false;
                        ShowNeedLogin(true);
                    });
            }
        }

        public void FacebookLogout()
        {
            _waitResponse = false;
            // Redraws once the logout completes, choosing the panel from FB.IsLoggedIn at that
            // point.
            CloudService.FacebookLogout().Done(UpdateFbView);
        }
        #endregion

        private void OnUpgradeComplete(BuildingUpgradeCompleteEvent e)
        {
            CalcCps(_currentLocation);
        }

        private void UpdateStats()
        {
            var save = PersistentSingleton<Saves.SaveSystem>.Instance.GetLastSave();
            int rating = save.LeaderboardCurrentResult;

            PrestigeText.text = _score.AllCrowns.ToString("F2");

            CityCoinsText.text = NumberFormat.ToFormattedString(_score.GetCapital(_currentLocation), '.', 0);

            CpsText.text = NumberFormat.ToFormattedString(CalcCps(_currentLocation), '.', 0);

            // For example, with PrestigeForRating at 10, 9.5 crowns shows the PrestigeNA text. At
            // 10 crowns it shows the rating, or ">200" if there is none.
            if (_score.AllCrowns >= _otherSettings.PrestigeForRating)
            {
                RatingText.text = rating > 0 ? rating.ToString() : string.Format(">{0}", LeaderboardTopCount);
            }
            else
            {
                RatingText.text = ScriptLocalization.Get(PrestigeNA);
            }
        }
        
        /// <summary>
        /// Sums Cps over the location's buildings that give passive income and have
        /// AutoCollectWithMods set. Other buildings add nothing, and a location with no buildings
        /// gives 0. Being static, it needs no tab instance.
        /// </summary>
        public static double CalcCps(string location)
        {
            var buildings = PersistentSingleton<Locations.BuildingsPool>.Instance.GetUserBuildingsByLocation(location);
            var cps = 0.0;
            foreach (var b in buildings)
            {
                if (b.BonusType != Enums.BonusType.PassiveIncome)
                {
                    continue;
                }

                if (!b.PassiveComponent.AutoCollectWithMods)
                {
                    continue;
                }

                cps += b.PassiveComponent.Cps;
            }

            return cps;
        }

        #region private methods

        private void UpdateFbView()
        {
            if (FB.IsLoggedIn)
            {
                if (_friends == null || _friends.Count == 0)
                {
                    _stateMachine.CurrentState = UiStates.NoFriends;
                } 
                else
                {
                    // The list is filled before entering HaveFriends, so the panel already has
                    // content when it is shown.
                    FriendsScrollPanel.ShowFriends(_friends);
                    _stateMachine.CurrentState = UiStates.HaveFriends;
                }
            }
            else
            {
                ShowNeedLogin(false);
            }
        }

        private void ShowNeedLogin(bool error)
        {
            // The error line is set before the state switch, and it stays as set until the next
            // ShowNeedLogin call.
            FbLoginError.gameObject.SetActive(error);
            _stateMachine.CurrentState = UiStates.NeedLogin;
        }

        private void OnLoadingStart(UiStates prevstate, UiStates nextstate)
        {
            SpinnerPanel.gameObject.SetActive(true);
        }

        private void OnLoadingEnd(UiStates prevstate, UiStates nextstate)
        {
            SpinnerPanel.gameObject.SetActive(false);
        }

        private void OnNeedLoginStart(UiStates prevstate, UiStates nextstate)
        {
            // The reward badge, which is RewardValueText's parent, is hidden once the Facebook
            // reward has been received. Otherwise it shows GemsByFacebookLogin with no decimals.
            if (PersistentSingleton<ScoreSystem>.Instance.FacebookRewardReceived)
            {
                RewardValueText.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                RewardValueText.text = _otherSettings.GemsByFacebookLogin.ToString("F0");
                RewardValueText.transform.parent.gameObject.SetActive(true);
            }

            AnonPanel.gameObject.SetActive(true);
        }

        private void OnNeedLoginEnd(UiStates prevstate, UiStates nextstate)
        {
            AnonPanel.gameObject.SetActive(false);
        }

        private void OnNoFriendsStart(UiStates prevstate, UiStates nextstate)
        {
            FbNotHaveFriendsPanel.gameObject.SetActive(true);
        }

        private void OnNoFriendsEnd(UiStates prevstate, UiStates nextstate)
        {
            FbNotHaveFriendsPanel.gameObject.SetActive(false);
        }

        private void OnHaveFriendsStart(UiStates prevstate, UiStates nextstate)
        {
            FbFriendsPanel.gameObject.SetActive(true);
        }

        private void OnHaveFriendsEnd(UiStates prevstate, UiStates nextstate)
        {
            FbFriendsPanel.gameObject.SetActive(false);
        }

        #endregion
    }
}
