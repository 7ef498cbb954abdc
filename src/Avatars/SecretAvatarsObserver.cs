using System;
using Events;
using Saves;
using UnityEngine;
using Utils;

namespace Avatars
{
    /// <summary>
    /// A secret avatar is unlocked only once it is among the save's purchases (AvatarData.Unlocked),
    /// and a free one cannot be bought in the avatars popup. This records it, at its price of 0,
    /// as soon as its prestige condition holds; until then it stays hidden.
    /// </summary>
    public class SecretAvatarsObserver : PersistentSingleton<SecretAvatarsObserver>
    {
        public AvatarsFullList AvatarsList;

        private const string AvatarsListPath = "Avatars/_AvatarsList";

        private EventManager _eventManager;

        public override void Awake()
        {
            base.Awake();
            if (AvatarsList == null)
            {
                AvatarsList = ResourceLoader.GetData<AvatarsFullList>(AvatarsListPath);
            }
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<SceneLoadedEvent>(OnSceneLoaded);
            _eventManager.AddListener<AllPrestigeChanged>(OnAllPrestigeChanged);
            _eventManager.AddListener<CoinsChanged>(OnCoinsChanged);
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }
            _eventManager.RemoveListener<SceneLoadedEvent>(OnSceneLoaded);
            _eventManager.RemoveListener<AllPrestigeChanged>(OnAllPrestigeChanged);
            _eventManager.RemoveListener<CoinsChanged>(OnCoinsChanged);
        }

        private void OnSceneLoaded(SceneLoadedEvent e)
        {
            CheckSecretAvatars();
        }

        private void OnAllPrestigeChanged(AllPrestigeChanged e)
        {
            CheckSecretAvatars();
        }

        /// <summary>
        /// A city's own prestige counts only when it reaches a new whole crown.
        /// </summary>
        private void OnCoinsChanged(CoinsChanged e)
        {
            if (Mathf.FloorToInt(e.NewCrowns) > Mathf.FloorToInt(e.PrevCrowns))
            {
                CheckSecretAvatars();
            }
        }

        private void CheckSecretAvatars()
        {
            var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
            if (save == null || AvatarsList == null || AvatarsList.List == null)
            {
                return;
            }

            foreach (var group in AvatarsList.List)
            {
                if (group == null || group.Avatars == null)
                {
                    continue;
                }

                foreach (var avatar in group.Avatars.Array)
                {
                    if (!avatar.IsSecret || avatar.PriceToUnlock > 0)
                    {
                        continue;
                    }

                    if (Array.IndexOf(save.Purchases, avatar.SystemName) >= 0 || !PrestigeReached(avatar))
                    {
                        continue;
                    }

                    // SaveSystem adds the purchase and saves.
                    _eventManager.TriggerEvent(new AvatarPurchaseEvent(avatar));
                }
            }
        }

        /// <summary>
        /// The prestige half of AvatarData.Unlocked.
        /// </summary>
        private static bool PrestigeReached(AvatarData avatar)
        {
            if (avatar.PrestigeToUnlock > 0)
            {
                return avatar.PrestigeLocation == null
                    ? PersistentSingleton<ScoreSystem>.Instance.AllCrowns >= avatar.PrestigeToUnlock
                    : PersistentSingleton<ScoreSystem>.Instance.GetCrowns(avatar.PrestigeLocation.Name) >= avatar.PrestigeToUnlock;
            }

            return avatar.PrestigeLocation == null || avatar.PrestigeLocation.Unlocked;
        }
    }
}
