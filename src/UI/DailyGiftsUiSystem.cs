/*
 * Daily gift calendar with a grid of day buttons, a countdown to the next gift and a fading error
 * message. On enable it asks DailyGiftsService to refresh its status, marks each button as past,
 * current or future against the service's current day, and sets up the countdown. GenerateGrid
 * rebuilds the grid from the sorted gift list, in rows of ColumnsCount buttons, each holding a
 * preview of its gift. ShowGiftBox queues the success popup and refreshes the buttons and
 * countdown after a gift is claimed.
 */
using System;
using DG.Tweening;
using Enums;
using Gamelogic.Extensions;
using I2.Loc;
using Store;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Button = UI.Buttons.Button;

namespace UI
{
	/// <summary>
	///   Панель с календарем розыгрыша бонусов
	/// </summary>
	public class DailyGiftsUiSystem : Singleton<DailyGiftsUiSystem>
	{
		[Tooltip("Отсортированный список подарков")]
		public DailyGiftsList GiftsList;
		[TermsPopup]
		public string InternetErrorTerm;
		[TermsPopup]
		public string TimeErrorTerm;
		[TermsPopup]
		public string TimeLeftTerm;

		[Tooltip("Сколько колонок иконок бонусов сделать")]
		public int ColumnsCount = 4;

		[Header("Links")]
		public VerticalLayoutGroup GiftsPanel;
		public GameObject TimeToNextBonusPanel;
		public Text TimeToNextBonusText;
		public GiftSuccessPanel GiftSuccessPanel;
		public CanvasGroup ErrorGroup;
		public Text ErrorText;
		public Text NeedInternetText;

		[Header("Prefabs")]
		public HorizontalLayoutGroup TableRow;
		public DailyGiftButton GiftButton;
		public CurrencyGroup GemsBonus;
		public BoosterX2Panel BoosterX2Bonus;
		public GameObject MoneyRainBonus;
		public GameObject MiracleBonus;

		private DailyGiftsService _giftsService;
		private EventManager _eventManager;
		private Clock _nextBonusClock;
		private DG.Tweening.Tween _errorTween;
		private DailyGiftButton[] _buttons;

		private void Awake()
		{
			instance = this;
			// Buttons already under the panel are collected here, so UpdateGiftButtons works even
			// if GenerateGrid has not run; their order in the array decides which day each one
			// stands for.
			_buttons = GiftsPanel.gameObject.GetComponentsInChildren<DailyGiftButton>();
		}

		private void OnEnable()
		{
			_giftsService = PersistentSingleton<DailyGiftsService>.Instance;
			_eventManager = PersistentSingleton<EventManager>.Instance;
			ErrorGroup.alpha = 0;
			ErrorGroup.gameObject.SetActive(false);
			NeedInternetText.gameObject.SetActive(false);
			_giftsService.UpdateGiftsStatus();
			UpdateGiftButtons();
			SetTimeToNextBonus();
		}

		private void Update()
		{
			// The countdown advances by frame time only while this object is active and enabled.
			if (_nextBonusClock != null)
				_nextBonusClock.Update(Time.deltaTime);
		}

		public void ShowGiftBox(DailyGift gift)
		{
			MainUiSystem.Instance.AddPopupAsFirst(Popups.DailyBox, false, null,
			                                           () => GiftSuccessPanel.SetGift(gift));
			UpdateGiftButtons();
			SetTimeToNextBonus();
		}

		public void GenerateGrid()
		{
			ClearGrid();
			// The array is sized to the gift list, so button i stands for day i + 1, which matches
			// the day numbering in UpdateGiftButtons.
			_buttons = new DailyGiftButton[GiftsList.Gifts.Array.Length];
			int dayIndex = 1;
			int inlineCount = 0;
			GameObject currentRow = CreateRow();
			foreach (DailyGift gift in GiftsList.Gifts.Array)
			{
				GameObject goButton = Instantiate(GiftButton.gameObject);
				goButton.transform.SetParent(currentRow.transform);
				goButton.transform.localScale = Vector3.one;
				DailyGiftButton btn = goButton.GetComponent<DailyGiftButton>();
				btn.DayText.text = dayIndex.ToString();
				btn.SetActive(false);
				_buttons[dayIndex - 1] = btn;

				GameObject goGift;
				RectTransform rt;

				switch (gift.GiftType)
				{
					case DailyGiftTypes.Gems:
						goGift = Instantiate(GemsBonus.gameObject);
						rt = goGift.GetComponent<RectTransform>();
						goGift.GetComponent<CurrencyGroup>().SetValue(
							gift.Count.ToString(), Currency.Gems);
						break;
					case DailyGiftTypes.MoneyRain:
						goGift = Instantiate(MoneyRainBonus);
						rt = goGift.GetComponent<RectTransform>();
						break;
					case DailyGiftTypes.BoosterX2:
						goGift = Instantiate(BoosterX2Bonus.gameObject);
						rt = goGift.GetComponent<RectTransform>();
						goGift.GetComponent<BoosterX2Panel>().SetHours(gift.Count);
						break;
					case DailyGiftTypes.Wonder:
						goGift = Instantiate(MiracleBonus);
						rt = goGift.GetComponent<RectTransform>();
						break;
					default:
						// A gift type other than the four handled throws an exception and stops
						// generation, leaving a partial grid.
						throw new Exception("Unknown gift type: " + gift.GiftType);
				}

				goGift.transform.SetParent(goButton.transform);
				goGift.transform.localScale = Vector3.one;
				rt.anchoredPosition = Vector2.zero;
				inlineCount++;
				dayIndex++;
				// A new row is made as soon as one fills, while gifts are left for it.
				if (inlineCount == ColumnsCount && dayIndex <= GiftsList.Gifts.Array.Length)
				{
					inlineCount = 0;
					currentRow = CreateRow();
				}
			}
			// Если в строке 2 бонуса, добавить пустышек для выравнивания
			if (currentRow.transform.childCount == 2)
			{
				// The first button's LayoutElement sizes both spacers, so a last row of exactly
				// two gifts gets one empty cell on each side. With 10 gifts and 4 columns, the
				// rows hold 4, 4 and 2, and the last row is padded; last rows of 1 or 3 gifts are
				// left as they are.
				LayoutElement le = currentRow.transform.GetChild(0).GetComponent<LayoutElement>();
				GameObject spacerLeft = new GameObject("SpacerLeft");
				GameObject spacerRight = new GameObject("SpacerRight");
				LayoutElement leLeft = spacerLeft.AddComponent<LayoutElement>();
				LayoutElement leRight = spacerRight.AddComponent<LayoutElement>();
				leLeft.preferredWidth = le.preferredWidth;
				leLeft.preferredHeight = le.preferredHeight;
				leLeft.minWidth = le.minWidth;
				leLeft.minHeight = le.minHeight;
				leRight.preferredWidth = le.preferredWidth;
				leRight.preferredHeight = le.preferredHeight;
				leRight.minWidth = le.minWidth;
				leRight.minHeight = le.minHeight;
				spacerLeft.transform.SetParent(currentRow.transform);
				spacerRight.transform.SetParent(currentRow.transform);
				spacerLeft.transform.SetAsFirstSibling();
				spacerRight.transform.SetAsLastSibling();
			}
		}

