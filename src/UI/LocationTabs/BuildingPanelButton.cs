/*
 * Drives a building's main action button. Each frame, Update derives one of three states from the
 * building's upgrade component: build new at level 0, complete the upgrade with gems while one is
 * in progress, otherwise upgrade with coins. It prices the action for the chosen level multiplier,
 * enables the button only when the action is affordable, and sets the colour, icon, labels and
 * TargetLevel. OnClick acts on the state from the last Update by starting placement, starting an
 * upgrade or finishing one for gems. Clicks are ignored once a building move has started, until
 * the component is enabled again.
 */
using Enums;
using Events;
using Locations;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Utils;

namespace UI.LocationTabs
{
	[RequireComponent(typeof(Button))]
    public class BuildingPanelButton : MonoBehaviour
	{
	    /// <summary>
	    /// Recomputed every frame in Update; OnClick only reads it.
	    /// </summary>
	    protected enum ButtonStates
	    {
            BuildNew,
            Upgrade,
            CompleteUpgrade
        }

        [Header("Links")]
        public CurrencyGroup CurrencyGroup;

        public ProceduralImage Background;
        public Text Text;
        public Text MaxLvlText;
        public Image Icon;
        public Text UpgradeWonderText;
	    public GameObject MultiplierGo;
	    public Text MultiplierText;

	    /// <summary>
	    /// The level the action would reach, recomputed in Update: level + 1 when building, level +
	    /// the chosen steps when upgrading, and level + the pending levels when completing.
	    /// </summary>
	    public int TargetLevel { get; private set; }

	    protected UserBuilding _building;
	    protected Button _button;
	    protected ButtonStates _state;
	    /// <summary>
	    /// Set through SetMultiplier; Awake starts it at X1.
	    /// </summary>
	    public LevelingMultiplier _multiplier;
        protected readonly Color _greenColor = new Color(0f, 0.5019608f, 0.2f, 1f);
        protected readonly Color _orangeColor = new Color(0.83137256f, 0.33333334f, 0f, 1f);
        protected readonly Color _grayColor = new Color(0.3019608f, 0.3019608f, 0.3019608f, 1f);

        private EventManager _eventManager;

        /// <summary>
        /// Cleared by BuildingMoveStartEvent and reset only in OnEnable, so OnClick stays inert
        /// from the start of a move until the button is re-enabled.
        /// </summary>
        private bool _interactable = true;

        void OnEnable()
        {
            _interactable = true;
            // The manager is cached so OnDisable removes the listener from the same instance it
            // was added to.
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<BuildingMoveStartEvent>(OnMoveStart);
        }

        void OnDisable()
        {
            _eventManager.RemoveListener<BuildingMoveStartEvent>(OnMoveStart);
        }

        private void OnMoveStart(BuildingMoveStartEvent e)
        {
            _interactable = false;
        }

        /// <summary>
        /// Defaults to the build-new state, the X1 multiplier and target level 1 until the first
        /// Update with a building.
        /// </summary>
        protected virtual void Awake()
		{
            _state = ButtonStates.BuildNew;
		    _button = GetComponent<Button>();
		    _multiplier = LevelingMultiplier.X1;
		    TargetLevel = 1;
        }

