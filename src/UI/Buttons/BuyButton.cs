using Sound;
using Store;
using UnityEngine;
using Utils;

namespace UI.Buttons
{
    /// <summary>
    /// Buys BuyItem through the store when its button is pressed. BuyPanel and NeedMoneyPopup set
    /// the item along with the offer they show.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public class BuyButton : MonoBehaviour
    {
        public StoreItem BuyItem;

        private void Awake()
        {
            GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
        }

        /// <summary>
        /// The purchase result comes back as PurchaseSuccessEvent from IapManager.
        /// </summary>
        public void OnClick()
        {
            if (BuyItem == null)
            {
                Debug.LogError("BuyButton: no item to buy");
                return;
            }

            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            PersistentSingleton<IapManager>.Instance.BuyItem(BuyItem.SystemName);
        }
    }
}
