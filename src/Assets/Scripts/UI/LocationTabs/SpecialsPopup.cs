/*
 * Base popup for a store special with a countdown. On enable it reads the last-seen time from
 * obscured prefs and works out the time left until the next whole-day mark counted from that time.
 * It also shows the item's first reward count and its localized price. A Clock is created once,
 * advanced by frame time in Update and paused on disable. The clock rewrites the timer text each
 * second and disables the buy button when it expires.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Enums;
using Gamelogic.Extensions;
using Store;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Utils;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace Assets.Scripts.UI.LocationTabs
{    
    public class SpecialsPopup : MonoBehaviour
    {
        public StoreItem Item;

        public Text TimerText;
        public Button BuyButton;
        public Text RewardCountText;
        public Text ItemCostLabel;

        private Clock _remainsTimer;

        protected virtual void OnEnable()
        {
            DateTime lastSeen = DateTime.UtcNow;
            var strLastSeen = ObscuredPrefs.GetString(PrefNames.SpecialLastSeen, string.Empty);
            // A missing or unparsable stored value counts as now, which leaves exactly one day
            // remaining.
            if (!DateTime.TryParse(strLastSeen, out lastSeen))
            {
                lastSeen = DateTime.UtcNow;
            }
            lastSeen = lastSeen.ToUniversalTime();
            // Moves lastSeen forward by the whole days elapsed plus one. For example, if it was
            // seen 2 days and 5 hours ago, lastSeen moves ahead 3 days, which leaves 19 hours.
            lastSeen = lastSeen.AddDays((DateTime.UtcNow - lastSeen).Days + 1);
            var remains = lastSeen - DateTime.UtcNow;

            if (Item.UserReceive.Length > 0)
            {
                // Only the first receive entry is shown; with no entries the label keeps its
                // previous text.
                RewardCountText.text = string.Format("+{0}", Item.UserReceive[0].Count);
            }

            if (Item.Product != null)
            {
                ItemCostLabel.text = Item.Product.metadata.localizedPriceString;
            }

            // The handlers are attached only on the first enable, so re-enabling does not
            // subscribe them twice.
            if (_remainsTimer == null)
            {
                _remainsTimer = new Clock();
                _remainsTimer.OnSecondsChanged += TimerUpdate;
                _remainsTimer.OnClockExpired += TimerComplete;
            }
            // Each enable restarts the countdown from the freshly computed remainder, not from
            // where the paused clock stopped.
            _remainsTimer.Reset((float)remains.TotalSeconds);
            _remainsTimer.Unpause();
        }

        protected virtual void OnDisable()
        {
            if (_remainsTimer != null)
            {
                _remainsTimer.Pause();
            }
        }

        private void Update()
        {
            if (_remainsTimer != null)
            {
                _remainsTimer.Update(Time.deltaTime);
            }
        }

        private void TimerUpdate()
        {
            TimerText.text = TimeHelper.FormatTime(_remainsTimer.TimeInSeconds, false);
        }

        private void TimerComplete() 
        {
            BuyButton.interactable = false;
        }
    }
}
