/*
 * Drives one improvement card: it shows the icon, title, description and prestige cost of the
 * assigned ImprovementData, and enables its button only when the improvement can be bought.
 * SetData stores the data and redraws the card. The card also redraws on enable, when coins change
 * and when the language changes, so the cost check and the localized texts stay current. Pressing
 * the button plays a click and raises an ImprovementActivateEvent for the current location, and
 * that event's listeners do the actual purchase.
 */
using I2.Loc;
using Locations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Utils;

namespace Locations
{
    public class ImprovementPanel : MonoBehaviour
    {
        public ImprovementSettings Settings;

        [Space]
        public Color GreenColor = new Color(1f, 1f, 1f, 1f);
        public Color GrayColor = new Color(1f, 1f, 1f, 1f);

        public Image TitleIcon;
        public Image SmallIcon;
        public Text TitleText;
        public Text DescriptionText;
        public Button ActionButton;

        public ImprovementData Data { get; private set; }

        private const string ValuePrefix = "x";

        private Text _prestigeText;
        private ProceduralImage _buttonBackground;
        private FitToSize _fitTitleIcon;
        private FitToSize _fitSmallIcon;
        private EventManager _eventManager;

        #region Unity

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Fills any missing references and leaves existing ones alone. UpdateView calls this as
        /// well as Awake because SetData can run on a panel that has never been active, and Awake
        /// has not run on such a panel.
        /// </summary>
        private void Init()
        {
            if (Settings == null)
            {
                Settings = ResourceLoader.GetData<ImprovementSettings>("Improvements/ImprovementSettings");
            }
            if (_prestigeText == null)
            {
                _prestigeText = ActionButton.GetComponentInChildren<Text>();
            }
            if (_buttonBackground == null)
            {
                _buttonBackground = ActionButton.GetComponentInChildren<ProceduralImage>();
            }
            if (_fitTitleIcon == null)
            {
                _fitTitleIcon = TitleIcon.gameObject.GetComponent<FitToSize>();
            }
            if (_fitSmallIcon == null)
            {
                _fitSmallIcon = SmallIcon.gameObject.GetComponent<FitToSize>();
            }
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<Events.CoinsChanged>(OnCoinsChanged);
            LocalizationManager.OnLocalizeEvent += OnLocalize;

            UpdateView();
        }

        private void OnDisable()
        {
            // If OnEnable never ran, nothing was subscribed, so there is nothing to remove.
            if (_eventManager == null)
            {
                return;
            }

            _eventManager.RemoveListener<Events.CoinsChanged>(OnCoinsChanged);

            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        #endregion

        private void OnCoinsChanged(Events.CoinsChanged e)
        {
            UpdateView();
        }

        private void OnLocalize()
        {
            UpdateView();
        }

        private void UpdateView()
        {
            Init();

            // Until SetData supplies data the card keeps whatever it last showed.
            if (Data == null)
            {
                return;
            }

            // With no target building, the card uses the generic icon and title for the modifier
            // type and hides the small icon. With a target building, the card uses the building's
            // icon and name, and adds the modifier's small icon when the settings have one.
            if (Data.TargetBuilding == null)
            {
                TitleIcon.sprite = Settings.GetTitleIcon(Data.ModType);
                _fitTitleIcon.Fit();
                TitleText.text = Settings.GetTitle(Data.ModType);
                SmallIcon.gameObject.SetActive(false);
            }
            else
            {
                TitleIcon.sprite = Data.TargetBuilding.Icon;
                _fitTitleIcon.Fit();
                var sprite = Settings.GetSmallIcon(Data.ModType);
                if (sprite != null)
                {
                    SmallIcon.gameObject.SetActive(true);
                    SmallIcon.sprite = sprite;
                    _fitSmallIcon.Fit();
                }
                else
                {
                    SmallIcon.gameObject.SetActive(false);
                }

                TitleText.text = Data.TargetBuilding.DisplayName;
            }

            // Builds text like "Income: x1.5" from the localized description, the "x" prefix and
            // the value.
            DescriptionText.text = string.Format("{0}: {1}{2}", Settings.GetDescription(Data.ModType), ValuePrefix,
                Data.Value);

            var prestige = PersistentSingleton<ScoreSystem>.Instance.GetCrowns(
                PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name);

            // Some improvements cannot apply to a building that has not been upgraded yet, and for
            // those the button stays disabled whatever the prestige. That is the case when a
            // Modifier building's own modifier type matches this improvement and the building is
            // at level 0. It is also the case when a PassiveIncome building gets an IncomeTime or
            // PassiveCoins improvement at level 0.
            var checkLevel = true;
            if (Data.TargetBuilding != null)
            {
                if (Data.TargetBuilding.BonusType == Enums.BonusType.Modifier)
                {
                    if (Data.TargetBuilding.ModificatorComponent.Type == Data.ModType
                        && Data.TargetBuilding.UpgradeComponent.Level == 0)
                    {
                        checkLevel = false;
                    }
                }
                else if (Data.TargetBuilding.BonusType == Enums.BonusType.PassiveIncome)
                {
                    if (Data.ModType == Enums.ModificatorTypes.IncomeTime
                        || Data.ModType == Enums.ModificatorTypes.PassiveCoins)
                    {
                        if (Data.TargetBuilding.UpgradeComponent.Level == 0)
                        {
                            checkLevel = false;
                        }
                    }
                }
            }

            // For example, NeedPrestige 5 with 7 crowns in this location and checkLevel true gives
            // an enabled green button; 4 crowns gives a disabled gray one.
            var isEnough = Data.NeedPrestige <= prestige && checkLevel;
            ActionButton.interactable = isEnough;
            _buttonBackground.color = isEnough ? GreenColor : GrayColor;
            _prestigeText.text = Data.NeedPrestige.ToString();
        }

        public void SetData(ImprovementData data)
        {
            Data = data;
            UpdateView();
        }

        public void ActivateImprovement()
        {
            PersistentSingleton<Sound.SoundSystem>.Instance.PlayClickSound();
            PersistentSingleton<EventManager>.Instance.TriggerEvent(
                new Events.ImprovementActivateEvent(Data,
                    PersistentSingleton<DataShareSystem>.Instance.CurrentLocation));
        }
    }
}
