/*
 * Wonder building whose upgrades are unlocked by cards. It counts unlocked upgrades, reports when
 * the level plus the unlocked upgrades reach the maximum level, gives a drop chance weight that
 * becomes 0 at that point, and flags newly added upgrades as unseen until one is used.
 */
using UnityEngine;

namespace Locations
{
    /// <summary>
    /// Чудо света, улучшения которого открываются картами
    /// </summary>
    public class WonderBuilding : UserBuilding
    {
        /// <summary>
        /// Returned by ChanceCount until HaveMaxCards is true, after which it is 0.
        /// </summary>
        [Tooltip("Модификатор шанса выпадения. 3 - стандартный шанс")]
        public int ChanceMultiply = 3;

        public int ChanceCount
        {
            get
            {
                if (HaveMaxCards)
                {
                    return 0;
                }
                return ChanceMultiply;
            }
        }

        public bool HaveMaxCards
        {
            get
            {
                // For example, level 3 plus 2 unlocked upgrades reaches a maximum level of 5, so
                // no more cards are needed.
                return (UpgradeComponent.Level + UpgradesUnlocked) >= UpgradeComponent.MaxLevel;
            }
        }

        [Tooltip("Можно построить только в указанной локации, если не null")]
        public LocationInfo LockToLocation;

        public int UpgradesUnlocked
        {
            get;
            private set;
        }

        public bool CanUpgrade
        {
            get
            {
                return UpgradesUnlocked > 0;
            }
        }

        private bool _newToUser;

        public bool NewToUser
        {
            get
            {
                return _newToUser;
            }
        }

        public bool NotHaveCard
        {
            get
            {
                // True when there is no unlocked upgrade, the level is 0 and no upgrade is
                // running.
                return !CanUpgrade && UpgradeComponent.Level == 0 && !UpgradeComponent.UpgradeInProgress;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Reset after the base Awake. Init then sets the saved count.
            UpgradesUnlocked = 0;
        }

        public void Init(int upgrades)
        {
            UpgradesUnlocked = upgrades;
        }

        /// <summary>
        /// Adding upgrades marks the wonder as new to the user.
        /// </summary>
        public void AddUpgrade(int count = 1)
        {
            UpgradesUnlocked += count;
            _newToUser = true;
        }

        /// <summary>
        /// The count never drops below zero, and the wonder is marked as seen even when nothing was
        /// removed.
        /// </summary>
        public void RemoveUpgrade()
        {
            if (UpgradesUnlocked > 0)
            {
                UpgradesUnlocked--;
            }
            SetAsSeen();
        }

        private void SetAsSeen()
        {
            _newToUser = false;
        }
    }
}
