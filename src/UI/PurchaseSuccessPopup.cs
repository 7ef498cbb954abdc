/*
 * A singleton popup that starts inactive; SetStoreItem assigns the item to its BuyPanel and then
 * refreshes that view.
 */
using Gamelogic.Extensions;
using Store;
using UnityEngine;

namespace UI {
   public class PurchaseSuccessPopup : Singleton<PurchaseSuccessPopup> {
      public BuyPanel ItemPanel;

      private void Awake() {
         Instance.gameObject.SetActive(false);
      }

      public void SetStoreItem(StoreItem item) {
         ItemPanel.Item = item;
         ItemPanel.UpdateView(false);
      }
   }
}
