/*
 * Shows the prestige needed for a rating as a crowns value in the linked currency group, set once
 * at Start from the assigned settings.
 */
using Enums;
using UI;
using UnityEngine;
using Utils;

namespace Assets.Scripts.UI.LocationTabs
{
    public class LeaderboardTooltip : MonoBehaviour
    {
        public OtherSettings Settings;

        [Space]
        public CurrencyGroup Currency;

        #region Unity

        private void Start()
        {
            Currency.SetValue(Settings.PrestigeForRating.ToString(), Enums.Currency.Crowns, true);
        }

        #endregion
    }
}
