using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using IsoTools;
using Locations;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace ClickBonuses
{
    /// <summary>
    /// Drops one click bonus at a time on a free tile of the field, after a random wait from the
    /// settings, once the player has MinPrestige. The next drop time and a bonus not yet picked
    /// are kept in prefs, so an unused bonus comes back after a restart.
    /// </summary>
    public class ClickBonusSpawner : Singleton<ClickBonusSpawner>
    {
        public GameObject BonusPrefab;
        public ClickBonusSettings Settings;

        [Header("Animation")]
        public float AppearTime = 0.4f;
        public float BobHeight = 10f;
        public float BobTime = 0.8f;

        /// <summary>
        /// Seconds between checks of the drop time.
        /// </summary>
        public float CheckInterval = 1f;

        private const string BonusTag = "BonusObject";
        private const string SettingsPath = "ClickBonusSettings";

        /// <summary>
        /// Tiles tried for a drop, the same square as the field editor's grid; only those on
        /// screen and free of buildings are used.
        /// </summary>
        private const int TileRange = 13;

        private ClickBonusObject _current;
        private Tween _appearTween;
        private Tween _bobTween;
        private bool _tweenPaused;
        private float _checkTimer;
        private EventManager _eventManager;

        /// <summary>
        /// What the prefs keep of a bonus not yet picked.
        /// </summary>
        [Serializable]
        private class UnusedBonus
        {
            public Enums.ClickBonuses Type;
            public double Value;
            public int Duration;
            public string Building;
        }

        private void Awake()
        {
            if (Settings == null)
            {
                Settings = ResourceLoader.GetData<ClickBonusSettings>(SettingsPath);
            }
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<ClickBonusUsedEvent>(OnBonusUsed);
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }
            _eventManager.RemoveListener<ClickBonusUsedEvent>(OnBonusUsed);
        }

        private void Update()
        {
            _checkTimer -= Time.deltaTime;
            if (_checkTimer > 0)
            {
                return;
            }
            _checkTimer = CheckInterval;

            if (_current == null)
            {
                TrySpawn();
            }
        }

        /// <summary>
        /// Stops the bonus moving, so the tutorial's hand keeps pointing at it. An appear still
        /// running is finished first, so the bonus is at full size.
        /// </summary>
        public void PauseTween()
        {
            _tweenPaused = true;

            if (_appearTween != null && _appearTween.IsActive())
            {
                _appearTween.Kill(true);
            }

            if (_bobTween != null && _bobTween.IsActive())
            {
                _bobTween.Pause();
            }
        }

        private void TrySpawn()
        {
            var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
            if (location == null || Settings == null || BonusPrefab == null)
            {
                return;
            }

            // A bonus left from an earlier run comes back first, whatever the prestige or time.
            var unused = LoadUnused();
            if (unused != null)
            {
                Spawn(unused);
                return;
            }

            if (PersistentSingleton<ScoreSystem>.Instance.AllCrowns < Settings.MinPrestige)
            {
                return;
            }

            var nextTime = TimeHelper.GetDate(PrefNames.ClickBonusNextSpawnTime, DateTime.MinValue);
            if (nextTime == DateTime.MinValue)
            {
                // The first wait starts when bonuses become available.
                ScheduleNext();
                return;
            }

            if (DateTime.UtcNow < nextTime)
            {
                return;
            }

            Spawn(Settings.GetRandomBonus(location.Name));
        }

        private void Spawn(IClickBonus bonus)
        {
            var field = Singleton<Field>.Instance;

            Vector3 tile;
            if (!TryGetFreeTile(field, out tile))
            {
                return;
            }

            var bonusObject = CreateBonusObject(field.World.transform);
            bonusObject.GetComponent<IsoObject>().position = tile;
            bonusObject.SetBonus(bonus);
            bonusObject.CanPick = true;
            _current = bonusObject;

            SaveUnused(bonus);
            StartAppearTween(bonusObject.transform);

            _eventManager.TriggerEvent(new ClickBonusSpawnEvent(bonusObject.gameObject));
        }

        /// <summary>
        /// A copy of the prefab with what a bonus needs: the tag and collider that a tap finds, the
        /// sprite that the reward panel is placed by, and the bonus script.
        /// </summary>
        private ClickBonusObject CreateBonusObject(Transform parent)
        {
            var go = Instantiate(BonusPrefab, parent);
            go.tag = BonusTag;
            go.SetActive(true);

            if (go.GetComponentInChildren<SpriteRenderer>() == null)
            {
                go.AddComponent<SpriteRenderer>();
            }

            if (go.GetComponent<Collider2D>() == null)
            {
                go.AddComponent<BoxCollider2D>();
            }

            var bonusObject = go.GetComponent<ClickBonusObject>();
            if (bonusObject == null)
            {
                bonusObject = go.AddComponent<ClickBonusObject>();
            }

            return bonusObject;
        }

        private bool TryGetFreeTile(Field field, out Vector3 tile)
        {
            var freeTiles = new List<Vector3>();

            for (int i = -TileRange; i <= TileRange; i++)
            {
                for (int j = -TileRange; j <= TileRange; j++)
                {
                    if (!IsoHelper.IsoOnScreen(field.World, new Vector2(i, j)))
                    {
                        continue;
                    }

                    var position = new Vector3(i, j, 0);
                    if (IsoHelper.ObjectsIsIntersect(field, position, Vector3.one))
                    {
                        continue;
                    }

                    freeTiles.Add(position);
                }
            }

            if (freeTiles.Count == 0)
            {
                tile = Vector3.zero;
                return false;
            }

            tile = freeTiles[Random.Range(0, freeTiles.Count)];
            return true;
        }

        /// <summary>
        /// Grows the bonus from nothing, then bobs it up and down until it is picked.
        /// </summary>
        private void StartAppearTween(Transform bonusTransform)
        {
            _tweenPaused = false;
            bonusTransform.localScale = Vector3.zero;

            _appearTween = bonusTransform.DOScale(Vector3.one, AppearTime).SetEase(Ease.OutSine).OnComplete(() =>
            {
                if (_tweenPaused || bonusTransform == null)
                {
                    return;
                }

                var target = bonusTransform.localPosition + new Vector3(0, BobHeight, 0);
                _bobTween = bonusTransform.DOLocalMove(target, BobTime).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
            });
        }

        private void KillTweens()
        {
            if (_appearTween != null && _appearTween.IsActive())
            {
                _appearTween.Kill(false);
            }

            if (_bobTween != null && _bobTween.IsActive())
            {
                _bobTween.Kill(false);
            }

            _appearTween = null;
            _bobTween = null;
        }

        private void OnDestroy()
        {
            KillTweens();
        }

        private void OnBonusUsed(ClickBonusUsedEvent e)
        {
            if (_current == null || e.BonusTransform != _current.transform)
            {
                return;
            }

            // The object shrinks away by itself; its bob must not fight that.
            KillTweens();
            _current = null;

            ObscuredPrefs.DeleteKey(PrefNames.ClickBonusUnused);
            ScheduleNext();
        }

        private void ScheduleNext()
        {
            var minutes = Random.Range(Settings.RandomMinutesFrom, Settings.RandomMinutesTo);
            TimeHelper.SetDate(PrefNames.ClickBonusNextSpawnTime, DateTime.UtcNow.AddMinutes(minutes));
        }

        private static void SaveUnused(IClickBonus bonus)
        {
            var data = new UnusedBonus {Type = bonus.BonusType};

            switch (bonus.BonusType)
            {
                case Enums.ClickBonuses.Coins:
                    data.Value = ((ClickBonusCoins) bonus).Value;
                    break;
                case Enums.ClickBonuses.Gems:
                    data.Value = ((ClickBonusGems) bonus).Gems;
                    break;
                case Enums.ClickBonuses.TowerX2:
                    var towerBonus = (ClickBonusTower) bonus;
                    data.Value = towerBonus.Multiplier;
                    data.Duration = towerBonus.DurationSeconds;
                    break;
                case Enums.ClickBonuses.FastUpgrade:
                    data.Building = ((ClickBonusUpgrade) bonus).TargetBuilding.Name;
                    break;
            }

            ObscuredPrefs.SetString(PrefNames.ClickBonusUnused, JsonUtility.ToJson(data));
        }

        /// <summary>
        /// The kept bonus, or null if there is none. An upgrade bonus whose building is no longer
        /// upgrading is dropped for a new random bonus.
        /// </summary>
        private IClickBonus LoadUnused()
        {
            var json = ObscuredPrefs.GetString(PrefNames.ClickBonusUnused, string.Empty);
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            UnusedBonus data;
            try
            {
                data = JsonUtility.FromJson<UnusedBonus>(json);
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("Unused click bonus unreadable: {0}", e.Message);
                ObscuredPrefs.DeleteKey(PrefNames.ClickBonusUnused);
                return null;
            }

            switch (data.Type)
            {
                case Enums.ClickBonuses.Coins:
                    return new ClickBonusCoins(data.Value);
                case Enums.ClickBonuses.Gems:
                    return new ClickBonusGems((int) data.Value);
                case Enums.ClickBonuses.TowerX2:
                    return new ClickBonusTower((float) data.Value, data.Duration);
                default:
                    var buildings = PersistentSingleton<BuildingsPool>.Instance.GetAllUserBuildgins();
                    var building = buildings.Find(b => b.Name == data.Building && b.UpgradeComponent.UpgradeInProgress);
                    if (building != null)
                    {
                        return new ClickBonusUpgrade(building);
                    }

                    var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
                    return Settings.GetRandomBonus(location.Name);
            }
        }
    }
}
