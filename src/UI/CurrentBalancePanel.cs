/*
 * Keeps a CurrencyGroup showing the balance of one currency, either for a single city or, for
 * crowns, summed over all cities. On enable it subscribes to the change event that matches
 * ShowCurrency and then updates from the values each event carries. It also reads the full value
 * from ScoreSystem on enable, on start, and in Update when AlwaysUpdate is set or after Unpause.
 * Pause stops event-driven updates without unsubscribing.
 */
using System;
using Enums;
using Events;
using Locations;
using UnityEngine;
using Utils;

namespace UI
{
	/// <summary>
	///   Панель с текущим балансом валюты
	/// </summary>
	[RequireComponent(typeof (CurrencyGroup))]
	public class CurrentBalancePanel : MonoBehaviour
	{
		[Tooltip("Какую валюту отображать")]
		public Currency ShowCurrency;

		[Tooltip("Показывать сумму валюты по всем городам")]
		public bool ShowSummaryCurrency;

		[Tooltip("Отображать целое число")]
		public bool FloorToInt;

		[Tooltip("Если город не указан, то выбирается текущий")]
		public LocationInfo City;

		public bool AlwaysUpdate;

		private LocationInfo _startCity;
		private CurrencyGroup _group;
		private bool _needUpdate;
		private bool _paused;
		private EventManager _eventManager;

		private void Awake()
		{
			_group = GetComponent<CurrencyGroup>();
			// The City set in the inspector is stored, so a panel with no city picks up the
			// current location again on every enable, while a panel with a set city keeps it.
			_startCity = City;
			_needUpdate = false;
			_paused = false;
		}

		private void OnEnable()
		{
			_eventManager = PersistentSingleton<EventManager>.Instance;
			if (_startCity == null)
				City = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
			// Only coins, gems and stars subscribe to an event; any other currency is refreshed
			// only through UpdateCurrency.
			switch (ShowCurrency)
			{
				case Currency.Coins:
					_eventManager.AddListener<CoinsChanged>(OnCoinsChanged);
					break;
				case Currency.Gems:
					_eventManager.AddListener<GemsChanged>(OnGemsChanged);
					break;
				case Currency.Stars:
					_eventManager.AddListener<StarsChanged>(OnStarsChanged);
					break;
			}
			UpdateCurrency();
		}

		private void Start()
		{
			UpdateCurrency();
		}

		private void Update()
		{
			if (AlwaysUpdate || _needUpdate)
			{
				UpdateCurrency();
				_needUpdate = false;
			}
		}

		private void UpdateCurrency()
		{
			string s = string.Empty;
			// Asking for coins summed across cities logs an error and leaves the label empty.
			if (ShowSummaryCurrency && ShowCurrency == Currency.Coins)
				Debug.LogErrorFormat("Can't show All Coins");
			else if (ShowSummaryCurrency && ShowCurrency == Currency.Crowns)
			{
				double crowns = ScoreSystem.Instance.AllCrowns;
				// For example, 12.347 crowns shows as 12 with FloorToInt and as 12.35 without it.
				s = FloorToInt ? Math.Floor(crowns).ToString("F0") : crowns.ToString("F2");
			}
			else
				s = ScoreSystem.Instance.GetCurrencyString(ShowCurrency, City == null ? string.Empty : City.Name, "F0");
			_group.SetValue(s, ShowCurrency);
		}

		private void OnDisable()
		{
			switch (ShowCurrency)
			{
				case Currency.Coins:
					_eventManager.RemoveListener<CoinsChanged>(OnCoinsChanged);
					break;
				case Currency.Gems:
					_eventManager.RemoveListener<GemsChanged>(OnGemsChanged);
					break;
				case Currency.Stars:
					_eventManager.RemoveListener<StarsChanged>(OnStarsChanged);
					break;
			}
		}

		private void OnCoinsChanged(CoinsChanged e)
		{
			if (_paused)
				return;
			if (ShowSummaryCurrency && ShowCurrency == Currency.Coins)
			{
				Debug.LogErrorFormat("Can't show All Coins");
				_group.SetValue(string.Empty, Currency.Coins);
			}
			else if (ShowSummaryCurrency && ShowCurrency == Currency.Crowns)
			{
				double crowns = ScoreSystem.Instance.AllCrowns;
				string s = FloorToInt ? Math.Floor(crowns).ToString("F0") : crowns.ToString("F2");
				_group.SetValue(s, Currency.Crowns);
			}
			else if (City != null && e.City == City.Name)
			{
				if (ShowCurrency == Currency.Coins)
				{
					_group.SetValue(NumberFormat.ToFormattedString(e.NewCoins, '.', 0), Currency.Coins);
				}
				else if (ShowCurrency == Currency.Crowns)
				{
					_group.SetValue(e.NewCrowns.ToString("F0"), Currency.Crowns);
				}
			}
		}

		private void OnGemsChanged(GemsChanged e)
		{
			if (_paused)
				return;
			_group.SetValue(e.NewCount.ToString(), Currency.Gems);
		}

		private void OnStarsChanged(StarsChanged e)
		{
			if (_paused)
				return;
			_group.SetValue(e.NewCount.ToString(), Currency.Stars);
		}

		public void Pause()
		{
			_paused = true;
		}

		public void Unpause()
		{
			_paused = false;
			// The next Update refreshes from ScoreSystem, so changes missed while paused are
			// picked up.
			_needUpdate = true;
		}
	}
}
