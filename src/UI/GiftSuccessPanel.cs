/*
 * Shows the result of a claimed daily gift. SetGift first hides every bonus view, shows the back
 * button and restores the short panel height. It then shows only the view for the gift's type and
 * raises the matching events through the EventManager singleton. Money rain goes through
 * ActivateMoneyRain, which either credits the only unlocked location at once or grows the panel
 * and hands the unlocked list to the location picker. The RectTransform cached in Awake must exist
 * before SetGift resizes the panel.
 */
using System;
using Enums;
using Events;
using Locations;
using Store;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class GiftSuccessPanel : MonoBehaviour
    {
        [Header("Links")]
        public LocationsList LocList;
        public CurrencyGroup GemsBonus;
        public BoosterX2Panel BoosterX2Bonus;
        public MiracleSimplePanel MiracleBonus;
        public GameObject MoneyRainBonus;
        public MoneyRainPanel MoneyRainLocationsBonus;
        public Button BackButton;

        private RectTransform _transform;
        /// <summary>
        /// _startHeight suits every view except the multi-location picker, which uses _fullHeight.
        /// Both are applied only to sizeDelta.y, and the current width is kept.
        /// </summary>
        private float _startHeight = 370;
        private float _fullHeight = 1210;

        private void Awake() {
            _transform = GetComponent<RectTransform>();
        }

        public void SetGift(DailyGift gift) {
            // Everything is reset first so views and the hidden back button left by an earlier
            // call don't stay visible alongside the new gift's view.
            GemsBonus.gameObject.SetActive(false);
            BoosterX2Bonus.gameObject.SetActive(false);
            MoneyRainBonus.gameObject.SetActive(false);
            MoneyRainLocationsBonus.gameObject.SetActive(false);
            MiracleBonus.gameObject.SetActive(false);
            BackButton.gameObject.SetActive(true);
            _transform.sizeDelta = new Vector2(_transform.sizeDelta.x, _startHeight);

            switch (gift.GiftType)
            {
                case Enums.DailyGiftTypes.Gems:
                    GemsBonus.gameObject.SetActive(true);
                    // The count is passed as its plain ToString text, not through NumberFormat.
                    GemsBonus.GetComponent<CurrencyGroup>().SetValue(gift.Count.ToString(), Currency.Gems, false);

                    // Every branch except the multi-location money rain fires GiftActivatedEvent
                    // here; in that case the location choice is handed to MoneyRainLocationsBonus.
                    PersistentSingleton<EventManager>.Instance.TriggerEvent(new GiftActivatedEvent(gift, string.Empty));

                    break;
                case Enums.DailyGiftTypes.MoneyRain:
                    ActivateMoneyRain(gift);

                    break;
                case Enums.DailyGiftTypes.BoosterX2:
                    PersistentSingleton<EventManager>.Instance.TriggerEvent(new GiftActivatedEvent(gift, string.Empty));

                    // Here gift.Count is the booster's hour count, while for gems it is the gem
                    // amount.
                    BoosterX2Bonus.SetHours(gift.Count);
                    BoosterX2Bonus.gameObject.SetActive(true);

                    break;
                case Enums.DailyGiftTypes.Wonder:
                    // The random wonder is upgraded by one level before either event is raised, so
                    // both events are triggered after the upgrade has been applied.
                    var wonder = PersistentSingleton<BuildingsPool>.Instance.GetRandomWonder();
                    wonder.AddUpgrade(1);

                    PersistentSingleton<EventManager>.Instance.TriggerEvent(new GiftActivatedEvent(gift, string.Empty));
                    PersistentSingleton<EventManager>.Instance.TriggerEvent(new NewWonderEvent(wonder, false, false));

                    MiracleBonus.SetBuilding(wonder);
                    MiracleBonus.gameObject.SetActive(true);
                    break;
                default:
                    // A DailyGiftTypes value without its own case ends here with an exception.
                    throw new Exception("Unknown gift type: " + gift.GiftType);
            }
        }

        /// <summary>
        /// With a single unlocked location the coins go to it straight away. Otherwise the taller
        /// picker is shown and the back button hidden, so the player must choose a location in
        /// MoneyRainLocationsBonus.
        /// </summary>
        public void ActivateMoneyRain(DailyGift gift) {
            var unlocked = LocList.GetUnlockedLocations();
            if (unlocked.Count == 1) {
                MoneyRainBonus.gameObject.SetActive(true);

                // Passing true lets GetComponentInChildren find a Text on an inactive child.
                var moneyText = MoneyRainBonus.gameObject.GetComponentInChildren<Text>(true);
                // The amount shown is the one ScoreSystem gives for the single location's name,
                // with a '+' in front of the formatted number.
                var moneyRainCoins = PersistentSingleton<ScoreSystem>.Instance.GetMoneyRainCoins(unlocked[0].Name);
                moneyText.text = "+" + NumberFormat.ToFormattedString(moneyRainCoins);

                PersistentSingleton<EventManager>.Instance.TriggerEvent(new GiftActivatedEvent(gift, unlocked[0].Name));
                
            }
            else {
                // A count of zero also takes this branch and passes an empty list to Init.
                BackButton.gameObject.SetActive(false);
                MoneyRainLocationsBonus.gameObject.SetActive(true);
                // The panel grows to _fullHeight so the picker fits, and Init receives the same
                // list that was counted.
                _transform.sizeDelta = new Vector2(_transform.sizeDelta.x, _fullHeight);

                MoneyRainLocationsBonus.Init(unlocked);
            }
        }
    }
}
