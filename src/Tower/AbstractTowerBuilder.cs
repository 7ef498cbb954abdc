/*
 * Runs the stacking game: a block slides back and forth above the tower, and a touch drops it,
 * grades the overlap, and then either continues or ends the game. Init builds two ground blocks
 * and the first sliding block and starts the slide. OnFingerDown measures the offset from
 * _prevCube and grades it with GetHitType. It lets the subclass cut or grow blocks through
 * HandleBlock, GetNextBlockSize and AnimateSizeChange, then spawns the next block on the other
 * axis. _tower, _prevCube, _currentCube and _tween are shared by all these steps. CancelBlock and
 * ReturnToCheckpoint rewind them for continues, and events report each stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Utils;

using Events;
using Enums;
using Locations;
using Lean.Touch;
using Gamelogic.Extensions;
using Lean;
using GameAnalyticsSDK;

namespace Tower
{
    /// <summary>
    /// Subclasses supply block creation, size rules and the resize animation. This base keeps the
    /// shared rules for hits, streaks, speed, scoring and rewinds.
    /// </summary>
    public abstract class AbstractTowerBuilder : Singleton<AbstractTowerBuilder>
    {
        [Tooltip("Настройки процесса игры")]
        public BuildingSettings Settings;

        [Tooltip("Скин башни")]
        public TowerSkin Skin;

        protected LocationInfo _currentLocation;
        protected TowerGameSystem _gameSystem;
        protected EventManager _eventManager;

        /// <summary>
        /// Placed blocks, starting with the upper ground block, so the score is always the count
        /// minus one.
        /// </summary>
        protected List<GameObject> _tower;
        protected GameObject _prevCube;       // блок, который был поставлен
        protected GameObject _currentCube;    // блок, который будет поставлен
        /// <summary>
        /// A placed block left out of _tower because its cut size ended the game.
        /// ReturnToCheckpoint despawns it.
        /// </summary>
        protected GameObject _deleteBeforeContinue;
        /// <summary>
        /// Centre position where each slide starts: StartSize plus AnimationDelta, e.g. 650 + 100 =
        /// 750. The slide runs between +750 and -750.
        /// </summary>
        protected float _startPosX;
        protected float _startPosZ;
        protected bool _isCurrentAxisX;       // определяет по какой оси будет двигаться блок

        protected int _streakCount;
        protected HitTypes _prevHit;
        protected Tween _tween;

        /// <summary>
        /// Set by ReturnToCheckpoint, cleared by Init, and reported in GameOverEvent.
        /// </summary>
        private bool _continueUsed;

        protected const float ExtendAnimationTime = 0.2f;
        protected const Ease ExtendAnimationType = Ease.OutSine;

        /// <summary>
        /// Touches are ignored until the builder's x scale reaches this value.
        /// </summary>
        protected const float TargetZoom = 0.99f;

        private const int BlocksPreloadCount = 2;

        /// <summary>
        /// Touches are ignored until Init has finished.
        /// </summary>
        private bool _inited;

        public int TowerHeight
        {
            // Reports 1 before Init has created the list.
            get { return _tower == null ? 1 : _tower.Count; }
        }

        #region Abstract methods
        protected abstract void HandleBlock(HitTypes hitType, Vector3 delta);

        protected abstract GameObject CreateBlock(GameObject prefab, Vector3 pos, Vector3 size, Transform parent = null);

        /// <summary>
        /// ReturnToCheckpoint calls this repeatedly until it returns a non-null block.
        /// </summary>
        protected abstract GameObject CreateGameBlock(Transform prevCubeTransform, Vector3 size);

        /// <summary>
        /// Outputs where the previous block ends up after resizing. OnFingerDown uses that position
        /// for the next slide and for BlockHitEvent.
        /// </summary>
        protected abstract void AnimateSizeChange(Transform prevCubeTransform, Vector3 blockSize, Vector3 deltaPos, out Vector3 targetPos);

        /// <summary>
        /// Returns the next block's size and whether it differs from the given scale.
        /// </summary>
        protected abstract Vector3 GetNextBlockSize(Vector3 transformLocalScale, Vector3 delta, out bool blockSizeChanged);
        #endregion

        #region LifeCycle methods

        protected virtual void Awake()
        {
            // Any earlier grade other than the one just hit restarts a streak at 1, so starting
            // from Normal makes the first Perfect or Good count as 1.
            _prevHit = HitTypes.Normal;

            _inited = false;
        }

        #endregion

        #region Init methods
        public virtual void Init(LocationInfo location)
        {
            _currentLocation = location;
            Settings = location.BuilderSettings;
            Skin = location.Skin;
            _continueUsed = false;

            List<GameObject> preload = new List<GameObject>();

            // Spawns and at once despawns Tower and Falling blocks for heights 1 and 2, so
            // LeanPool already holds instances when play starts.
            for (int i = 1; i <= BlocksPreloadCount; i++)
            {
                GameObject towerBlock = LeanPool.Spawn(Skin.GetBlock(BlockTypes.Tower, i));
                GameObject fallingBlock = LeanPool.Spawn(Skin.GetBlock(BlockTypes.Falling, i));

                preload.Add(towerBlock);
                preload.Add(fallingBlock);
            }

            foreach (GameObject block in preload)
            {
                LeanPool.Despawn(block, 0f);
            }
            _startPosX = Settings.StartSize.x + Settings.AnimationDelta;
            _startPosZ = Settings.StartSize.z + Settings.AnimationDelta;

            // The two ground blocks are centred at -1.5 and -0.5 ground heights. The upper one's
            // top is at 0, where the first block (centre StartSize.y / 2) rests. Only the upper
            // block is kept as _prevCube.
            CreateBlock(Skin.GetBlock(BlockTypes.Ground, 0), new Vector3(0, -Settings.GroundHeight*1.5f, 0),
                new Vector3(Settings.StartSize.x, Settings.GroundHeight, Settings.StartSize.z), transform);
            _prevCube = CreateBlock(Skin.GetBlock(BlockTypes.Ground, 0), new Vector3(0, -Settings.GroundHeight*0.5f, 0),
                new Vector3(Settings.StartSize.x, Settings.GroundHeight, Settings.StartSize.z), transform);
            _currentCube = CreateBlock(Skin.GetBlock(BlockTypes.Game, 1), new Vector3(0, Settings.StartSize.y/2, 0), Settings.StartSize, transform);
            _tower = new List<GameObject> {_prevCube};

            // Outside play mode the blocks are built, but no events fire and nothing moves.
            if (Application.isPlaying)
            {
                _eventManager.TriggerEvent(new GameStartEvent(location));
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, AnalyticsNames.TowerName,
                    DataShareSystem.Instance.CurrentLocation.Name);
                // The first block slides along x; from then on StartMoving alternates the axes.
                StartMovingX(_prevCube.transform.localPosition, _prevCube.transform.localScale);
            }

            _inited = true;
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
            // Init uses the _eventManager cached here, so OnEnable must run before Init.
            _gameSystem = TowerGameSystem.Instance;
            _eventManager = EventManager.Instance;

            LeanTouch.OnFingerDown += OnFingerDown;

            _eventManager.AddListener<PopupShowEvent>(OnPopupShow);
            _eventManager.AddListener<PopupHideEvent>(OnPopupHide);
        }

        protected virtual void OnDisable()
        {
            LeanTouch.OnFingerDown -= OnFingerDown;

            _eventManager.RemoveListener<PopupShowEvent>(OnPopupShow);
            _eventManager.RemoveListener<PopupHideEvent>(OnPopupHide);
        }
        #endregion

        #region Gameplay
        /// <summary>
        /// Drops are refused while the builder is scaled below TargetZoom, or when the game is not
        /// in Play.
        /// </summary>
        protected virtual bool CanDropBlock()
        {
            if (transform.localScale.x < TargetZoom)
                return false;

            return _gameSystem.CurrentState == GameStates.Play;
        }

        protected virtual void OnFingerDown(LeanFinger leanFinger)
        {
            if (!_inited || !CanDropBlock() || leanFinger.IsOverGui)
                return;

            // Stops the slide so the block's position is fixed before the offset is read.
            _tween.Kill();

            Vector3 delta = _currentCube.transform.localPosition - _prevCube.transform.localPosition;
            
            HitTypes hitType = HitTypes.Miss;

            // If the last block is already under MinBlockSize, the drop is not graded and the game
            // ends.
            bool blockIsSmall = BlockIsSmall(_prevCube.transform.localScale);

            if (!blockIsSmall)
            {
                hitType = GetHitType(delta, _currentCube.transform.localScale);

                HandleBlock(hitType, delta);
            }

            // если не попали блоком по главному блоку - игра подошла к концу
            if (hitType == HitTypes.Miss || blockIsSmall)
            {
                GameOver();
            }
            else
            {
                HandleStreak(hitType);

                // определить какая будет следующая ширина блока (возможно он будет меньше, если мы чутка попали по движущемуся блоку)
                bool blockSizeChanged;
                // Only a successful hit reaches this point, so the streak is updated before the
                // next size is chosen.
                Vector3 targetSize = GetNextBlockSize(_prevCube.transform.localScale, delta, out blockSizeChanged);
                Vector3 prevCubeTargetPos = _prevCube.transform.localPosition;

                if (blockSizeChanged)
                {
                    AnimateSizeChange(_prevCube.transform, targetSize, delta, out prevCubeTargetPos);
                }

                // A cut that leaves the next block too small ends the game. The block stays out of
                // _tower and is parked in _deleteBeforeContinue.
                if (BlockIsSmall(targetSize))
                {
                    _deleteBeforeContinue = _prevCube;
                    GameOver();
                    return;
                }

                // запоминаем блок как установленный
                _tower.Add(_prevCube);

                _currentCube = CreateGameBlock(_prevCube.transform, targetSize);
        
                _eventManager.TriggerEvent(new BlockHitEvent(Settings, hitType, prevCubeTargetPos, targetSize, TowerHeight, _streakCount));
                // The next block slides along the other axis, starting from the previous block's
                // final position.
                StartMoving(prevCubeTargetPos, targetSize);

                if (hitType == HitTypes.Perfect)
                {
                    StartCoroutine(SpawnPerfectEffect(prevCubeTargetPos, targetSize));
                }
            }
        }

        protected virtual void GameOver()
        {
            if (_tween != null && _tween.IsPlaying())
            {
                _tween.Kill();
            }
            // Only the sliding block goes back to the pool; the placed blocks are passed along in
            // GameOverEvent.
            LeanPool.Despawn(_currentCube, 0f);
            ScoreSystem scoreSystem = PersistentSingleton<ScoreSystem>.Instance;

            // The ground entry is not counted: six entries score 5.
            int score = _tower.Count - 1;
            int bestScore = scoreSystem.GetBestScore(_currentLocation.Name);
            // The score must be strictly higher; equalling the best does not count as a best
            // result.
            bool isBestResult = score > bestScore;

            _eventManager.TriggerEvent(new GameOverEvent(_tower, gameObject, _continueUsed, isBestResult));
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, AnalyticsNames.TowerName, DataShareSystem.Instance.CurrentLocation.Name, TowerHeight);
        }

        /// <summary>
        /// Freezes the slide while a popup is shown during Play.
        /// </summary>
        protected void OnPopupShow(PopupShowEvent e)
        {
            if (_gameSystem.CurrentState == GameStates.Play)
            {
                if (_tween != null && _tween.IsPlaying())
                {
                    _tween.Pause();
                }
            }
        }

        protected void OnPopupHide(PopupHideEvent e)
        {
            if (_gameSystem.CurrentState == GameStates.Play)
            {
                // Checks IsActive rather than IsPlaying, because a paused tween is no longer
                // playing but is still active.
                if (_tween != null && _tween.IsActive())
                {
                    _tween.Play();
                }
            }
        }
        #endregion

        #region Movement
        protected virtual void StartMoving(Vector3 prevCubeTargetPos, Vector3 targetSize)
        {
            if (_tween != null && _tween.IsPlaying())
            {
                _tween.Kill();
            }

            if (_isCurrentAxisX)
            {
                StartMovingZ(prevCubeTargetPos, targetSize);
            }
            else
            {
                StartMovingX(prevCubeTargetPos, targetSize);
            }
        }

        protected virtual void StartMovingX(Vector3 prevCubeTargetPos, Vector3 targetSize)
        {
            _isCurrentAxisX = true;            

            // The block is placed to rest on the previous block. Its centre y is the previous
            // centre plus half of each height. For the first block that is -150 + 150 + 50 = 50,
            // with ground height 300 and block height 100.
            _currentCube.transform.localPosition = new Vector3(_startPosX,
                prevCubeTargetPos.y + _prevCube.transform.localScale.y / 2 + _currentCube.transform.localScale.y / 2,
                prevCubeTargetPos.z);

            float endPosX = -_startPosX;

            // One pass spans twice _startPosX, e.g. 1500 at speed 600 takes 2.5 s. The tween yoyos
            // forever until it is killed.
            float deltaLastPos = Mathf.Abs(endPosX - _startPosX);
            float deltaTime = deltaLastPos/GetBlockSpeed();

            _tween = _currentCube.transform.DOLocalMoveX(endPosX, deltaTime).SetEase(Settings.MovingEaseType).SetLoops(-1, LoopType.Yoyo);
        }

        protected virtual void StartMovingZ(Vector3 prevCubeTargetPos, Vector3 targetSize)
        {
            _isCurrentAxisX = false;

            _currentCube.transform.localPosition = new Vector3(prevCubeTargetPos.x,
                prevCubeTargetPos.y + _prevCube.transform.localScale.y / 2 + _currentCube.transform.localScale.y / 2,
                _startPosZ);

            float endPosZ = -_startPosZ;
            float deltaLastPos = Mathf.Abs(endPosZ - _startPosZ);
            float deltaTime = deltaLastPos / GetBlockSpeed();

            _tween = _currentCube.transform.DOLocalMoveZ(endPosZ, deltaTime).SetEase(Settings.MovingEaseType).SetLoops(-1, LoopType.Yoyo);
        }

        protected float GetBlockSpeed()
        {
            // Speed grows with tower size and streak, then is divided by the slowdown modifier.
            // With defaults, 10 blocks and a streak of 2 give 600 + 200 + 20 = 820. A modifier of
            // 2 halves that.
            var res = Settings.StartBlockSpeed + Settings.SpeedPerBlock*_tower.Count + Settings.SpeedPerStreak*_streakCount;
            
            var buff = PersistentSingleton<ModificatorSystem>.Instance.GetModsValueOnLocation(ModificatorTypes.SlowdownBlocks, _currentLocation, DateTime.UtcNow);

            return (float)(res / buff);
        }

        #endregion

        #region Streak Rules
        /// <summary>
        /// Consecutive hits of the same grade, Perfect or Good, extend the streak. A change between
        /// those grades restarts it at 1, and any other hit resets it to 0. Perfect, Perfect, Good
        /// gives 1, 2, 1.
        /// </summary>
        protected void HandleStreak(HitTypes hitType)
        {
            if (hitType == HitTypes.Perfect)
            {
                if (_prevHit == HitTypes.Perfect)
                {
                    _streakCount++;
                }
                else
                {
                    _streakCount = 1;
                }
            }
            else if (hitType == HitTypes.Good)
            {
                if (_prevHit == HitTypes.Good)
                {
                    _streakCount++;
                }
                else
                {
                    _streakCount = 1;
                }
            }
            else
            {
                _streakCount = 0;
            }

            _prevHit = hitType;
        }
        #endregion

        protected void RemoveLastBlock()
        {
            // Does nothing on an empty list.
            if (_tower.Count == 0)
                return;

            GameObject removeBlock = _tower[_tower.Count - 1];
            LeanPool.Despawn(removeBlock, 0f);
            _tower.Remove(removeBlock);
        }

        #region Consumables
        public virtual void CancelBlock()
        {
            // Refused when only the ground entry remains.
            if (_tower.Count <= 1)
                return;

            RemoveLastBlock();

            _prevCube = _tower[_tower.Count - 1];
            // Once only the ground entry is left, the new block uses StartSize rather than the
            // ground block's scale.
            var towerBlockSize = _tower.Count > 1 
                ? _prevCube.transform.localScale 
                : Settings.StartSize;

            _currentCube = CreateGameBlock(_prevCube.transform, towerBlockSize);
            _eventManager.TriggerEvent(new BlockCancelEvent(_prevCube, TowerHeight));

            StartMoving(_prevCube.transform.localPosition, towerBlockSize);
        }

        public virtual void ReturnToCheckpoint()
        {
            if (_deleteBeforeContinue != null)
            {
                LeanPool.Despawn(_deleteBeforeContinue, 0f);
                _deleteBeforeContinue = null;
            }

            // Trims _tower down to the checkpoint, never below the ground entry.
            var height = Mathf.Max(GetCheckpointHeight(), 1);
            
            while (_tower.Count > height)
            {
                RemoveLastBlock();
            }

            _prevCube = _tower[_tower.Count - 1];
            var towerBlockSize = _tower.Count > 1
                ? _prevCube.transform.localScale
                : Settings.StartSize;

            _currentCube = null;

            // Если никакая из операций не смогла отдать блок - добавляем отдельно
            while (_currentCube == null)
            {
                _currentCube = CreateGameBlock(_prevCube.transform, towerBlockSize);
            }

            _continueUsed = true;
            _eventManager.TriggerEvent(new ContinueUsedEvent(_tower, _tower.Count));

            StartMoving(_prevCube.transform.localPosition, towerBlockSize);
        }

        public virtual int GetCheckpointHeight()
        {
            // Rounds the count down to a multiple of CheckpointEvery, with a minimum of 1. With 5,
            // a count of 13 gives 10, and 4 gives 0, raised to 1.
            return Mathf.Max(_tower.Count - (_tower.Count % Settings.CheckpointEvery), 1);
        }

        #endregion

        #region Hit Rules
        /// <summary>
        /// Grades by whichever axis offset is larger. Beyond the block's own size is a Miss, above
        /// GoodDelta is Normal, above PerfectDelta is Good, and anything else is Perfect. With
        /// defaults and a 650 block, an offset of 30 is Good, 50 is Normal and 700 is a Miss. An
        /// offset exactly on a limit gets the better grade.
        /// </summary>
        protected HitTypes GetHitType(Vector3 delta, Vector3 blockSize)
        {
            float xDelta = Mathf.Abs(delta.x);
            float zDelta = Mathf.Abs(delta.z);

            if (xDelta > blockSize.x || zDelta > blockSize.z)
            {
                return HitTypes.Miss;
            }

            if (xDelta > Settings.GoodDelta || zDelta > Settings.GoodDelta)
            {
                return HitTypes.Normal;
            }

            if (xDelta > Settings.PerfectDelta || zDelta > Settings.PerfectDelta)
            {
                return HitTypes.Good;
            }

            return HitTypes.Perfect;
        }

        protected bool BlockIsSmall(Vector3 currentSize)
        {
            // Only x and z are checked; height never makes a block small.
            return (currentSize.x < Settings.MinBlockSize || currentSize.z < Settings.MinBlockSize);
        }
        #endregion


        #region Animation Prefabs
        protected virtual IEnumerator SpawnPerfectEffect(Vector3 basePos, Vector3 baseSize)
        {
            // The effect starts at the block's bottom face. Its x and y scale take the block's x
            // and z widths plus 0.7.
            Vector3 startPos = new Vector3(basePos.x, basePos.y - baseSize.y / 2f, basePos.z);
            Vector3 startSize = new Vector3(baseSize.x + 0.7f, baseSize.z + 0.7f, 1);
            Vector3 endSize = new Vector3(startSize.x * 1.5f, startSize.y * 1.5f, 1);

            GameObject goEffect = LeanPool.Spawn(Skin.EffectPrefab, startPos, Quaternion.Euler(Skin.EffectRotation));
            goEffect.transform.SetParent(transform);
            SpriteRenderer spriteEffect = goEffect.GetComponent<SpriteRenderer>();

            goEffect.transform.localScale = startSize;
            spriteEffect.color = new Color(1, 1, 1, 0);

            // The main flash fades in over ExtendAnimationTime and out over 1 s, then returns to
            // the pool.
            var tweenSequence = DG.Tweening.DOTween.Sequence();
            var inTween = spriteEffect.DOColor(new Color(1, 1, 1, 0.75f), ExtendAnimationTime).SetEase(Ease.Linear);
            var outTween = spriteEffect.DOColor(new Color(1, 1, 1, 0f), 1f).SetEase(Ease.Linear);

            tweenSequence
                .Append(inTween)
                .Append(outTween)
                .OnComplete(() =>
                {
                    LeanPool.Despawn(goEffect, 0f);
                })
                .Play();

            // Визуальный эффект при стриках
            var wavesCount = Mathf.Min(_streakCount*2-3, 5);
            // The wave count is streak × 2 − 3, capped at 5. A streak of 1 gives -1, so the loop
            // is skipped. A streak of 2 gives 1, 3 gives 3, and 4 or more gives 5.
            for (var i = 0; i < wavesCount; i++)
            {
                // Unlike the main flash, waves are not parented to the builder.
                GameObject go = LeanPool.Spawn(Skin.EffectPrefab, startPos, Quaternion.Euler(Skin.EffectRotation));
                SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();

                go.transform.localScale = startSize;
                sprite.color = new Color(1, 1, 1, 0);

                var sequence = DG.Tweening.DOTween.Sequence();
                var fadeInTween = sprite.DOColor(new Color(1, 1, 1, 0.25f), 0.1f).SetEase(Ease.Linear);
                var fadeOutTween = sprite.DOColor(new Color(1, 1, 1, 0f), 0.5f).SetEase(Ease.Linear);

                sequence
                    .Append(fadeInTween)
                    .Append(fadeOutTween)
                    .OnComplete(() =>
                    {
                        LeanPool.Despawn(go, 0f);
                    })
                    .Play();

                go.transform.DOScale(endSize, 0.6f).SetEase(Ease.InSine);

                // Waves start 0.17 s apart; each grows to 1.5× over 0.6 s while it fades.
                yield return new WaitForSeconds(0.17f);
            }

            yield break;
        }
        #endregion
    }
}
