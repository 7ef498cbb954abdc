/*
 * Popup version of BuildingPanel that adds a move button, a miracle icon and a rewarded-video
 * button for upgrades in progress. Ad availability is kept in _showVideoAdBtn, which is set from
 * AdService on enable and then changed by the loaded and closed ad events. UpdateView reads that
 * flag, so a change appears on the next UpdateView call. SetBuilding also places the icon, the
 * level label and the progress bar around the measured title width.
 */
using Ads;
using Enums;
using Events;
using Gamelogic.Extensions;
using I2.Loc;
using Locations;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using OtherSettings = Utils.OtherSettings;

namespace UI.LocationTabs
{
    public class PopupBuildingPanel : BuildingPanel
    {
        public Button MoveButton;
        public Image MiracleIcon;
        public RectTransform IconTransform;
        public RectTransform LevelTransform;
        public RectTransform VideoAdButton;
        public Text VideoAdGems;
        public Text VideoAdX2Speed;
        public OtherSettings Settings;

        private const float HeaderPadding = 20;

        private CanvasGroup _canvasGroup;
        private bool _showVideoAdBtn = false;
        private EventManager _eventManager;

        /// <summary>
        /// Fetches the component on first access and caches it for later calls.
        /// </summary>
        public CanvasGroup CanvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }

                return _canvasGroup;
            }
        }

        void Awake()
        {
            _showVideoAdBtn = false;
            if (Settings == null)
            {
                // Settings assigned in the inspector take priority; the resource is loaded only
                // when none was set.
                Settings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
            }
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<VideoAdLoadedEvent>(OnAdAvailable);
            _eventManager.AddListener<VideoAdClosedEvent>(OnVideoAdClosed);
            
            // The current state is read first. If no video is ready, one is requested, and a later
            // VideoAdLoadedEvent turns the flag on.
            _showVideoAdBtn = PersistentSingleton<AdService>.Instance.VideoAvailable;
            if (!_showVideoAdBtn)
            {
                PersistentSingleton<AdService>.Instance.RequestVideoAd();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _eventManager.RemoveListener<VideoAdLoadedEvent>(OnAdAvailable);
            _eventManager.RemoveListener<VideoAdClosedEvent>(OnVideoAdClosed);
        }
        
        private void OnAdAvailable(VideoAdLoadedEvent e)
        {
            _showVideoAdBtn = true;
        }

        private void OnVideoAdClosed(VideoAdClosedEvent e)
        {
            // After an ad closes, the button stays hidden until another load event arrives or the
            // panel is enabled again.
            _showVideoAdBtn = false;
        }
        
        protected override void UpdateView()
        {
            base.UpdateView();
            if (_building == null)
                return;
            
            // The upgrade button is hidden once the building reaches MaxLevel.
            var showUpgrade = _building.UpgradeComponent.Level < _building.UpgradeComponent.MaxLevel;
            UpgradeButton.gameObject.SetActive(showUpgrade);

            if(_building.UpgradeComponent.UpgradeInProgress)
            {
                ModifiersPanel.gameObject.SetActive(false);
                PassivePanel.gameObject.SetActive(false);
                MoveButton.gameObject.SetActive(false);

                var gems = _building.UpgradeComponent.GetGemsCost();
                // The video button appears only when an ad is ready, the upgrade is not already at
                // double speed and tutorial mode is off. The gem cost decides the label: with a
                // limit of 10, a cost of 10 shows the gems label and a cost of 11 shows the
                // double-speed label.
                if (_showVideoAdBtn && !_building.UpgradeComponent.X2Speed && !LocationUiSystem.Instance.TutorialMode)
                {
                    VideoAdButton.gameObject.SetActive(true);
                    VideoAdGems.gameObject.SetActive(gems <= Settings.DontWaitGemsLimit);
                    VideoAdX2Speed.gameObject.SetActive(gems > Settings.DontWaitGemsLimit);
                }
                else
                {
                    VideoAdButton.gameObject.SetActive(false);
                }
            }           
            else
            {
                ModifiersPanel.gameObject.SetActive(_building.BonusType == BonusType.Modifier);
                PassivePanel.gameObject.SetActive(_building.BonusType == BonusType.PassiveIncome);
                MoveButton.gameObject.SetActive(true);
                VideoAdButton.gameObject.SetActive(false);
            }
        }
        
        public override void SetBuilding(UserBuilding building)
        {
            base.SetBuilding(building);
            MiracleIcon.gameObject.SetActive(building.IsMiracle);
            
            // The canvas is forced to update so Title.preferredWidth reflects the new building's
            // text before it is measured.
            Canvas.ForceUpdateCanvases();
            // The width is the smaller of the layout element's preferred width and the text's own
            // width. For example, a width of 200 places the icon at x -120 and the level at x 120,
            // with HeaderPadding beyond each edge.
            var width = Mathf.Min(Title.GetComponent<LayoutElement>().preferredWidth, Title.preferredWidth);
            IconTransform.anchoredPosition = new Vector2(-width / 2 - HeaderPadding, 0f);
            LevelTransform.anchoredPosition = new Vector2(width / 2 + HeaderPadding, 0f);
            UpgradeProgressBar.SetWidth(width);
        }

        public void VideoAdForceComplete()
        {
            var gems = _building.UpgradeComponent.GetGemsCost();
            // Uses the same threshold as UpdateView, so the ad source matches the label the button
            // showed.
            if (gems <= Settings.DontWaitGemsLimit)
            {
                PersistentSingleton<AdService>.Instance.ShowVideo(VideoAdSources.ForceUpgrade, _building);
            }
            else
            {
                PersistentSingleton<AdService>.Instance.ShowVideo(VideoAdSources.UpgradeX2Speed, _building);
            }
        }
    }
}
