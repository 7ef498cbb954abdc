/*
 * Points both the buy panel and the buy button at one store item and redraws the panel;
 * ShowNeedMoneyPopup calls it just before this popup appears.
 */
using Gamelogic.Extensions;
using Sound;
using Store;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class NeedMoneyPopup : Singleton<NeedMoneyPopup>
    {
        public BuyPanel BuyPanel;
        public BuyButton BuyButton;

        private void Awake()
        {
            instance = this;
        }

        public void SetStoreItem(StoreItem item)
        {
            BuyPanel.Item = item;
            BuyButton.BuyItem = item;
            BuyPanel.UpdateView(true);
        }
    }
}