		protected virtual void Update()
		{
			if (_building == null)
			{
				return;
			}

		    // Coins are kept per location; the balance checks here use the current location's
		    // name.
		    string locationName = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;

            // Order matters: an upgrade in progress is checked before level 0, so a level-0
            // building with an upgrade running shows the complete-upgrade state.
            if (_building.UpgradeComponent.UpgradeInProgress)
            {
                _state = ButtonStates.CompleteUpgrade;
            }
            else if (_building.UpgradeComponent.Level == 0)
            {
                _state = ButtonStates.BuildNew;
            }
            else
            {
                _state = ButtonStates.Upgrade;
            }

		    // Hidden every frame; only the non-wonder max-level branch turns it back on.
		    MaxLvlText.gameObject.SetActive(false);

            if (_state == ButtonStates.BuildNew ||_state == ButtonStates.Upgrade)
            {
                if (_state == ButtonStates.BuildNew)
                {
                    TargetLevel = 1;
                    //State BuildNew ignore multiplied
                    double cost = _building.UpgradeComponent.GetUpgradeCostToNextLevel(DateTime.UtcNow);
                    CurrencyGroup.SetValue(Utils.NumberFormat.ToFormattedString(cost, '.', 0), Currency.Coins, true);
                    bool haveEnough =
                            PersistentSingleton<ScoreSystem>.Instance.HaveEnough(Currency.Coins, cost, locationName);

                    // Wonder buildings ignore the coin check and use their own CanUpgrade flag
                    // instead.
                    if (_building.IsMiracle)
                    {
                        haveEnough = (_building as WonderBuilding).CanUpgrade;
                    }

                    _button.interactable = haveEnough;
                    if (MultiplierGo != null)
                    {
                        MultiplierGo.gameObject.SetActive(false);
                    }

				    Background.color = haveEnough ? _orangeColor : _grayColor;
                    Icon.gameObject.SetActive(false);
                    Text.gameObject.SetActive(false);
                    CurrencyGroup.gameObject.SetActive(true);
                    if (UpgradeWonderText != null)
                    {
                        UpgradeWonderText.gameObject.SetActive(false);
                    }
                }

                if (_state == ButtonStates.Upgrade)
                {
                    double cost = 0;
                    int newLevels = -1;

                    // Cost and step count per multiplier: X1 takes the next-level cost, X10 and
                    // X100 take the summed coins for that many levels, and XMax takes the most
                    // levels the location's coins can pay for, together with their total cost.
                    switch (_multiplier)
                    {
                        case LevelingMultiplier.X1:
                            //State Upgrade x1 ignor multiplied
                            cost = _building.UpgradeComponent.GetUpgradeCostToNextLevel(DateTime.UtcNow);
                            newLevels = 1;
                            break;
                        case LevelingMultiplier.X10:
                            cost = _building.UpgradeComponent.GetUpgradeCoinsFromNowToDelta(DateTime.UtcNow, 10);
                            newLevels = 10;
                            break;
                        case LevelingMultiplier.X100:
                            cost = _building.UpgradeComponent.GetUpgradeCoinsFromNowToDelta(DateTime.UtcNow, 100);
                            newLevels = 100;
                            break;
                        case LevelingMultiplier.XMax:
                            double money = PersistentSingleton<ScoreSystem>.Instance.GetCoins(locationName);
                            // Example: at level 5 with coins enough for 7 levels, newLevels is 7
                            // and TargetLevel becomes 12.
                            newLevels = _building.UpgradeComponent.GetMaxLevelForCost(DateTime.UtcNow, money, out cost);
                            break;
                        default:
                            // An unhandled value is logged; cost stays 0 and newLevels stays -1.
                            Debug.LogErrorFormat("can't handle LevelingMultiplier: {0}", _multiplier);
                            break;
                    }

                    // Compares for equality only; at the cap newLevels is forced to 1 so the
                    // multiplier badge is hidden.
                    bool isAtMaxLevel = _building.UpgradeComponent.Level == _building.UpgradeComponent.MaxLevel;
                    if (isAtMaxLevel)
                    {
                        newLevels = 1;
                    }

                    TargetLevel = _building.UpgradeComponent.Level + newLevels;

                    CurrencyGroup.SetValue(Utils.NumberFormat.ToFormattedString(cost, '.', 0), Currency.Coins, true);
                    bool haveEnough =
                            PersistentSingleton<ScoreSystem>.Instance.HaveEnough(Currency.Coins, cost, locationName);
                    if (_building.IsMiracle)
                    {
                        haveEnough = (_building as WonderBuilding).CanUpgrade;
                    }

                    _button.interactable = haveEnough;
                    if (MultiplierGo != null && MultiplierText != null)
                    {
                        // The badge is hidden for a single level or at the cap; any other count,
                        // such as 10 for X10, is shown as its text.
                        if (newLevels == 1 || isAtMaxLevel)
                        {
                            MultiplierGo.gameObject.SetActive(false);
                        }
                        else
                        {
                            MultiplierGo.gameObject.SetActive(true);
                            MultiplierText.text = newLevels.ToString();
                        }
                    }

                    // Wonders show the upgrade icon and the wonder label instead of a price, since
                    // their availability comes from CanUpgrade rather than coins.
                    if(_building.IsMiracle)
                    {
                        Background.color = haveEnough ? _greenColor : _grayColor;
                        Icon.gameObject.SetActive(true);
                        Text.gameObject.SetActive(false);
                        CurrencyGroup.gameObject.SetActive(false);
                        if (UpgradeWonderText != null)
                        {
                            UpgradeWonderText.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        Background.color = haveEnough ? _greenColor : _grayColor;
    				    // At the cap the button turns gray and shows only the max-level text,
    				    // whatever haveEnough was.
    				    if (isAtMaxLevel)
                        {
                            Background.color = _grayColor;
                            MaxLvlText.gameObject.SetActive(true);
                            Icon.gameObject.SetActive(false);
                            Text.gameObject.SetActive(false);
                            CurrencyGroup.gameObject.SetActive(false);
                            if (UpgradeWonderText != null)
                            {
                                UpgradeWonderText.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            Icon.gameObject.SetActive(true);
                            Text.gameObject.SetActive(false);
                            CurrencyGroup.gameObject.SetActive(true);
                            if (UpgradeWonderText != null)
                            {
                                UpgradeWonderText.gameObject.SetActive(false);
                            }
                        }
                    }
                }

            }
			else if (_state == ButtonStates.CompleteUpgrade)
			{
			    if (MultiplierGo != null)
			    {
			        MultiplierGo.gameObject.SetActive(false);
			    }

                // The target level adds the levels still pending in the running upgrade.
                TargetLevel = _building.UpgradeComponent.Level + _building.UpgradeComponent.UpgradeLevels;
				int cost = _building.UpgradeComponent.GetGemsCost();

				CurrencyGroup.gameObject.SetActive(true);
                CurrencyGroup.SetValue(cost.ToString(), Currency.Gems, true);
			    // Always clickable in this state; the gem balance is checked in OnClick so that a
			    // shortfall can open the store popup.
			    _button.interactable = true;

                Background.color = _greenColor;
                Icon.gameObject.SetActive(false);
                Text.gameObject.SetActive(true);
                if (UpgradeWonderText != null)
                {
                    UpgradeWonderText.gameObject.SetActive(false);
                }
			}
			else
			{
				// Thrown only for a value outside the three enum members.
				throw new Exception("Unknown state " + _state);
			}
		}

		public virtual void SetBuilding(UserBuilding building)
		{
		    _building = building;
		}

		/// <summary>
		/// Acts on _state from the most recent Update, so a click before any Update with this
		/// building uses the BuildNew default set in Awake.
		/// </summary>
		public virtual void OnClick()
		{
			if (_building == null || !_interactable)
			{
				return;
			}

		    ScoreSystem scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
		    string locationName = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;

            if (_state == ButtonStates.BuildNew)
			{
                PersistentSingleton<Sound.SoundSystem>.Instance.PlayClickSound();
				// Building new starts placement in the field editor; nothing is paid at this
				// point.
				Gamelogic.Extensions.Singleton<FieldEditor>.Instance.StartMove(_building, false);
			}
            else if (_state == ButtonStates.Upgrade)
			{
                // Re-checked because the state may be a frame old; if an upgrade is already
                // running, or the building is at or over its max level, the click is ignored.
                if (_building.UpgradeComponent.UpgradeInProgress || _building.UpgradeComponent.Level >= _building.UpgradeComponent.MaxLevel)
				{
                    return;
				}

                switch (_multiplier)
                {
                    case LevelingMultiplier.X1:
                        _building.UpgradeComponent.StartUpgrade(1);
                        break;
                    case LevelingMultiplier.X10:
                        _building.UpgradeComponent.StartUpgrade(10);
                        break;
                    case LevelingMultiplier.X100:
                        _building.UpgradeComponent.StartUpgrade(100);
                        break;
                    // XMax recomputes the affordable level count at click time from the current
                    // coin balance; the cost out value is not used here.
                    case LevelingMultiplier.XMax:
                        double costSum;
					    double money = scoreSystem.GetCoins(locationName);
			            int levels = _building.UpgradeComponent.GetMaxLevelForCost(DateTime.UtcNow, money, out costSum);
					    _building.UpgradeComponent.StartUpgrade(levels);
                        break;
                     
                }
                //do not move onClick - because StartUpgrade need before go for next event
                PersistentSingleton<Sound.SoundSystem>.Instance.PlayClickSound();
			}
            else if (_state == ButtonStates.CompleteUpgrade)
			{
			    // The same staleness guard: if the upgrade finished since the last Update, there
			    // is nothing to complete.
			    if (!_building.UpgradeComponent.UpgradeInProgress)
			    {
                    return;
			    }

				//complete upgrade with gems
				double upgradeCost = _building.UpgradeComponent.GetGemsCost();
				// Unlike the coin checks, the gem check passes the building's own location name.
				bool haveEnough = scoreSystem.HaveEnough(Currency.Gems, upgradeCost, _building.Location.Name);
				if (haveEnough)
				{
					_building.UpgradeComponent.CompleteUpgrade(true, false, false);
				}
				else
				{
					// When gems are short, the cost is rounded to a whole number with "F0" to form
					// the price used to find the closest store item.
					var closestItem = scoreSystem.StoreItemsList.GetClosestToPrice((int) PersistentSingleton<ScoreSystem>.Instance.Gems,
					                                                               new Store.Price(
					                                                                               upgradeCost.ToString(
					                                                                                                   "F0"),
					                                                                               Currency.Gems));
					PersistentSingleton<MainUiSystem>.Instance.ShowNeedMoneyPopup(closestItem);
				}
			}
		}

	    /// <summary>
	    /// Takes effect on the next Update, which recomputes the price and TargetLevel.
	    /// </summary>
	    public virtual void SetMultiplier(LevelingMultiplier multiplier)
	    {
	        _multiplier = multiplier;
	    }
	}
}
