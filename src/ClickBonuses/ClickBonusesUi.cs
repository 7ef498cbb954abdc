/*
 * Gives on-screen feedback when a click bonus is used: a floating currency label for coin and gem
 * bonuses, and a short scale pulse on a button or building for the others. While enabled, the
 * component listens for ClickBonusUsedEvent, and each event picks a branch by bonus type. The coin
 * and gem branches go through ShowCurrencyPanel, which places the label inside ShowBounds, fades
 * it in, and later fades it out and hides it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using Store;
using UI;
using UI.LocationTabs;
using UnityEngine;
using Utils;

namespace ClickBonuses
{
	public class ClickBonusesUi : MonoBehaviour
	{
		public GameObject UpgradePopupPrefab;
		
		[Space] public RectTransform PlayTowerButton;
		public RectTransform ShowBounds;
		public CurrencyGroup CurrencyPanel;
		
		public float TimeBeforeHide = 1.5f;

		[Header("For testing")]
		public Transform ShowPos;
		public Price ShowValue;
		
		private CanvasGroup _currencyGroup;
		private EventManager _eventManager;

		private void Awake()
		{
			// CurrencyPanel must carry a CanvasGroup. Starting at alpha 0 and inactive means the
			// first fade-in begins from invisible.
			_currencyGroup = CurrencyPanel.GetComponent<CanvasGroup>();
			_currencyGroup.alpha = 0f;
			_currencyGroup.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			_eventManager = PersistentSingleton<EventManager>.Instance;
			// The listener is added on each enable and removed on disable, so there is one
			// subscription per enabled period.
			_eventManager.AddListener<ClickBonusUsedEvent>(OnBonusUsed);
		}

		private void OnDisable()
		{
			if (_eventManager == null) return;
			_eventManager.RemoveListener<ClickBonusUsedEvent>(OnBonusUsed);
		}

		private void OnBonusUsed(ClickBonusUsedEvent e)
		{
			var spriteRenderer = e.BonusTransform.GetComponentInChildren<SpriteRenderer>();
			// The label anchor sits half the sprite's height above the bonus position; for
			// example, a sprite 2 units tall at y 5 gives y 6.
			var spritePos = e.BonusTransform.position + new Vector3(0, spriteRenderer.bounds.size.y / 2, 0);

			switch (e.Bonus.BonusType)
			{
				case Enums.ClickBonuses.Coins:
					var coinsBonus = (ClickBonusCoins) e.Bonus;
					var coinsValue = $"+{NumberFormat.ToFormattedString(coinsBonus.Value, '.', 2)}";
					ShowCurrencyPanel(spritePos, Enums.Currency.Coins, coinsValue);
					break;

				case Enums.ClickBonuses.Gems:
					var gemsBonus = (ClickBonusGems) e.Bonus;
					var gemsValue = $"+{gemsBonus.Gems}";
					ShowCurrencyPanel(spritePos, Enums.Currency.Gems, gemsValue);
					// The number of animated gems is a third of the bonus amount, so 9 gems
					// animate 3.
					Singleton<GemsPickAnimation>.Instance.StartAnimation(gemsBonus.Gems / 3, (Vector2)e.BonusTransform.position);
					break;

				case Enums.ClickBonuses.TowerX2:
					// Two yoyo loops scale the button to 1.1 and back, taking 0.8 seconds in
					// total.
					PlayTowerButton.DOScale(new Vector3(1.1f, 1.1f, 1f), 0.4f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);
					break;

				case Enums.ClickBonuses.FastUpgrade:
					bool upgradeTutorialSeen = ObscuredPrefs.GetBool(PrefNames.ClickBonusUpgradeSeen, false);
					
					if (!upgradeTutorialSeen)
					{
						// The flag is stored before the popup is created, so the tutorial popup
						// appears only on the first upgrade bonus.
						ObscuredPrefs.SetBool(PrefNames.ClickBonusUpgradeSeen, true);
						
						var mainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
						var popup = Instantiate(UpgradePopupPrefab);

						// The popup is parented to the object tagged MainCanvas and reset to its
						// local origin, with a zero sizeDelta.
						popup.transform.SetParent(mainCanvas.transform);
						popup.transform.localPosition = Vector3.zero;
						popup.transform.localRotation = Quaternion.identity;
						popup.transform.localScale = Vector3.one;
						popup.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
					}
					
					var upgradeBonus = (ClickBonusUpgrade) e.Bonus;
					upgradeBonus.TargetBuilding.transform.DOScale(new Vector3(1.1f, 1.1f, 1f), 0.35f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);
					break;
			}
		}

		public void ShowCurrencyPanel(Vector3 position, Enums.Currency currency, string value)
		{
			CurrencyPanel.SetValue(value, currency, true);
			
			position.x = Mathf.Clamp(position.x, ShowBounds.rect.xMin, ShowBounds.rect.xMax);
			position.y = Mathf.Clamp(position.y, ShowBounds.rect.yMin, ShowBounds.rect.yMax);
			
			CurrencyPanel.transform.position = position;
			// The fades of an earlier bonus are stopped and alpha reset, so a repeated bonus restarts
			// the fade-in from invisible.
			DOTween.Kill(_currencyGroup);
			_currencyGroup.alpha = 0f;

			_currencyGroup.gameObject.SetActive(true);

			_currencyGroup.DOFade(1f, 0.3f);
			// The delay counts from the call, so with the default 1.5 the label is fully shown
			// from 0.3 to 1.5 seconds and is deactivated at 1.8.
			_currencyGroup.DOFade(0f, 0.3f).SetDelay(TimeBeforeHide).OnComplete(() =>
			{
				_currencyGroup.gameObject.SetActive(false);
			});
		}
	}
}
