/*
 * Runs the avatar chooser: it builds one slide per avatar from the resource list into an infinite
 * scroller, centres the saved selection, and updates the buy and lock panels as the centred slide
 * changes. Slides start as plain previews and get their real state when the scroller reveals them.
 * Selecting an unlocked avatar, or buying one with gems, is sent as an event through the event
 * manager. Leaving the popup marks every avatar seen and hides the count badges.
 */
using System.Collections.Generic;
using Assets.Scripts.UI.LocationTabs;
using Avatars;
using Enums;
using Events;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class AvatarsPopup : MonoBehaviour
    {
        /// <summary>
        /// Set at the end of Start. OnEnable and OnDisable do nothing until then, because Unity
        /// calls OnEnable before Start, when no slides exist yet.
        /// </summary>
        private bool _loaded;
        [Space]
        public GameObject AvatarPrefab;
        /// <summary>
        /// Resource path of the AvatarsFullList that CreateSlider loads.
        /// </summary>
        private readonly string _avatarsListPath = "Avatars/_AvatarsList";
        /// <summary>
        /// The new flags are cleared through index 0 on disable; every entry has its badge hidden.
        /// </summary>
        [Space]

        public AvatarsCountPanel[] CountPanel;

        public InfinityScroller Scroller;

        [Space]
        public RectTransform BuyButton;
        public Text SelectLabel;
        public CurrencyGroup GemsCostPanel;

        [Space]
        public RectTransform NeedPrestigePanel;
        public Text SecretAvatarText;
        public Text PrestigeAllText;
        public Text PrestigeCityText;
        public CurrencyGroup NeedPrestigeValue;
        public Text CityNameText;

        void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the handlers stay live while the
            // popup is merely disabled.
            Scroller.OnScrollChanged += OnScrollChanged;
            Scroller.OnElementRevealed += OnElementRevealed;
        }

        void OnDestroy()
        {
            Scroller.OnScrollChanged -= OnScrollChanged;
            Scroller.OnElementRevealed -= OnElementRevealed;
        }

        private void Start()
        {
            // Slides must exist before InitFromChildrens reads them from the content.
            CreateSlider();

            Scroller.InitFromChildrens();

            string selected = PersistentSingleton<Saves.SaveSystem>.Instance.GetLastSave().SelectedAvatar;
            // Finds the slide whose avatar SystemName matches the saved selection; string.Equals
            // makes a null selection match only a null name.
            Scroller.SetSelected((RectTransform e) =>
                                 {
                                     AvatarPanel p = e.GetComponent<AvatarPanel>();
                                     return string.Equals(p.AvatarData.SystemName, selected);
                                 });

            _loaded = true;
        }

        void OnEnable()
        {
            if (_loaded)
            {
                string selected = PersistentSingleton<Saves.SaveSystem>.Instance.GetLastSave().SelectedAvatar;
                // Re-centres on the saved avatar each time the popup reopens, since the selection
                // may have changed while it was closed.
                Scroller.SetSelected((RectTransform e) =>
                                     {
                                         AvatarPanel p = e.GetComponent<AvatarPanel>();
                                         return string.Equals(p.AvatarData.SystemName, selected);
                                     });
            }
        }

        void OnDisable()
        {
            if (_loaded)
            {
                // The flags are cleared once, through the first panel's list; every panel is then
                // hidden.
                if (CountPanel.Length > 0)
                {
                    CountPanel[0].SetAllSeen();
                }

                foreach (AvatarsCountPanel panel in CountPanel)
                {
                    panel.HideCount();
                }
            }
        }

        private void OnScrollChanged(int nextIndex)
        {
            // The passed index is ignored; the avatar is read from whichever slide the scroller
            // reports as selected.
            AvatarData avatarData = Scroller.GetSelected<AvatarPanel>().AvatarData;
            UpdatePanel(avatarData);
        }

        /// <summary>
        /// Picks one of four states in order: unlocked, buyable for gems, secret, or waiting on
        /// prestige. The first true flag wins, so an unlocked avatar never shows a price.
        /// </summary>
        private void UpdatePanel(AvatarData avatarData)
        {
            if (avatarData.Unlocked)
            {
                BuyButton.gameObject.SetActive(true);
                NeedPrestigePanel.gameObject.SetActive(false);
                SecretAvatarText.gameObject.SetActive(false);
                SelectLabel.gameObject.SetActive(true);
                GemsCostPanel.gameObject.SetActive(false);
            }
            else if (avatarData.NeedToBuy)
            {
                BuyButton.gameObject.SetActive(true);
                NeedPrestigePanel.gameObject.SetActive(false);
                SecretAvatarText.gameObject.SetActive(false);
                SelectLabel.gameObject.SetActive(false);
                GemsCostPanel.SetValue(avatarData.PriceToUnlock.ToString(), Currency.Gems, true);
                GemsCostPanel.gameObject.SetActive(true);
            }
            else  if (avatarData.IsSecret)
            {
                BuyButton.gameObject.SetActive(false);
                NeedPrestigePanel.gameObject.SetActive(false);
                SecretAvatarText.gameObject.SetActive(true);
            }
            else
            {
                BuyButton.gameObject.SetActive(false);
                NeedPrestigeValue.SetValue(avatarData.PrestigeToUnlock.ToString(), Currency.Crowns, true);
                NeedPrestigePanel.gameObject.SetActive(true);
                SecretAvatarText.gameObject.SetActive(false);
                // No prestige location means the crown requirement is global.
                if (avatarData.PrestigeLocation == null)
                {
                    PrestigeAllText.gameObject.SetActive(true);
                    PrestigeCityText.gameObject.SetActive(false);
                    CityNameText.gameObject.SetActive(false);
                }
                else if (avatarData.PrestigeToUnlock > 0)
                {
                    PrestigeAllText.gameObject.SetActive(false);
                    PrestigeCityText.gameObject.SetActive(true);
                    CityNameText.text = avatarData.PrestigeLocation.DisplayName;
                    CityNameText.gameObject.SetActive(true);
                }
                else
                {
                    PrestigeAllText.gameObject.SetActive(true);
                    PrestigeCityText.gameObject.SetActive(false);
                    CityNameText.gameObject.SetActive(false);
                    // A location with a zero or negative requirement shows the global label and
                    // replaces the crown value with the location's UnlockPrice.
                    int requiredPrestigeValue = avatarData.PrestigeLocation.UnlockPrice;
                    NeedPrestigeValue.SetValue(requiredPrestigeValue.ToString(), Currency.Crowns, true);
                }
            }
        }

        private void OnElementRevealed(int nextIndex)
        {
            // Revealed slides are refreshed lazily, turning the preview set by SetInEditor into
            // the real lock, new and secret state.
            AvatarPanel panel = Scroller.GetElementByIndex<AvatarPanel>(nextIndex);
            panel.UpdateSprite();
        }

        /// <summary>
        /// Acts on the centred slide; secret or prestige-locked avatars do nothing because neither
        /// branch matches them.
        /// </summary>
        public void OnSelectClick()
        {
            AvatarPanel centralPanel = Scroller.GetSelected<AvatarPanel>();
            AvatarData avatarData = centralPanel.AvatarData;

            if (avatarData.Unlocked)
            {
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new AvatarSelectEvent(avatarData));
                Gamelogic.Extensions.Singleton<LocationUiSystem>.Instance.ClosePopup();
            }
            else if (avatarData.NeedToBuy)
            {
                Store.Price price = new Store.Price(avatarData.PriceToUnlock.ToString(), Currency.Gems);
                if (PersistentSingleton<ScoreSystem>.Instance.HaveEnough(price, string.Empty))
                {
                    // After the purchase event the slide is marked seen and redrawn, and the panel
                    // is recomputed from the same AvatarData object.
                    PersistentSingleton<EventManager>.Instance.TriggerEvent(new AvatarPurchaseEvent(avatarData));
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent(AnalyticsNames.BuyAvatar(avatarData),
                                                                  avatarData.PriceToUnlock);
                    centralPanel.AvatarData.SetAsSeen();
                    centralPanel.UpdateSprite();
                    UpdatePanel(avatarData);
                    PersistentSingleton<Sound.SoundSystem>.Instance.PlayClickSound();
                }
                else
                {
                    // When short of gems, offers the store item the score system picks as closest
                    // for the current gem balance and this price.
                    Store.StoreItem storeItem = PersistentSingleton<ScoreSystem>.Instance.StoreItemsList.GetClosestToPrice(
                            (int)PersistentSingleton<ScoreSystem>.Instance.Gems, price);
                    PersistentSingleton<MainUiSystem>.Instance.ShowNeedMoneyPopup(storeItem);
                }
            }
        }

        public void CreateSlider()
        {
            // Logs and stops instead of throwing when the references are not assigned.
            if (Scroller == null)
            {
                Debug.LogError("ScrollContent is null");
                return;
            }

            if (AvatarPrefab == null)
            {
                Debug.LogError("AvatarPrefab is null");
                return;
            }

            // Loads the list first; existing children are then destroyed starting from the last
            // one.
            var list = ResourceLoader.GetData<AvatarsFullList>(_avatarsListPath);
            //clear
            for (int i = Scroller.Content.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(Scroller.Content.GetChild(i).gameObject);
            }

            foreach (AvatarList avatarList in list.List)
            {
                foreach (AvatarData avatar in avatarList.Avatars.Array)
                {
                    // Pooled spawning through LeanPool is used only while playing; outside play
                    // mode plain Instantiate is used.
                    GameObject newSlide = Application.isPlaying
                                                  ? Lean.LeanPool.Spawn(AvatarPrefab)
                                                  : Instantiate(AvatarPrefab);
                    //set slide
                    newSlide.transform.SetParent(Scroller.Content);
                    newSlide.transform.localScale = Vector3.one;
                    AvatarPanel panel = newSlide.GetComponent<AvatarPanel>();
                    // Each slide starts as a preview; OnElementRevealed applies the real state
                    // later.
                    panel.SetInEditor(avatar);
                }
            }
        }
    }
}
