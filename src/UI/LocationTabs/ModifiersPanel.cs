/*
 * Shows a modifier building's combined multiplier, either at one level or at the current level and
 * at TargetLevel with an arrow. LateUpdate recomputes it every frame with no dirty flag, so
 * SetBuilding and SetTargetLevel only need to store state. The building's own modifier is
 * multiplied with matching CustomModifier entries from ModificatorSystem. Which entries match
 * depends on the modifier type and its target, and miracle buildings use their own modifier only.
 */
using System.Collections.Generic;
using Enums;
using Events;
using I2.Loc;
using Locations;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace UI.LocationTabs
{
    public class ModifiersPanel : MonoBehaviour
    {
        [Header("Links")]
        public Text BeforeText;
        public Text AfterText;
        public Image Arrow;

        private UserBuilding _building;
        /// <summary>
        /// Suffix appended to every displayed multiplier.
        /// </summary>
        private const string Postfix = "x";

        public int TargetLevel { get; private set; }

        void OnEnable()
        {
            // Re-enabling resets any target chosen through SetTargetLevel to the next level.
            if (_building != null)
            {
                TargetLevel = _building.UpgradeComponent.Level + 1;
            }
        }
        
        void LateUpdate()
        {
            if (_building == null)
                return;

            
            if (_building.BonusType == BonusType.Modifier)
            {
                
                // For auto-collect modifiers the texts are left as they were last set.
                if (_building.ModificatorComponent.Type == ModificatorTypes.AutoCollect)
                    return;
                
                var prevFinalValue = 1.0;
                var finalValue = 1.0;
                var mods = new List<Modificator> {_building.ModificatorComponent};
                // Other modifiers are gathered only for non-miracle buildings. The GetType
                // comparison is an exact match, so subclasses of CustomModifier are skipped.
                if (!_building.IsMiracle)
                {
                    if (_building.ModificatorComponent.Type == ModificatorTypes.TowerCoins)
                    {
                        var towerMods = PersistentSingleton<ModificatorSystem>.Instance.GetAllModsByType(ModificatorTypes.TowerCoins);
                        var allCoinsMods = PersistentSingleton<ModificatorSystem>.Instance.GetAllModsByType(ModificatorTypes.AllCoins);
                        
                        foreach (var mod in towerMods)
                        {
                            if (mod.GetType() == typeof(CustomModifier) && mod.TargetBuilding == _building)
                            {
                                mods.Add(mod);
                            }
                        }
                        
                        foreach (var mod in allCoinsMods)
                        {
                            if (mod.GetType() == typeof(CustomModifier))
                            {
                                // A custom all-coins modifier with no target location counts
                                // everywhere. Otherwise the location names must be equal.
                                if(mod.TargetLocation == null || string.Equals(mod.TargetLocation.Name, _building.Location.Name))
                                    mods.Add(mod);
                            }
                        }
                    }
                    else if (_building.ModificatorComponent.Type == ModificatorTypes.IncomeTime)
                    {
                        var incomeMods = PersistentSingleton<ModificatorSystem>.Instance.GetAllModsByType(ModificatorTypes.IncomeTime);
                        // If the modifier targets a location and no building, entries are matched
                        // by location name. If it targets a building, they are matched by that
                        // same building. With neither target, only the building's own modifier is
                        // used.
                        if(_building.ModificatorComponent.TargetBuilding == null && _building.ModificatorComponent.TargetLocation != null)
                        {
                            foreach (var mod in incomeMods)
                            {
                                if (mod.GetType() == typeof(CustomModifier) && mod.TargetLocation != null)
                                {
                                    if (string.Equals(mod.TargetLocation.Name, _building.ModificatorComponent.TargetLocation.Name))
                                        mods.Add(mod);
                                }
                            }
                        }
                        else if (_building.ModificatorComponent.TargetBuilding != null)
                        {
                            foreach (var mod in incomeMods)
                            {
                                if (mod.GetType() == typeof(CustomModifier) && mod.TargetBuilding == _building.ModificatorComponent.TargetBuilding)
                                {
                                    mods.Add(mod);
                                }
                            }                            
                        }
                    }
                }

                // Every collected modifier is evaluated at both levels and the results are
                // multiplied. For example, an own value of 1.5 then 2.0 with a custom value of 1.2
                // at both levels gives 1.8 before and 2.4 after.
                foreach (var mod in mods)
                {
                    prevFinalValue *= mod.GetValueOnTargetLevel(_building.UpgradeComponent.Level);
                    finalValue *= mod.GetValueOnTargetLevel(TargetLevel);
                }
                
                

                // At level 0 only the target value is shown, and at MaxLevel only the current
                // value. TargetLevel itself is not clamped here.
                if (_building.UpgradeComponent.Level == 0)
                {
                    SetValue(finalValue);
                }
                else if (_building.UpgradeComponent.Level == _building.UpgradeComponent.MaxLevel)
                {
                    SetValue(prevFinalValue);
                }
                else
                {
                    SetValue(prevFinalValue, finalValue);
                }
            }
        }

        public void SetValue(double singleValue)
        {
            // The value passes through NumberFormat.ClampToMax before it is formatted with two
            // decimals and the "x" suffix.
            BeforeText.text = string.Format("{0}{1}", NumberFormat.ToFormattedString(NumberFormat.ClampToMax(singleValue), '.', 2), Postfix);
            AfterText.gameObject.SetActive(false);
            Arrow.gameObject.SetActive(false);
        }

        public void SetValue(double prevValue, double nextValue)
        {
            BeforeText.text = string.Format("{0}{1}", NumberFormat.ToFormattedString(NumberFormat.ClampToMax(prevValue), '.', 2), Postfix);
            AfterText.text = string.Format("{0}{1}", NumberFormat.ToFormattedString(NumberFormat.ClampToMax(nextValue), '.', 2), Postfix);
            AfterText.gameObject.SetActive(true);
            Arrow.gameObject.SetActive(true);
        }

        public void SetBuilding(UserBuilding building)
        {
            _building = building;
            // _building is assigned first so that OnEnable, if activation triggers it, already
            // sees the building.
            gameObject.SetActive(building.BonusType == BonusType.Modifier);
            TargetLevel = _building.UpgradeComponent.Level + 1;

        }
        
        public void SetTargetLevel(int targetLevel)
        {
            TargetLevel = targetLevel;
        }
    }
}
