/*
 * Shows live debug statistics for the tower game: elapsed play time, coins earned, coins per
 * second and a 15-second projection. Update adds time only in the Play state. Coin events for the
 * current location update the totals, and LateUpdate writes all four values to text fields every
 * frame. Listeners are added on enable and removed on disable.
 */
namespace UI
{
using Events;
using Gamelogic.Extensions;
using Tower;
using UnityEngine;
using Utils;
using UnityEngine.UI;

public class TowerDebugInfo : MonoBehaviour
{
	public Text GameLength;
	public Text CoinsPerGame;
	public Text Coins15Sec;
	public Text CoinsPerSec;

	/// <summary>
	/// Keeps growing across games, since only Awake resets it.
	/// </summary>
	private float _gameLength;
	private double _coinsGame;
	private double _coins15Sec;
	private double _coinsPerSec;
	private EventManager _eventManager;

	const int LastCoinsTime = 15;

	private void Awake()
	{
		_gameLength = 0f;
		_coinsGame = 0;
		_coins15Sec = 0;
		_coinsPerSec = 0;
		CoinsPerSec.text = "0";
	}

	private void OnEnable()
	{
		_eventManager = PersistentSingleton<EventManager>.Instance;
		_eventManager.AddListener<CoinsChanged>(OnCoinsChanged);
		_eventManager.AddListener<GameOverEvent>(OnGameOver);
		_eventManager.AddListener<ContinueUsedEvent>(OnContinue);
	}

	private void OnDisable()
	{
		_eventManager.RemoveListener<CoinsChanged>(OnCoinsChanged);
		_eventManager.RemoveListener<GameOverEvent>(OnGameOver);
		_eventManager.RemoveListener<ContinueUsedEvent>(OnContinue);
		StopAllCoroutines();
	}

	void OnCoinsChanged(CoinsChanged coinsChanged)
	{
		if (! string.Equals(coinsChanged.City, PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name))
		{
			return;
		}
		_coinsGame += coinsChanged.CoinsDelta;
		// Rounding up the game length, to at least one second, avoids dividing by zero.
		_coinsPerSec = _coinsGame / Mathf.Max(Mathf.CeilToInt(_gameLength), 1);
		// A projection from the average rate, not the coins actually earned in the last 15
		// seconds.
		_coins15Sec = _coinsPerSec * LastCoinsTime;
	}

	void OnContinue(ContinueUsedEvent e)
	{
	}

	void OnGameOver(GameOverEvent e)
	{
		StopAllCoroutines();
		// Games of one second or less report zero rates.
		if (_gameLength <= 1)
		{
			_coinsPerSec = 0;
			_coins15Sec = 0;
		}
	}

	void Update()
	{
		if (Singleton<TowerGameSystem>.Instance.CurrentState == Enums.GameStates.Play)
		{
			_gameLength += Time.deltaTime;
		}
	}

	void LateUpdate()
	{
		GameLength.text = string.Format("{0:F2}s", _gameLength);
		CoinsPerGame.text = NumberFormat.ToFormattedString(_coinsGame, '.', 2);
		Coins15Sec.text = NumberFormat.ToFormattedString(_coins15Sec, '.', 2);
		CoinsPerSec.text = NumberFormat.ToFormattedString(_coinsPerSec, '.', 2);
	}
}
}
