/*
 * Flies small coin sprites from where coins were earned toward a target transform. Manual
 * passive-income events and coin click-bonus events add to a per-position tally. Update spends
 * each non-zero tally once per frame by starting a coroutine that spawns pooled coins one after
 * another.
 */
using System.Collections;
using System.Collections.Generic;
using Enums;
using Events;
using Locations;
using Lean;
using DG.Tweening;
using UnityEngine;
using Utils;

namespace UI.LocationTabs
{
    public class CoinsPickAnimation : MonoBehaviour
    {
        [Header("Links")]
        public GameObject CoinPrefab;
        public Transform TargetPos;
        public CurrentBalancePanel BalancePanel;

        private EventManager _eventManager;
        /// <summary>
        /// Counts coins waiting per world position: for buildings the collider center, for bonuses
        /// the bonus transform position. Entries are reset to 0 but never removed.
        /// </summary>
        private Dictionary<Vector3, int> _coins;
        private List<Vector3> _buildingsForClear;
        private int _activeTweens;
        private const int MaxCoins = 5;
        private const float SpreadSize = 100;

        [Header("Animation Params")]
        public float TimeBetweenCoins = 0.1f;
        public float CoinsSpeed = 100f;
        public Ease MoveEase = Ease.InOutSine;

        private void Awake()
        {
            _coins = new Dictionary<Vector3, int>();
            _buildingsForClear = new List<Vector3>();
        }

        private void Update()
        {
            foreach (KeyValuePair<Vector3, int> pair in _coins)
            {
                if (pair.Value > 0)
                {
                    // Events in the same frame add up, but at most MaxCoins are spawned. Two
                    // events of 3 give 6 and spawn 5; the rest is dropped by the reset below.
                    int coinsCount = Mathf.Min(pair.Value, MaxCoins);
                    StartCoroutine(SpawnCoins(pair.Key, coinsCount));
                    _buildingsForClear.Add(pair.Key);
                }
            }

            // Values are reset here, after the loop, while the dictionary is not being enumerated.
            foreach (Vector3 buildingCenter in _buildingsForClear)
            {
                _coins[buildingCenter] = 0;
            }
            _buildingsForClear.Clear();
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<PassiveIncomeEvent>(OnPassiveIncome);
            _eventManager.AddListener<ClickBonusUsedEvent>(OnBonusUsed);
        }

        private void OnDisable()
        {
            _eventManager.RemoveListener<PassiveIncomeEvent>(OnPassiveIncome);
            _eventManager.RemoveListener<ClickBonusUsedEvent>(OnBonusUsed);
        }

        private void OnPassiveIncome(PassiveIncomeEvent e)
        {
            if (e.AutoCollect)
                return;

            // 2500 formats as "2500", length 4, giving 3 coins. 7 gives 0, raised to 1. A
            // ten-digit amount gives 9, capped at 5.
            int coinsCount = Mathf.Clamp(e.Count.ToString("F0").Length - 1, 1, MaxCoins); // Minus 1 means divide by 10
            if (!_coins.ContainsKey(e.Building.Collider.bounds.center))
            {
                _coins.Add(e.Building.Collider.bounds.center, 0);
            }
            _coins[e.Building.Collider.bounds.center] += coinsCount;
        }

        private void OnBonusUsed(ClickBonusUsedEvent e)
        {
            if (e.Bonus.BonusType == Enums.ClickBonuses.Coins)
            {
                ClickBonuses.ClickBonusCoins bonus = (ClickBonuses.ClickBonusCoins)e.Bonus;
                int coinsCount = Mathf.Clamp(bonus.Value.ToString("F0").Length - 1, 1, MaxCoins); // Minus 1 means divide by 10
                Vector3 buildingCenter = e.BonusTransform.position;
                if (!_coins.ContainsKey(buildingCenter))
                {
                    _coins.Add(buildingCenter, 0);
                }
                _coins[buildingCenter] += coinsCount;
            }
        }

        /// <summary>
        /// The key's z is dropped in the conversion to Vector2. Each coin starts at a random point
        /// within 100 units of the center and flies to TargetPos at CoinsSpeed, so 300 units at the
        /// default 100 take 3 s. A coin is despawned when its tween ends, and the next one follows
        /// TimeBetweenCoins later.
        /// </summary>
        private IEnumerator SpawnCoins(Vector2 centerPos, int coinsCount)
        {
            for (int i = 0; i < coinsCount; i++)
            {
                Vector2 startPos = centerPos + Random.insideUnitCircle * SpreadSize;
                Vector2 endPos = TargetPos.position;

                var go = LeanPool.Spawn(CoinPrefab);
                go.transform.SetParent(TargetPos);
                go.transform.position = startPos;

                float moveTime = (endPos - startPos).magnitude / CoinsSpeed;
                go.transform.DOMove(endPos, moveTime).SetEase(MoveEase).OnComplete(() => { LeanPool.Despawn(go); });
                yield return new WaitForSeconds(TimeBetweenCoins);
            }
        }
    }
}
