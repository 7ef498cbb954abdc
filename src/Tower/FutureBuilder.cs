/*
 * Drives a builder mode in which the moving block shrinks by each miss offset and grows back after
 * a streak of perfect hits. HandleBlock spawns the placed tower block, and GetNextBlockSize
 * computes the next size. AnimateSizeChange tweens the scale and position. When MoveToCenter is
 * set, the block moves to x = z = 0, and TextureHelper redraws textures against the starting block
 * size.
 */
using System;
using DG.Tweening;
using Gamelogic.Extensions;
using Lean;
using UnityEngine;
using Enums;

namespace Tower
{
    public class FutureBuilder : AbstractTowerBuilder
    {
        /// <summary>
        /// World scale of the first moving block, captured right after base Init. It is the
        /// reference size for redrawing textures.
        /// </summary>
        private Vector3 _startBlockSize;

        public bool MoveToCenter = true;
        
        #region Public methods

        public override void Init(Locations.LocationInfo location)
        {
            base.Init(location);
            _startBlockSize = _currentCube.transform.lossyScale;
        }

        protected override void HandleBlock(Enums.HitTypes hitType, Vector3 delta)
        {
            switch (hitType)
            {
                case Enums.HitTypes.Miss:
                    break;
                case Enums.HitTypes.Perfect:
                    var pos = _prevCube.transform.position;
                    // A perfect hit stacks the new block exactly on top of the previous one (half
                    // heights added), ignoring the moving block's offset.
                    pos.y += _prevCube.transform.localScale.y / 2f + _currentCube.transform.localScale.y / 2f;
                    _prevCube = CreateBlock(Skin.GetBlock(Enums.BlockTypes.Tower, _tower.Count),
                        pos,
                        _currentCube.transform.localScale,
                        transform);
                    AdjastTexture(_prevCube);
                    break;
                case Enums.HitTypes.Normal:
                case Enums.HitTypes.Good:
                    _prevCube = CreateBlock(Skin.GetBlock(Enums.BlockTypes.Tower, _tower.Count),
                        _currentCube.transform.position,
                        _currentCube.transform.localScale,
                        transform);
                    AdjastTexture(_prevCube);
                    break;
                default:
                    throw new Exception("Something wrong in HandleBlock");
            }
        }

        public override void ReturnToCheckpoint()
        {
            base.ReturnToCheckpoint();
            if (MoveToCenter)
            {
                // After a checkpoint, the moving block's textures are redrawn from the starting
                // size multiplied by the parent's x scale.
                var scale = _startBlockSize * _currentCube.transform.parent.localScale.x;
                _currentCube.GetComponent<TextureHelper>().DrawBaseTextures(scale); 
            }
        }
        #endregion

        #region Private methods

        protected override GameObject CreateBlock(GameObject prefab, Vector3 pos, Vector3 size, Transform parent = null)
        {
            // Spawns the block from the pool with the prefab's rotation, scales it, and tints
            // every material on every child renderer with the skin color for TowerHeight.
            var block = LeanPool.Spawn(prefab, pos, prefab.transform.rotation);
            if (parent != null)
            {
                block.transform.parent = parent;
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

        protected override GameObject CreateGameBlock(Transform prevBlock, Vector3 size)
        {
            // Returns the old moving block to the pool before spawning the new one at the origin.
            if (_currentCube != null)
                LeanPool.Despawn(_currentCube);
            
            var block = CreateBlock(Skin.GetBlock(Enums.BlockTypes.Game, _tower.Count),
                                    Vector3.zero,
                                    size,
                                    transform);
            AdjastTexture(block);
            return block;
        }

        private void AdjastTexture(GameObject block)
        {
            if (MoveToCenter)
            {
                block.GetComponent<TextureHelper>().DrawBaseTextures(_startBlockSize);
            }
        }

        protected override Vector3 GetNextBlockSize(Vector3 currentBlockSize, Vector3 delta, out bool blockSizeChanged)
        {
            blockSizeChanged = false;
            var newBlockSize = currentBlockSize;

            // A perfect hit keeps the size until _streakCount reaches ExtendBlockAfterStreak.
            // After that, x and z grow by ExtendSize, capped at StartSize. For example, 3.8 plus
            // 0.5 is capped at 4.
            if (_prevHit == Enums.HitTypes.Perfect)
            {
                if (_streakCount < Settings.ExtendBlockAfterStreak)
                    return newBlockSize;
                blockSizeChanged = true;
                newBlockSize += new Vector3(Settings.ExtendSize, 0, Settings.ExtendSize);
                newBlockSize.x = Mathf.Min(Settings.StartSize.x, newBlockSize.x);
                newBlockSize.z = Mathf.Min(Settings.StartSize.z, newBlockSize.z);
                return newBlockSize;
            }

            blockSizeChanged = true;
            // Any other hit shrinks both x and z by the larger axis offset. For example, a 4×4
            // block with delta (0.3, 0, −0.7) becomes 3.3×3.3.
            var d = Mathf.Max(Mathf.Abs(delta.x), Mathf.Abs(delta.z));
            newBlockSize = new Vector3(currentBlockSize.x - d,
                                       currentBlockSize.y,
                                       currentBlockSize.z - d);
            return newBlockSize;
        }

        protected override void AnimateSizeChange(Transform block, Vector3 targetSize, Vector3 deltaPos, out Vector3 targetPos)
        {
            targetPos = block.localPosition;
            if (MoveToCenter)
            {
                targetPos.x = 0;
                targetPos.z = 0;
            }
            else
            {
                // Without centering, the block moves back by half the offset on the first axis
                // whose offset exceeds PerfectDelta, checking x first. For example, delta.x 0.6
                // moves target x by −0.3.
                var dx = Mathf.Abs(deltaPos.x);
                var dz = Mathf.Abs(deltaPos.z);
                if (dx > 0 && dx > Settings.PerfectDelta)
                {
                    targetPos.x -= deltaPos.x / 2;
                }
                else if (dz > 0 && dz > Settings.PerfectDelta)
                {
                    targetPos.z -= deltaPos.z / 2;
                }
            }
            // Scale and position are tweened together over ExtendAnimationTime with the same
            // easing, so they finish at the same moment.
            block.DOScale(targetSize, ExtendAnimationTime)
                 .SetEase(Ease.OutSine);
            block.DOLocalMove(targetPos, ExtendAnimationTime)
                 .SetEase(Ease.OutSine);
        }

        #endregion
    }
}
