/*
 * Turns each placement result into pooled block objects for a stacking tower. HandleBlock chooses
 * by hit type between a falling piece, a snapped or unsnapped tower piece, or a split into a kept
 * overlap and a falling overhang. It stores the kept piece in _prevCube, which the next placement
 * measures against. Each spawn goes through CreateBlock and LeanPool under this builder, and most
 * then copy tiling from _currentCube. GetNextBlockSize and AnimateSizeChange widen the block after
 * a streak of perfect hits.
 */
using System;

using DG.Tweening;

using Enums;
using Events;

using Lean;

using UnityEngine;

using Utils;

using Random = UnityEngine.Random;

namespace Tower
{
    public class TowerBuilder : AbstractTowerBuilder
    {
        private bool _resetUv;

        protected override void HandleBlock(HitTypes hitType, Vector3 delta)
        {
            switch (hitType)
            {
                // A miss leaves _prevCube as it was, so the next block is still measured against
                // the last tower piece.
                case HitTypes.Miss:
                    var fallBlock = CreateBlock(Skin.GetBlock(BlockTypes.Falling, _tower.Count), _currentCube.transform.position,
                        _currentCube.transform.localScale, transform);
                    AdjastTexture(fallBlock, Vector3.zero, false);
                    break;
                case HitTypes.Perfect:
                    //окончательно выровняем по размерам предыдущего куба, чтобы исключить погрешность
                    var prevPos = _prevCube.transform.position;
                    // Centre Y plus half of each height: the previous cube at y 2 with both
                    // heights 1 gives y 3, while X and Z stay the previous cube's.
                    prevPos.y += _prevCube.transform.localScale.y / 2 + _currentCube.transform.localScale.y / 2;
                    _prevCube = CreateBlock(Skin.GetBlock(BlockTypes.Tower, _tower.Count), prevPos,
                        _currentCube.transform.localScale, transform);
                    AdjastTexture(_prevCube, Vector3.zero, false);
                    break;
                case HitTypes.Good:
                    _prevCube = CreateBlock(Skin.GetBlock(BlockTypes.Tower, _tower.Count), _currentCube.transform.position,
                        _currentCube.transform.localScale, transform);
                    AdjastTexture(_prevCube, Vector3.zero, false);
                    break;
                // The overhang is spawned before _prevCube is replaced, because both calls measure
                // against the old _prevCube.
                case HitTypes.Normal:
                    CreateFallBlock(_prevCube.transform, _currentCube.transform, delta);
                    _prevCube = CreateTowerBlock(_prevCube.transform, _currentCube.transform, delta);
                    break;
                default:
                    throw new Exception("Something wrong in HandleBlock");
            }
        }

        /// <summary>
        /// Parenting comes before scaling, so size is set as local scale under the parent.
        /// </summary>
        protected override GameObject CreateBlock(GameObject prefab, Vector3 pos, Vector3 size, Transform parent = null)
        {
            var block = LeanPool.Spawn(prefab, pos, Quaternion.identity);
            if (parent != null)
            {
                block.transform.parent = parent;
            }

            block.transform.localScale = size;
            return block;
        }
        
        /// <summary>
        /// Does nothing when either tiling component is missing or _currentCube is null.
        /// </summary>
        private void AdjastTexture(GameObject cube, Vector3 textureDelta, bool inverse)
        {
            var cubeTexture = cube.GetComponent<TextureHelper>();
            var cubeTiling = _currentCube == null ? null : _currentCube.GetComponent<AutoTiling.AutoTextureTiling>();
            if (cubeTexture != null && cubeTiling != null)
            {
                cubeTexture.AdjustTextures(cubeTiling, textureDelta, inverse);
            }
        }

        /// <summary>
        /// Keeps the overlap: the size shrinks by the overhang on each axis and the centre shifts
        /// by half of it, so width 4 with delta.x 1 gives width 3, centred 0.5 right of the
        /// previous block's centre.
        /// </summary>
        private GameObject CreateTowerBlock(Transform prevBlock, Transform currentBlock, Vector3 delta)
        {
            var diffX = currentBlock.localScale.x - Mathf.Abs(delta.x);
            var diffZ = currentBlock.localScale.z - Mathf.Abs(delta.z);
            var posX = prevBlock.localPosition.x + (delta.x / 2);
            var posZ = prevBlock.localPosition.z + (delta.z / 2);

            var size = new Vector3(diffX, currentBlock.localScale.y, diffZ);
            var pos = new Vector3(posX, currentBlock.position.y, posZ);
            var block = CreateBlock(Skin.GetBlock(BlockTypes.Tower, _tower.Count), pos, size, transform);
            AdjastTexture(block, delta, false);
            return block;
        }

