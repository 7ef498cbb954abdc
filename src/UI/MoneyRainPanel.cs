/*
 * Builds a scrolling row of buttons, one per unlocked location, each showing that location's
 * money-rain coin amount; a click fires a MoneyRain gift event for that location and closes the
 * current popup. Init clears the old buttons before creating new ones, and OnEnable turns on
 * horizontal scrolling only when the items are at least as wide as the viewport.
 */
using System.Collections.Generic;
using Events;
using Locations;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class MoneyRainPanel : MonoBehaviour
    {
        [Header("Links")]
        public ScrollRect LocationScroller;
        public GridLayoutGroup Layout;

        [Header("Prefabs")]
        public GameObject MoneyRainLocationBtn;

        private void OnEnable()
        {
            // Example: cells 200 wide, spacing 20 and 4 children give 4*200 + 3*20 = 860, so
            // scrolling is on if the viewport is at most 860 wide.
            float itemsSize = Layout.cellSize.x * Layout.transform.childCount + Layout.spacing.x * (Layout.transform.childCount - 1);
            LocationScroller.horizontal = itemsSize >= LocationScroller.viewport.rect.width;
        }

        public void Init(List<LocationInfo> locationsUnlocked)
        {
            Clear();

            CreateSlider(locationsUnlocked);
        }

        private void Clear()
        {
            // Runs backwards with DestroyImmediate, so the children go at once and the new buttons
            // become the only ones.
            for (int i = LocationScroller.content.transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(LocationScroller.content.transform.GetChild(i).gameObject);
            }
        }

        private void CreateSlider(List<LocationInfo> locations)
        {
            //Создаем кнопки City для локаций
            foreach (var location in locations)
            {
                // A copy is captured by the click handler, so each button reports its own
                // location.
                var locationName = location.Name;
                var cityObj = Instantiate(MoneyRainLocationBtn, Vector3.zero, Quaternion.identity);
                var img = cityObj.GetComponent<Image>();
                var btn = cityObj.GetComponent<Button>();
                var currency = cityObj.GetComponent<CurrencyGroup>();
                img.sprite = location.Icon;
                btn.interactable = true;

                btn.onClick.AddListener(() =>
                {
                    EventManager.Instance.TriggerEvent(new GiftActivatedEvent(new Store.DailyGift(Enums.DailyGiftTypes.MoneyRain, 1), locationName));
                    PersistentSingleton<MainUiSystem>.Instance.HideCurrentPopup();
                });

                var value = ScoreSystem.Instance.GetMoneyRainCoins(location.Name);
                currency.SetValue(NumberFormat.ToFormattedString(value), Enums.Currency.Coins);
                // The "+" is added after formatting, so the text reads like "+" followed by the
                // formatted amount.
                currency.Count.text = "+" + currency.Count.text;

                cityObj.transform.SetParent(LocationScroller.content);
                // Scale is reset because SetParent keeps the world scale, which can change
                // localScale under a scaled canvas.
                cityObj.transform.localScale = Vector3.one;
            }
        }
    }
}
