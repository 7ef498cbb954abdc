using I2.Loc;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	///   Панель с покупкой предмета из магазина
	/// </summary>
	public class BuyPanel : MonoBehaviour
	{
		[Header("Links")]
		public Image Icon;
		public CurrencyGroup MainReceive;
		public CurrencyGroup SecondReceive;
		public Text SecondLabel;
		public Text PriceLabel;

		[Header("Localize")]
		[TermsPopup]
		public string OneMiracleTerm;
		[TermsPopup]
		public string ManyMiraclesTerm;

		/// <summary>
		///   Предмет для покупки
		/// </summary>
		public Store.StoreItem Item;
		public bool ShowPrice = true;

		private void OnEnable()
		{
			UpdateView(false);
		}

		public void UpdateView(bool updateGuyIcon = true)
		{
			if (Item == null)
				return;
			if (updateGuyIcon && Item.Icon != null)
				Icon.sprite = Item.Icon;
			if (Item.Icon != null)
			{
				float ratio = Item.Icon.rect.width / Item.Icon.rect.height;
				RectTransform r = Icon.GetComponent<RectTransform>();
				r.sizeDelta = new Vector2(r.sizeDelta.y * ratio, r.sizeDelta.y);
			}

			if (Item.UserReceive.Length > 0)
			{
				Store.Price price = Item.UserReceive[0];
				MainReceive.SetValue(price);
			}
			if (Item.UserReceive.Length > 1)
			{
				Store.Price price = Item.UserReceive[1];
				SecondReceive.SetValue(price);
				SecondReceive.gameObject.SetActive(true);
				SecondLabel.text = ScriptLocalization.Get(price.Count == "1"
				                                             ? OneMiracleTerm
				                                             : ManyMiraclesTerm);
				SecondLabel.gameObject.SetActive(true);
			}
			else
			{
				SecondReceive.gameObject.SetActive(false);
				SecondLabel.gameObject.SetActive(false);
			}

			if (PriceLabel != null)
			{
#if UNITY_ANDROID || UNITY_EDITOR
				if(ShowPrice && Item.Product!=null)
				{
					PriceLabel.gameObject.SetActive(true);
					PriceLabel.text = Item.Product.metadata.localizedPriceString;
				}
				else
#endif
				{
					PriceLabel.gameObject.SetActive(false);
				}
			}

			BuyButton buyBtn = GetComponent<BuyButton>();
			if (buyBtn != null)
				buyBtn.BuyItem = Item;
		}
	}
}
