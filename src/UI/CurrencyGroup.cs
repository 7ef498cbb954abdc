/*
 * Shows an amount next to a currency icon. The static table maps each currency to a sprite name in
 * the "ui" resources. The Price overload formats coin amounts and passes the count text of other
 * currencies through unchanged.
 */
using System.Collections.Generic;
using Enums;
using Store;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
	/// <summary>
	///   Панель с количеством валюты ( иконка + число ) 
	/// </summary>
	[ExecuteInEditMode]
	public class CurrencyGroup : MonoBehaviour
	{
		public Text Count;
		public Image Icon;

		private static readonly Dictionary<Currency, string> Icons;

		static CurrencyGroup()
		{
			Icons = new Dictionary<Currency, string>
			{
				{Currency.Coins, "coins-small"},
				{Currency.Crowns, "crown-small"},
				{Currency.Gems, "diamond-small"},
				{Currency.Stars, "star"}
			};
		}

		private void Start()
		{
			// In the editor, missing Text and Image links are filled with the first matching
			// component found in the children.
			if (Application.isEditor)
			{
				if (Count == null)
					Count = GetComponentInChildren<Text>();
				if (Icon == null)
					Icon = GetComponentInChildren<Image>();
			}
		}

		private void OnEnable()
		{
		}

		public void SetValue(string count, Currency currency, bool updateIcon = true)
		{
			Count.text = count;
			if (updateIcon)
				Icon.sprite = ResourceLoader.GetSprite("ui", Icons[currency]);
		}

		/// <summary>
		/// Coin counts must parse as a double; any other currency keeps its count string as it is.
		/// </summary>
		public void SetValue(Price price)
		{
			if (price.Currency == Currency.Coins)
				SetValue(NumberFormat.ToFormattedString(double.Parse(price.Count), '.', 0), price.Currency);
			else
				SetValue(price.Count, price.Currency);
		}
	}
}
