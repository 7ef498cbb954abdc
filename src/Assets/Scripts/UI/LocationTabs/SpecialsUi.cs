/*
 * Singleton holding the three special-offer panels. Awake hides all three and zeroes their
 * anchored positions. GetCurrentPanel returns the panel matching GetCurrentSpecial. The choice
 * checks prestige first and then whether the last save records a donation, so a player below the
 * unlock threshold gets the novice offer even after donating.
 */
using Enums;
using Gamelogic.Extensions;
using UnityEngine;
using Utils;

namespace Assets.Scripts.UI.LocationTabs
{    
    public class SpecialsUi : Singleton<SpecialsUi>
    {
        public CanvasGroup NoviceSpecial;
        public CanvasGroup RegularSpecial;
        public CanvasGroup BuyerSpecial;
        public OtherSettings OtherSettings;

        private void Awake()
        {
            // The instance is set in Awake and OnEnable and cleared in OnDisable, so other code
            // reaches it only while this object is enabled.
            instance = this;
            NoviceSpecial.gameObject.SetActive(false);
            RegularSpecial.gameObject.SetActive(false);
            BuyerSpecial.gameObject.SetActive(false);

            NoviceSpecial.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            RegularSpecial.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            BuyerSpecial.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

        private void OnEnable()
        {
            instance = this;
        }


        private void OnDisable()
        {
            instance = null;
        }

        public Specials GetCurrentSpecial()
        {
            // For example, with PrestigeForWondersUnlock at 5, a player with 4.9 crowns gets
            // Novice, while a player with 5 crowns gets Buyer or Regular depending on the save.
            if (PersistentSingleton<ScoreSystem>.Instance.AllCrowns < OtherSettings.PrestigeForWondersUnlock)
            {
                return Specials.Novice;
            }

            if (PersistentSingleton<Saves.SaveSystem>.Instance.GetLastSave().Donated)
            {
                return Specials.Buyer;
            }

            return Specials.Regular;
        }

        public CanvasGroup GetCurrentPanel()
        {
            switch (GetCurrentSpecial())
            {
                case Specials.Novice:
                    return NoviceSpecial;
                case Specials.Regular:
                    return RegularSpecial;
                case Specials.Buyer:
                    return BuyerSpecial;
                default:
                    // Any other Specials value gives null, so callers must handle having no panel.
                    return null;
            }
        }
    }
}
