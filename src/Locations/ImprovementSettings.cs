/*
 * Asset that holds improvement icons and localization term keys, and maps a modifier type to a
 * localized title, a description and icons. Terms are resolved through ScriptLocalization at call
 * time, so the current language is used. Types without a case get "???" for text and null for
 * icons.
 */
using System;
using Enums;
using I2.Loc;
using UI;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Locations {
    [CreateAssetMenu(fileName = "ImprovementSettings", menuName = "Scriptable Objects/Improvement Settings")]
    [Serializable]
    public class ImprovementSettings : ScriptableObject {
        [Header("Icons")]
        [Tooltip("Иконка монет")]
        public Sprite CoinsIcon;
        [Tooltip("Иконка секундомера")]
        public Sprite ClockIcon;
        [Tooltip("Иконка кошелька")]
        public Sprite WalletIcon;
        
        /// <summary>
        /// The title terms name city-wide effects, while the description terms below name
        /// per-building effects.
        /// </summary>
        [Header("Titles")]
        [TermsPopup]
        [Tooltip("Увеличение общего дохода локации")]
        public string CityIncome;
        [TermsPopup]
        [Tooltip("Увеличение скорости сбора для всей локации")]
        public string CityAutocollectTime;
        [TermsPopup]
        [Tooltip("Увеличение скорости строительства для всей локации")]
        public string CityBuildingTime;
        [TermsPopup]
        [Tooltip("Уменьшение стоимости зданий для всей локации")]
        public string CityBuildingCost;
        
        [Header("Descriptions")]
        [TermsPopup]
        [Tooltip("Увеличение дохода от здания")]
        public string BuildingIncome;
        [TermsPopup]
        [Tooltip("Увеличение скорости сбора")]
        public string BuildingAutocollectSpeed;
        [TermsPopup]
        [Tooltip("Увеличение скорости строительства")]
        public string BuildingTime;
        [TermsPopup]
        [Tooltip("Уменьшение стоимости здания")]
        public string BuildingCost;

        /// <summary>
        /// Only AllCoins, IncomeTime, UpgradeTime and BuildingCost have titles. TowerCoins and
        /// PassiveCoins fall through to "???".
        /// </summary>
        public string GetTitle(ModificatorTypes modType) {
            string result = "???";
            switch (modType) {
                case ModificatorTypes.AllCoins:
                    result = ScriptLocalization.Get(CityIncome);
                    break;
                case ModificatorTypes.IncomeTime:
                    result = ScriptLocalization.Get(CityAutocollectTime);
                    break;
                case ModificatorTypes.UpgradeTime:
                    result = ScriptLocalization.Get(CityBuildingTime);
                    break;
                case ModificatorTypes.BuildingCost:
                    result = ScriptLocalization.Get(CityBuildingCost);
                   break;
            }

            return result;
        }
        
        /// <summary>
        /// TowerCoins, PassiveCoins and AllCoins all share the building income description.
        /// </summary>
        public string GetDescription(ModificatorTypes modType) {
            string result = "???";
            switch (modType) {
                case ModificatorTypes.TowerCoins:
                case ModificatorTypes.PassiveCoins:
                case ModificatorTypes.AllCoins:
                    result = ScriptLocalization.Get(BuildingIncome);
                    break;
                case ModificatorTypes.IncomeTime:
                    result = ScriptLocalization.Get(BuildingAutocollectSpeed);
                    break;
                case ModificatorTypes.UpgradeTime:
                    result = ScriptLocalization.Get(BuildingTime);
                    break;
                case ModificatorTypes.BuildingCost:
                    result = ScriptLocalization.Get(BuildingCost);
                    break;
            }

            return result;
        }

        /// <summary>
        /// IncomeTime has no title icon and returns null, like every type without a case.
        /// </summary>
        public Sprite GetTitleIcon(ModificatorTypes modType) {
            Sprite result = null;
            switch (modType) {
                case ModificatorTypes.AllCoins:
                    result = CoinsIcon;
                    break;
                case ModificatorTypes.UpgradeTime:
                    result = ClockIcon;
                    break;
                case ModificatorTypes.BuildingCost:
                    result = WalletIcon;
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Only the time and cost improvements have a small icon. All income types return null.
        /// </summary>
        public Sprite GetSmallIcon(ModificatorTypes modType) {
            Sprite result = null;
            switch (modType) {
                case ModificatorTypes.UpgradeTime:
                    result = ClockIcon;
                    break;
                case ModificatorTypes.BuildingCost:
                    result = WalletIcon;
                    break;
            }

            return result;
        }
    }
}
