/*
 * Shows a scrollable leaderboard with two tabs, a prestige ranking and a per-location tower
 * ranking, both fetched from a cloud service. OnEnable restores the last opened tab from saved
 * prefs and starts a request, and the toggle handlers start later ones. Each request chains two
 * loads, the top list and then the player's own entry; LeaderboarUpdated then filters and numbers
 * the rows, fills the player's row and re-initialises the scroller, which pulls rows through
 * ElementReveled. A small state machine, ticked from Update, shows the spinner, error panel, main
 * panel and tooltips as a request moves between Loading, a tab state and Error.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Cloud;
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using I2.Loc;
using UnityEngine;
using Utils;
using UnityEngine.UI;

namespace UI.LocationTabs
{
    public class LeaderboardUi : MonoBehaviour
    {
        /// <summary>
        /// Settings falls back to the OtherSettings resource in Awake when left unassigned in the
        /// inspector.
        /// </summary>
        [Header("Links")]
        public OtherSettings Settings;
        /// <summary>
        /// Initialised with RowPrefab and the filtered row count, and it asks for each revealed
        /// row's data through OnElementReveal.
        /// </summary>
        public ScrollOptimizer Scroller;

        public RectTransform MainPanel;
        public RectTransform LoadingSpinner;
        public RectTransform ErrorPanel;
        public RectTransform MePanel;
        public LeaderboardRow MeRow;
        public Text PrestigeText;

        [Header("Tabs buttons")]
        public Toggle PrestigeTabBtn;

        public Toggle TowerTabBtn;

        [Header("Bottom Texts")] public RectTransform PrestigeTooltip;
        public Text TowersTooltip;

        [Header("Prefab")] public GameObject RowPrefab;

        /// <summary>
        /// Loaded separately from Settings; LeaderboarUpdated reads PrestigeForRating from both.
        /// </summary>
        private OtherSettings _otherSettings;
        /// <summary>
        /// These three are static, so the pending-request flag, the own entry and the rows are
        /// shared by every instance and survive disable and enable, while _requestStartTime belongs
        /// to each instance.
        /// </summary>
        private static bool _waitResponse;
        private static LeaderboardData _meData;
        private static List<LeaderboardData> _rows;
        /// <summary>
        /// Set in Awake and at each request start; a pending request blocks new ones only until
        /// RequestTimeout seconds have passed since this time.
        /// </summary>
        private DateTime _requestStartTime;

        private Tween _tweenPrestigeTabBtn;
        private Tween _tweenTowerTabBtn;

        /// <summary>
        /// Used only as the "&gt;200" label for a player not found among the returned rows.
        /// </summary>
        private const int LeaderboardTopCount = 200;

        public Color ActiveBtnColor = Color.white;
        public Color NotActiveBtnColor = Color.white;

        [TermsPopup]
        public string PrestigeNA = string.Empty;

        /// <summary>
        /// Values start at 1; Prestige (2) and Tower (3) are stored under LastLeaderboardTabOpened,
        /// so reordering them changes which tab saved prefs restore.
        /// </summary>
        private enum UiStates
        {
            Loading = 1,
            Prestige,
            Tower,
            Error,
        }

        private StateMachine<UiStates> _stateMachine;
        /// <summary>
        /// In seconds.
        /// </summary>
        private const int RequestTimeout = 5;

        /// <summary>
        /// Hides every panel so that only the state callbacks show them, registers the four states
        /// with enter and exit callbacks, and starts in Loading.
        /// </summary>
        private void Awake()
        {
            _requestStartTime = DateTime.UtcNow;
            _otherSettings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
            MainPanel.gameObject.SetActive(false);
            MePanel.gameObject.SetActive(false);
            ErrorPanel.gameObject.SetActive(false);
            LoadingSpinner.gameObject.SetActive(false);
            
            PrestigeTooltip.gameObject.SetActive(false);
            TowersTooltip.gameObject.SetActive(false);

            if (Settings == null)
            {
                Settings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
            }

            _stateMachine = new StateMachine<UiStates>();
            _stateMachine.AddState(UiStates.Loading, OnLoadingStart, null, OnLoadingEnd);
            _stateMachine.AddState(UiStates.Error, OnErrorStart, null, OnErrorEnd);
            _stateMachine.AddState(UiStates.Prestige, OnPrestigeStart, null, OnPrestigeEnd);
            _stateMachine.AddState(UiStates.Tower, OnTowerStart, null , OnTowerEnd);
            _stateMachine.CurrentState = UiStates.Loading;
        }

        void OnEnable()
        {
            Scroller.OnElementReveal += ElementReveled;
            LocalizationManager.OnLocalizeEvent += LocalizeTowerTooltip;
            // Both toggles are switched off and greyed before the saved tab is restored; the
            // change listeners are added only afterwards, so setting isOn here fires no handler
            // and the request is started directly.
            PrestigeTabBtn.group.SetAllTogglesOff();
            PrestigeTabBtn.graphic.color = NotActiveBtnColor;
            TowerTabBtn.graphic.color = NotActiveBtnColor;
            
            // Any saved value other than Tower, including a missing one, opens the prestige tab.
            var tab = (UiStates) ObscuredPrefs.GetInt(PrefNames.LastLeaderboardTabOpened, (int) UiStates.Prestige);
            if (tab == UiStates.Tower)
            {
                TowerTabBtn.isOn = true;
                TowerTabBtn.graphic.color = ActiveBtnColor;
                UpdateTowerLeaderboard();
            }
            else
            {
                PrestigeTabBtn.isOn = true;
                PrestigeTabBtn.graphic.color = ActiveBtnColor;
                UpdatePrestigeLeaderboard();
            }

            PrestigeTabBtn.onValueChanged.AddListener(OnPrestigeToggleChange);
            TowerTabBtn.onValueChanged.AddListener(OnTowerToggleChange);
        }

        /// <summary>
        /// Removes everything OnEnable added, so re-enabling doesn't register the handlers twice.
        /// </summary>
        void OnDisable()
        {
            Scroller.OnElementReveal -= ElementReveled;
            LocalizationManager.OnLocalizeEvent -= LocalizeTowerTooltip;
            
            PrestigeTabBtn.onValueChanged.RemoveListener(OnPrestigeToggleChange);
            TowerTabBtn.onValueChanged.RemoveListener(OnTowerToggleChange);
        }

        void Update()
        {
            if (_stateMachine != null)
            {
                _stateMachine.Update();
            }
        }

        /// <summary>
        /// The toggles are locked while loading so they can't start another request mid-load;
        /// OnLoadingEnd unlocks them on any exit from Loading.
        /// </summary>
        void OnLoadingStart(UiStates prevstate, UiStates nextstate)
        {
            LoadingSpinner.gameObject.SetActive(true);
            PrestigeTabBtn.interactable = false;
            TowerTabBtn.interactable = false;
            
        }

        void OnLoadingEnd(UiStates prevstate, UiStates nextstate)
        {
            LoadingSpinner.gameObject.SetActive(false);
            PrestigeTabBtn.interactable = true;
            TowerTabBtn.interactable = true;
        }

        void OnErrorStart(UiStates prevstate, UiStates nextstate)
        {
            ErrorPanel.gameObject.SetActive(true);
        }

        void OnErrorEnd(UiStates prevstate, UiStates nextstate)
        {
            ErrorPanel.gameObject.SetActive(false);
        }

        void OnPrestigeStart(UiStates prevstate, UiStates nextstate)
        {
            MainPanel.gameObject.SetActive(true);
            // The own row appears only once a response has supplied an entry.
            MePanel.gameObject.SetActive(_meData != null);

            
            // With fewer total crowns than PrestigeForRating the player isn't ranked, so the
            // tooltip shows the required amount without decimals.
            if (ScoreSystem.Instance.AllCrowns < Settings.PrestigeForRating)
            {
                PrestigeText.text = Settings.PrestigeForRating.ToString("F0");
                PrestigeTooltip.gameObject.SetActive(true);
            }
            else
            {
                PrestigeTooltip.gameObject.SetActive(false);
            }
        }

        void OnPrestigeEnd(UiStates current, UiStates next)
        {
            PrestigeTooltip.gameObject.SetActive(false);
           
            MainPanel.gameObject.SetActive(false);
            MePanel.gameObject.SetActive(false);
        }

        void OnTowerStart(UiStates prevstate, UiStates nextstate)
        {
            LocalizeTowerTooltip();
            TowersTooltip.gameObject.SetActive(true);
            MainPanel.gameObject.SetActive(true);
            MePanel.gameObject.SetActive(_meData != null);
        }

        void OnTowerEnd(UiStates prevstate, UiStates nextstate)
        {
            TowersTooltip.gameObject.SetActive(false);
            MainPanel.gameObject.SetActive(false);
            MePanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds "location name - month year" for the tower tab, and also runs on every
        /// localization change. The month is first formatted with the invariant culture, then
        /// re-formatted with the culture mapped from the current language code; if that lookup or
        /// the culture creation throws, the error is logged and the invariant text stays.
        /// </summary>
        void LocalizeTowerTooltip()
        {
            var now = DateTime.UtcNow;

            var locName = ScriptLocalization.Get(DataShareSystem.Instance.CurrentLocation.NameTerm);
            var month = now.ToString("MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
            
            try
            {
                var langCode = TimeHelper.CultureCodes[LocalizationManager.CurrentLanguageCode];
                var cultureInfo =  new System.Globalization.CultureInfo(langCode);
           
                month = now.ToString("MMMM yyyy", cultureInfo);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Lang: {0}\n{1}", LocalizationManager.CurrentLanguageCode, e);
            }
            
            TowersTooltip.text = string.Format("{0} - {1}", locName, month);
        }
        
        /// <summary>
        /// The flag is shared by both tabs: a new request is refused while one is pending unless it
        /// started at least RequestTimeout seconds ago, e.g. a call 2 seconds after a request
        /// returns at once, while one after 6 seconds starts afresh.
        /// </summary>
        private void UpdatePrestigeLeaderboard()
        {
            if (_waitResponse)
            {
                if ((DateTime.UtcNow - _requestStartTime).TotalSeconds < RequestTimeout)
                {
                    return;
                }
            }

            _waitResponse = true;
            _requestStartTime = DateTime.UtcNow;

            _stateMachine.CurrentState = UiStates.Loading;

            // Holds the top list from the first load for the second callback; on failure it keeps
            // whatever arrived, still empty if the first load failed.
            var rowsList = new List<LeaderboardData>();

            CloudService.LoadPrestigeLeaderboard()
                .Then(list =>
                {
                    rowsList = list;
                    return CloudService.LoadMeInPrestigeLeaderboard();
                })
                .Then(meData =>
                {
                    _waitResponse = false;
                    
                    LeaderboarUpdated(rowsList, meData, true);
                    _stateMachine.CurrentState = UiStates.Prestige;
                })
                .Catch((exception =>
                {
                    _waitResponse = false;
                    
                    LeaderboarUpdated(rowsList, null, true);
                    _stateMachine.CurrentState = UiStates.Error;
                }));
        }

        /// <summary>
        /// Same flow as UpdatePrestigeLeaderboard, but both loads are keyed by the current
        /// location's name and no score filter is applied.
        /// </summary>
        private void UpdateTowerLeaderboard()
        {
            if (_waitResponse)
            {
                if ((DateTime.UtcNow - _requestStartTime).TotalSeconds < RequestTimeout)
                {
                    return;
                }
            }

            _waitResponse = true;
            _requestStartTime = DateTime.UtcNow;
            _stateMachine.CurrentState = UiStates.Loading;

            var location = DataShareSystem.Instance.CurrentLocation.Name;
            var rowsList = new List<LeaderboardData>();

            CloudService.LoadTowerLeaderboard(location)
                .Then(list =>
                {
                    rowsList = list;
                    return CloudService.LoadMeInTowerLeaderboard(location);
                })
                .Then(meData =>
                {
                    _waitResponse = false;
                    
                    LeaderboarUpdated(rowsList, meData, false);
                    _stateMachine.CurrentState = UiStates.Tower;
                })
                .Catch((exception =>
                {
                    _waitResponse = false;
                    
                    LeaderboarUpdated(rowsList, null, false);
                    _stateMachine.CurrentState = UiStates.Error;
                }));
        }

        /// <summary>
        /// In prestige mode rows scoring below PrestigeForRating are dropped; the rest get 1-based
        /// places in list order, e.g. scores 900, 40, 700 with a threshold of 100 become places 1
        /// and 2.
        /// </summary>
        void LeaderboarUpdated(List<LeaderboardData> rows, LeaderboardData meData, bool isPrestige)
        {
            _meData = meData;
            _rows = new List<LeaderboardData>();
            foreach (var data in rows)
            {
                if (isPrestige && data.Score < Settings.PrestigeForRating)
                {
                    continue;
                }
                
                _rows.Add(data);
            }
            
            for (int i = 0; i < _rows.Count; i++)
            {
                _rows[i].Place = i + 1;
            }

            // The own entry takes the place of the matching UserId in the filtered rows; if none
            // matches its place is -1, and in prestige mode its score becomes the local crown
            // total.
            if (_meData != null)
            {
                var dataInLb = _rows.Find(data => string.Equals(_meData.UserId, data.UserId));
                if (dataInLb == null)
                {
                    if (isPrestige)
                    {
                        _meData.Score = (float) ScoreSystem.Instance.AllCrowns;
                    }
                    
                    //not in leaderboard (wasn't top 200 after update)
                    _meData.Place = -1; 
                }
                else
                {
                    _meData.Place = dataInLb.Place;
                }

                // A placed player shows "N.", an unplaced one ">200"; in prestige mode a player
                // below the threshold shows the PrestigeNA term instead.
                string placeString = string.Empty;
                if (isPrestige)
                {
                    if (ScoreSystem.Instance.AllCrowns >= _otherSettings.PrestigeForRating)
                    {
                        placeString = _meData.Place>0 ? $"{_meData.Place}." : $">{LeaderboardTopCount}";
                    }
                    else
                    {
                        placeString = ScriptLocalization.Get(PrestigeNA);
                    }
                }
                else
                {
                    placeString = _meData.Place>0 ? $"{_meData.Place}." : $">{LeaderboardTopCount}";
                }

                MeRow.SetRow(placeString, _meData.Score, _meData.DisplayName, _meData.Avatar, _meData.Country, isPrestige);
                
                if (isPrestige)
                {
                    // Only prestige results broadcast the own entry to event listeners.
                    PersistentSingleton<EventManager>.Instance.TriggerEvent(new MyPrestigeRatingUpdated(_meData));
                }
            }
            else
            {
                MeRow.SetRow(null);
            }
            
            // Runs last, so the rows revealed by the scroller read the rebuilt _rows.
            Scroller.Init(RowPrefab, _rows.Count);
        }
        
        /// <summary>
        /// The scroller's index i is used directly as a position in _rows.
        /// </summary>
        void ElementReveled(GameObject go, int i)
        {
            go.GetComponent<LeaderboardRow>().SetRow(_rows[i]);
        }
        
        /// <summary>
        /// Runs for both on and off: any playing colour tween is killed and a 0.3 s fade to the
        /// matching colour starts. Only switching on loads, and only when this tab isn't already
        /// the current state; the tab is saved as last opened even if the pending-request check
        /// refuses the load.
        /// </summary>
        void OnPrestigeToggleChange(bool value)
        {
            if (_tweenPrestigeTabBtn != null)
            {
                if (_tweenPrestigeTabBtn.IsPlaying())
                {
                    _tweenPrestigeTabBtn.Kill();
                }
            }

            _tweenPrestigeTabBtn = PrestigeTabBtn.GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>()
                .DOColor(value ? ActiveBtnColor : NotActiveBtnColor, 0.3f)
                .SetEase(Ease.OutSine);
                
            
            if (value && _stateMachine.CurrentState != UiStates.Prestige)
            {
                UpdatePrestigeLeaderboard();
                ObscuredPrefs.SetInt(PrefNames.LastLeaderboardTabOpened, (int)UiStates.Prestige);
            }
        }
        
        /// <summary>
        /// Mirrors OnPrestigeToggleChange for the tower tab.
        /// </summary>
        void OnTowerToggleChange(bool value)
        {
            if (_tweenTowerTabBtn != null)
            {
                if (_tweenTowerTabBtn.IsPlaying())
                {
                    _tweenTowerTabBtn.Kill();
                }
            }

            _tweenTowerTabBtn = TowerTabBtn.GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>()
                .DOColor(value ? ActiveBtnColor : NotActiveBtnColor, 0.3f)
                .SetEase(Ease.OutSine);
            
            if (value && _stateMachine.CurrentState != UiStates.Tower)
            {
                UpdateTowerLeaderboard();
                ObscuredPrefs.SetInt(PrefNames.LastLeaderboardTabOpened, (int)UiStates.Tower);
            }
        }
    }
}