		private void UpdateGiftButtons()
		{
			for (int i = 0; i < _buttons.Length; i++)
			{
				DailyGiftButton btn = _buttons[i];
				int currDay = i + 1;
				// Days before CurrentDay show as checked, later days as inactive, and the current
				// day is active only when CanActivate is true. For example, with CurrentDay 3,
				// buttons 1 and 2 are checked, button 3 depends on CanActivate, and buttons from 4
				// on are inactive.
				if (currDay > (int) _giftsService.CurrentDay)
					btn.SetInactive();
				else if (currDay < (int) _giftsService.CurrentDay)
					btn.SetChecked();
				else
					btn.SetActive(_giftsService.CanActivate);
			}
		}

		private void ClearGrid()
		{
			// Children are destroyed from last to first with DestroyImmediate, so they are gone
			// before new rows are added in the same call.
			for (int i = GiftsPanel.transform.childCount - 1; i >= 0; i--)
				DestroyImmediate(GiftsPanel.transform.GetChild(i).gameObject);
		}

		private GameObject CreateRow()
		{
			GameObject go = Instantiate(TableRow.gameObject, Vector3.zero, Quaternion.identity);
			go.transform.SetParent(GiftsPanel.transform);
			go.transform.localScale = Vector3.one;
			return go;
		}

		public void SetTimeToNextBonus()
		{
			// While a gift can be claimed, the internet notice is shown in place of the countdown.
			if (_giftsService.CanActivate)
			{
				NeedInternetText.gameObject.SetActive(true);
				TimeToNextBonusPanel.gameObject.SetActive(false);
				return;
			}
			NeedInternetText.gameObject.SetActive(false);
			float seconds = (float) _giftsService.TimeToNextGift.TotalSeconds;
			// A negative remaining time hides the countdown panel and starts no clock.
			if (seconds < 0)
			{
				TimeToNextBonusPanel.gameObject.SetActive(false);
				return;
			}
			TimeToNextBonusPanel.gameObject.SetActive(true);
			// Each call builds a new clock with its own handlers. The label is redrawn each
			// second, and when the clock expires the service status and buttons are refreshed and
			// the countdown panel is hidden.
			_nextBonusClock = new Clock();
			_nextBonusClock.AddTime(seconds);
			_nextBonusClock.Unpause();
			_nextBonusClock.OnSecondsChanged += () =>
				                                   {
					                                   TimeToNextBonusText.text = String.Format("{0} {1}",
					                                                                            ScriptLocalization.Get(
						                                                                            TimeLeftTerm),
					                                                                            TimeHelper.FormatTime(_nextBonusClock.TimeInSeconds
						                                                                            , false));
				                                   };
			_nextBonusClock.OnClockExpired += () =>
				                                  {
					                                  _giftsService.UpdateGiftsStatus();
					                                  UpdateGiftButtons();
					                                  TimeToNextBonusPanel.gameObject.SetActive(false);
				                                  };
		}

		private void ShowError(string term)
		{
			ErrorText.text = ScriptLocalization.Get(term);
			// A fade that is still playing is stopped before the new fade-in, so two tweens do not
			// drive the group's alpha at once.
			if (_errorTween != null && _errorTween.IsPlaying())
				_errorTween.Kill();
			_errorTween = TweenHelper.FadeIn(ErrorGroup, 0.3f, DG.Tweening.Ease.InSine);
		}

		public void ShowInternetError()
		{
			ShowError(InternetErrorTerm);
		}

		public void ShowTimeError()
		{
			ShowError(TimeErrorTerm);
		}

		public void HideError()
		{
			_errorTween = TweenHelper.FadeOut(ErrorGroup, true, 0.3f, DG.Tweening.Ease.InSine);
		}
	}
}
