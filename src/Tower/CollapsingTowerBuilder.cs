/*
 * Runs a physics-based tower mode in which each placed block is spawned as a rigid body slightly
 * above the stack and must land and stay upright, or the game ends. A coroutine started in
 * OnEnable checks the tower every 0.3 s and ends the game if a recent block has vanished or sunk
 * below its expected floor. A Clock that restarts with every new moving block also ends the game
 * if the top block is still unsteady three seconds later. HandleBlock spawns the landed block and
 * clears _prevBlockDropped until that block's GameBlock reports its first collision, and
 * CanDropBlock refuses new drops until then. ShakeTower pins a block deep in the stack and sways
 * it so the upper part rocks.
 */
using System.Collections;
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using Lean;
using UnityEngine;
using Utils;

namespace Tower
{
    public class CollapsingTowerBuilder : AbstractTowerBuilder
    {
        #region Private fields
        
        /// <summary>
        /// GameBlock of the most recently placed tower block, kept so AfterBlockDrop unsubscribes
        /// from the same instance that HandleBlock subscribed to.
        /// </summary>
        private GameBlock _gameBlock;

        /// <summary>
        /// How many top blocks stay loose: ShakeTower makes the block this far below the top
        /// kinematic, and TowerIsFalling only checks the window above it.
        /// </summary>
        private const int FreezeTowerAfter = 15;
        private const float CheckTowerFallingTime = 0.3f;
        
        /// <summary>
        /// Sway tween of the pinned block. It is killed before a new one starts and on game over,
        /// and its OnKill puts the block back at its start point.
        /// </summary>
        private Tween _shakeTween;

        #endregion

        /// <summary>
        /// Height of the gap between the moving block and the stack, so a dropped block falls onto
        /// the one below. AnimateSizeChange subtracts it again.
        /// </summary>
        public float GapY = 0.5f;

        private Coroutine _towerFallingCoroutine;