        /// <summary>
        /// The overhang piece keeps the full width on an axis with zero delta and takes the
        /// overhang otherwise, centred past the previous block's edge: previous x 0, width 4 and
        /// delta.x 1 give width 1 at x 2.5, while delta.x -1 gives x -2.5.
        /// </summary>
        private void CreateFallBlock(Transform prevBlock, Transform currentBlock, Vector3 delta)
        {
            var diffX = Mathf.Abs(delta.x) > 0 ? Mathf.Abs(delta.x) : currentBlock.localScale.x;
            var diffZ = Mathf.Abs(delta.z) > 0 ? Mathf.Abs(delta.z) : currentBlock.localScale.z;
            var posX = prevBlock.localPosition.x;
            var posZ = prevBlock.localPosition.z;
            
            if (delta.x > 0)
            {
                posX += (prevBlock.localScale.x + delta.x) / 2.0f;
            }
            else if (delta.x < 0)
            {
                posX -= (prevBlock.localScale.x - delta.x) / 2.0f;
            }

            if (delta.z > 0)
            {
                posZ += (prevBlock.localScale.z + delta.z) / 2.0f;
            }
            else if (delta.z < 0)
            {
                posZ -= (prevBlock.localScale.z - delta.z) / 2.0f;
            }

            var size = new Vector3(diffX, currentBlock.localScale.y, diffZ);
            var pos = new Vector3(posX, currentBlock.position.y, posZ);
            var block = CreateBlock(Skin.GetBlock(BlockTypes.Falling, _tower.Count), pos, size, transform);
            AdjastTexture(block, delta, true);
        }
        
        /// <summary>
        /// Any existing moving cube goes back to the pool at once, before the new one spawns at the
        /// origin.
        /// </summary>
        protected override GameObject CreateGameBlock(Transform prevBlock, Vector3 size)
        {
            if (_currentCube != null)
            {
                LeanPool.Despawn(_currentCube, 0f);
            }
            var gameBlock = CreateBlock(Skin.GetBlock(BlockTypes.Game, _tower.Count), Vector3.zero, size, transform);
            gameBlock.GetComponent<TextureHelper>().DrawBaseTextures(gameBlock.transform.lossyScale);
            return gameBlock;
        }

        /// <summary>
        /// Only a perfect last hit with the streak at ExtendBlockAfterStreak grows the current
        /// axis, capped at StartSize: x 3, ExtendSize 0.5 and StartSize.x 4 give 3.5. At the cap
        /// blockSizeChanged is still set to true.
        /// </summary>
        protected override Vector3 GetNextBlockSize(Vector3 prevScale, Vector3 delta, out bool blockSizeChanged)
        {
            blockSizeChanged = false;
            var size = prevScale;
            if (_prevHit == HitTypes.Perfect && _streakCount >= Settings.ExtendBlockAfterStreak)
            {
                blockSizeChanged = true;
                if (_isCurrentAxisX)
                {
                    size.x = Mathf.Min(size.x + Settings.ExtendSize, Settings.StartSize.x);
                }
                else
                {
                    size.z = Mathf.Min(size.z + Settings.ExtendSize, Settings.StartSize.z);
                }
            }

            return size;
        }

        /// <summary>
        /// Shifting by half the growth keeps the positive-side edge fixed: scale 3 to 3.5 moves the
        /// centre by -0.25. targetPos is returned before the tweens finish.
        /// </summary>
        protected override void AnimateSizeChange(Transform block, Vector3 targetSize, Vector3 deltaPos, out Vector3 targetPos)
        {
            _resetUv = true;
            var diff = targetSize - block.transform.localScale;
            targetPos = block.localPosition - (diff / 2);
            
            block.DOScale(targetSize, ExtendAnimationTime).SetEase(Ease.OutSine);
            block.DOLocalMove(targetPos, ExtendAnimationTime).SetEase(Ease.OutSine);
        }
    }
}