        /// <summary>
        /// Polls for as long as the object is active, but only while in Play state, so a collapse
        /// in any other state does not trigger GameOver.
        /// </summary>
        private IEnumerator CheckTowerFallingTimer()
        {
            while (gameObject.activeSelf)
            {
                yield return new WaitForSeconds(CheckTowerFallingTime);
                if (_gameSystem.CurrentState == Enums.GameStates.Play)
                {
                    if (TowerIsFalling())
                    {
                        GameOver();
                    }
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _towerFallingCoroutine = StartCoroutine(CheckTowerFallingTimer());
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Stops the poll started by the matching OnEnable, so each enable runs exactly one
            // polling coroutine.
            StopCoroutine(_towerFallingCoroutine);
        }

        /// <summary>
        /// The unstable clock only advances when it is fed frame time here.
        /// </summary>
        private void Update()
        {
            if (_unstableTimer != null)
            {
                _unstableTimer.Update(Time.deltaTime);
            }
        }

        /// <summary>
        /// Detaches the unstable clock so that its expiry cannot call GameOver a second time.
        /// Setting it to null makes the next StartMoving build a fresh clock.
        /// </summary>
        protected override void GameOver()
        {
            base.GameOver();
            _shakeTween.Kill();
            if (_unstableTimer != null)
            {
                _unstableTimer.Pause();
                _unstableTimer.OnClockExpired -= UnstableTimerExpired;
                _unstableTimer = null;
            }
        }

        public override void CancelBlock()
        {
            base.CancelBlock();
            // The pending block may never land, so the flag is reset here to keep CanDropBlock
            // from waiting for an AfterDrop that may not come.
            _prevBlockDropped = true;
        }

        public override void ReturnToCheckpoint()
        {
            base.ReturnToCheckpoint();
            // Same reason as in CancelBlock: the drop gate reopens after jumping back to a
            // checkpoint.
            _prevBlockDropped = true;
        }

        #region Unstable tower stuff 

        /// <summary>
        /// Tilt limit in degrees about x or z. Euler angles run from 0 to 360, so anything inside
        /// the 5..355 band counts as tilted. For example, 3° or 357° is upright, while 20° is
        /// tilted.
        /// </summary>
        private const float StableAngleLimit = 5f;
        /// <summary>
        /// A block at index i is expected to sit above localScale.y × (i − 2). For example, block
        /// 10 with height 1 must stay above y = 8.
        /// </summary>
        private const int FloorOffset = 2;
        private const float UnstableMaxTime = 3f;
        private Clock _unstableTimer; // После этого таймера башня считается неустойчивой, как качели

        private bool TowerIsFalling()
        {
            // Starts at max(1, Count − 16), so index 0 is never checked. For example, Count 30
            // scans indices 14..29, and Count 10 scans 1..9. A block that is missing, inactive or
            // below its floor means the tower is falling.
            for (int i = Mathf.Max(1, _tower.Count - FreezeTowerAfter - 1); i < _tower.Count; i++)
            {
                if (_tower[i] == null || !_tower[i].activeSelf) return true;
                var expectedY = _tower[i].transform.localScale.y
                                * (i - FloorOffset);
                if (_tower[i].transform.localPosition.y < expectedY) return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the floor from the index but the position and rotation from the given transform.
        /// It ignores velocity, unlike GetCheckpointHeight, so a block that is still moving can
        /// pass.
        /// </summary>
        private bool BlockIsStable(int blockHeight, Transform block)
        {
            var expectedY = _tower[blockHeight].transform.localScale.y
                            * (blockHeight - FloorOffset);
            var isTilted = Mathf.Abs(block.transform.rotation.eulerAngles.x) > StableAngleLimit
                                  && Mathf.Abs(block.transform.rotation.eulerAngles.x) < (360 - StableAngleLimit)
                              || Mathf.Abs(block.transform.rotation.eulerAngles.z) > StableAngleLimit
                                  && Mathf.Abs(block.transform.rotation.eulerAngles.z) < (360 - StableAngleLimit);
            return block.transform.localPosition.y > expectedY
                   && !isTilted;
        }

        /// <summary>
        /// Scans downward for the highest block that is still active, above its floor, not falling
        /// fast (|vy| under one block height per second) and not tilted, and returns the count of
        /// blocks up to it. Returns 0 when none qualifies.
        /// </summary>
        public override int GetCheckpointHeight()
        {
            // The loop stops at i = 1, so the base is never a checkpoint. For example, if block 7
            // is the highest block that qualifies, the result is 8.
            for (int i = _tower.Count - 1; i > 0; i--)
            {
                var block = _tower[i];
                if (block == null || !block.activeSelf) continue;
                var expectedY = _tower[i].transform.localScale.y
                                * (i - FloorOffset);
                var vel = block.GetComponent<Rigidbody>().velocity;
                var isTilted = Mathf.Abs(block.transform.rotation.eulerAngles.x) > StableAngleLimit
                                  && Mathf.Abs(block.transform.rotation.eulerAngles.x) < (360 - StableAngleLimit)
                                  || Mathf.Abs(block.transform.rotation.eulerAngles.z) > StableAngleLimit
                                  && Mathf.Abs(block.transform.rotation.eulerAngles.z) < (360 - StableAngleLimit);
                if (block.transform.localPosition.y > expectedY
                    && Mathf.Abs(vel.y) < block.transform.localScale.y
                    && !isTilted)
                {
                    return i + 1;
                }
            }
            return 0;
        }

        #endregion

        #region Block moving and tower shaking

        /// <summary>
        /// After the base places the new moving block, the tower is re-swayed and the instability
        /// clock is reset to three seconds. The clock object is created once and then reused until
        /// game over.
        /// </summary>
        protected override void StartMoving(Vector3 prevCubeTargetPos, Vector3 targetSize)
        {
            base.StartMoving(prevCubeTargetPos, targetSize);
            ShakeTower();
            if (_unstableTimer == null)
            {
                _unstableTimer = new Clock();
                _unstableTimer.OnClockExpired += UnstableTimerExpired;
            }
            _unstableTimer.Reset(UnstableMaxTime);
            _unstableTimer.Unpause();
        }

        /// <summary>
        /// Checks the current top block, _prevCube at index Count − 1, and only ends the game in
        /// Play state.
        /// </summary>
        private void UnstableTimerExpired()
        {
            if (_gameSystem.CurrentState == Enums.GameStates.Play
                && !BlockIsStable(_tower.Count - 1, _prevCube.transform))
            {
                GameOver();
            }
        }
        
        private void ShakeTower()
        {
            if (_shakeTween != null && _shakeTween.IsPlaying())
            {
                _shakeTween.Kill();
            }
            var fixedTowerHeight = _tower.Count - FreezeTowerAfter;
            var floatingTowerHeight = _tower.Count - 10;
            // Once the tower has more than 15 blocks, the block at index Count − 15 becomes
            // kinematic, so physics no longer moves it.
            if (fixedTowerHeight > 0)
            {
                var rb = _tower[fixedTowerHeight].GetComponent<Rigidbody>();
                rb.isKinematic = true;
            }

            if (fixedTowerHeight > 0 && floatingTowerHeight > 0)
            {
                var delta = Vector3.zero;
                // The consecutive differences cancel out, so delta equals the top block's position
                // minus that of block Count − 11. For example, Count 20 gives tower[19] −
                // tower[9].
                for (var i = floatingTowerHeight; i < _tower.Count; i++)
                {
                    var d = _tower[i].transform.localPosition - _tower[i - 1].transform.localPosition;
                    delta += d;
                }
                delta.y = 0f;
                // Only the horizontal part is kept, and a fifth of it becomes the sway amplitude.
                delta /= 5;
                if (floatingTowerHeight <= 5) // нужно, чтобы первые блоки "тряслись" плавно из состояния F = 0
                    delta = Vector3.Lerp(Vector3.zero, delta, ExtendAnimationTime*floatingTowerHeight);
                
                var block = _tower[fixedTowerHeight];
                var startPoint = block.transform.localPosition;
                var endPoint = startPoint + delta;
                endPoint.y = startPoint.y;
                // Goes from startPoint to endPoint in 1 s and back, endlessly (yoyo, −1 loops).
                // When the tween is killed, the block returns to startPoint so it is not left
                // mid-swing.
                _shakeTween = block.GetComponent<Rigidbody>()
                                          .DOLocalPath(new[] {startPoint, endPoint}, 1)
                                          .SetEase(Ease.InOutQuad)
                                          .SetLoops(-1, LoopType.Yoyo)
                                          .OnKill( () => { block.transform.localPosition = startPoint; });
            }
        }
        
        /// <summary>
        /// Starts the block past the previous block's +x side at the stack top plus GapY, then
        /// loops to the mirror point. Time is distance divided by speed, so the speed does not
        /// depend on width. For example, x 0, size 2 and delta 0.5 run from 2.5 to −2.5, which is 5
        /// units and 2 s at speed 2.5.
        /// </summary>
        protected override void StartMovingX(Vector3 prevCubeTargetPos, Vector3 targetSize)
        {
            _isCurrentAxisX = true;
            _currentCube.transform.localPosition = new Vector3(prevCubeTargetPos.x + targetSize.x + Settings.AnimationDelta,
                                                               prevCubeTargetPos.y + _prevCube.transform.localScale.y / 2f + _currentCube.transform.localScale.y / 2f + GapY,
                                                               prevCubeTargetPos.z);
            var point = prevCubeTargetPos.x - targetSize.x - Settings.AnimationDelta;
            var distance = Mathf.Abs(point - _currentCube.transform.localPosition.x);
            var time = distance / GetBlockSpeed();
            _tween = _currentCube.transform.DOLocalMoveX(point, time)
                                 .SetEase(Settings.MovingEaseType)
                                 .SetLoops(-1, LoopType.Yoyo);
        }

        /// <summary>
        /// Same as StartMovingX, but along z.
        /// </summary>
        protected override void StartMovingZ(Vector3 prevCubeTargetPos, Vector3 targetSize)
        {
            _isCurrentAxisX = false;
            _currentCube.transform.localPosition = new Vector3(prevCubeTargetPos.x,
                                                               prevCubeTargetPos.y + _prevCube.transform.localScale.y / 2f + _currentCube.transform.localScale.y / 2f + GapY,
                                                               prevCubeTargetPos.z + targetSize.z + Settings.AnimationDelta);
            var point = prevCubeTargetPos.z - targetSize.z - Settings.AnimationDelta;
            var distance = Mathf.Abs(point - _currentCube.transform.localPosition.z);
            var time = distance / GetBlockSpeed();
            _tween = _currentCube.transform.DOLocalMoveZ(point, time)
                                 .SetEase(Settings.MovingEaseType)
                                 .SetLoops(-1, LoopType.Yoyo);
        }
        #endregion

        #region Place block

        #region Dropping current block

        /// <summary>
        /// False from the moment a tower block is created until its first collision; it starts out
        /// true.
        /// </summary>
        private bool _prevBlockDropped = true;

        protected override bool CanDropBlock()
        {
            // No drop is allowed while the builder's own x scale is below TargetZoom. Otherwise
            // the state must be Play, the last block must have landed, and the top block must be
            // stable.
            if (transform.localScale.x < TargetZoom)
                return false;
            return _gameSystem.CurrentState == Enums.GameStates.Play && _prevBlockDropped 
                    && BlockIsStable(_tower.Count - 1, _prevCube.transform);
        }
        
        private void AfterBlockDrop()
        {
            _prevBlockDropped = true;
            // Unsubscribes so that a pooled block, when reused, does not call back into this
            // builder again.
            _gameBlock.AfterDrop -= AfterBlockDrop;
        }
        
        #endregion

        #region Handling hit

        protected override void HandleBlock(Enums.HitTypes hitType, Vector3 delta)
        {
            switch (hitType)
            {
                case Enums.HitTypes.Miss:
                    break;
                case Enums.HitTypes.Perfect:
                    // On a perfect hit, x and z are snapped to the previous block's while the
                    // moving block's height is kept. A Miss spawns nothing, and an unknown hit
                    // type throws.
                    var prevPos = new Vector3(_prevCube.transform.position.x, _currentCube.transform.position.y, _prevCube.transform.position.z);
                    _prevCube = CreateBlock(Skin.GetBlock(Enums.BlockTypes.Tower, _tower.Count),
                                            prevPos,
                                            _currentCube.transform.localScale,
                                            transform);
                    _prevBlockDropped = false;
                    _gameBlock = _prevCube.GetComponent<GameBlock>();
                    _gameBlock.AfterDrop += AfterBlockDrop;
                    break;
                case Enums.HitTypes.Normal:
                case Enums.HitTypes.Good:
                    _prevCube = CreateBlock(Skin.GetBlock(Enums.BlockTypes.Tower, _tower.Count),
                                            _currentCube.transform.position,
                                            _currentCube.transform.localScale,
                                            transform);
                    _prevBlockDropped = false;
                    _gameBlock = _prevCube.GetComponent<GameBlock>();
                    _gameBlock.AfterDrop += AfterBlockDrop;
                    break;
                default:
                    throw new System.Exception("Something wrong in HandleBlock");
            }
        }

        /// <summary>
        /// Spawns the block from LeanPool with the prefab's rotation, then tints every material on
        /// every child renderer with the skin color for TowerHeight.
        /// </summary>
        protected override GameObject CreateBlock(GameObject prefab, Vector3 pos, Vector3 size, Transform parent = null)
        {
            var block = LeanPool.Spawn(prefab, pos, prefab.transform.rotation);
            if (parent != null)
            {
                block.transform.SetParent(parent);
            }
            block.transform.localScale = size;

            // Красим блок
            var color = Skin.GetColor(TowerHeight);
            var renderers = block.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                foreach (var material in r.materials)
                {
                    material.color = color;
                }
            }
            
            return block;
        }

        protected override GameObject CreateGameBlock(Transform prevCubeTransform, Vector3 size)
        {
            // Returns the previous moving block to the pool first. The new one spawns at the
            // origin, and StartMovingX or StartMovingZ then positions it.
            if (_currentCube != null)
                LeanPool.Despawn(_currentCube);
            var block = CreateBlock(Skin.GetBlock(Enums.BlockTypes.Game, _tower.Count),
                                Vector3.zero,
                                size,
                                transform);
            return block;
        }

        protected override void AnimateSizeChange(Transform prevCubeTransform, Vector3 blockSize, Vector3 deltaPos, out Vector3 targetPos)
        {
            // Blocks keep their size here, so nothing is animated; the block is dropped GapY above
            // its place and lands there, which is where the next block is measured from.
            targetPos = prevCubeTransform.localPosition;
            targetPos.y -= GapY;
        }

        /// <summary>
        /// The size is never changed in this mode, yet the method always reports blockSizeChanged
        /// as true.
        /// </summary>
        protected override Vector3 GetNextBlockSize(Vector3 transformLocalScale, Vector3 delta, out bool blockSizeChanged)
        {
            blockSizeChanged = true;
            return transformLocalScale;
        }
        #endregion

        #endregion

    }
}
