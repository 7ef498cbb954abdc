/*
 * Drives the tower camera from game events. While play is on, Update eases the camera each frame
 * so the block in _activeBlockPos sits at TargetViewportY, with Vector3.zero meaning there is
 * nothing to follow. Hit, cancel and continue events set that target or send the camera back to
 * its start through MoveToY. At game over it saves the camera position, shrinks the builder's
 * tower to fit and pulls the camera back, and a continue restores that position and the scale. The
 * return move, the game-over move and the tower zoom use separate tween fields, so one can be
 * stopped without the others.
 */
using System;

using DG.Tweening;

using Enums;
using Events;

using Gamelogic.Extensions;

using UnityEngine;

using Utils;

namespace Tower
{
    [RequireComponent(typeof(Camera))]
    public class TowerCamera : Singleton<TowerCamera>
    {
        /// <summary>
        /// Viewport height, from 0 at the bottom to 1 at the top, at which Update keeps the active
        /// block.
        /// </summary>
        public float TargetViewportY = 0.3f;
        [Tooltip("Начинаем двигать камеру после этого этажа")]
        public int StartMovingAfterHeight = 4;
        [Tooltip("Время движения камеры на 1 этаж")]
        [HideInInspector]
        public float MoveAnimationTime = 0.5f;
        [Tooltip("Скорость передвижения камеры по вертикали")]
        public float CamSpeedY = 20;
        [Tooltip("Скорость передвижения камеры по горизонтали")]
        public float CamSpeedX = 5;
        [Tooltip("Тип анимации движения камеры")]
        public Ease MoveAnimationType = Ease.OutSine;

        public TowerBackground Background;

        private Camera _camera;
        private Tween _tween;
        private EventManager _eventManager;
        private Tween _moveTween;
        private Tween _zoomTween;
        
        private const float ZoomTime = 1.0f;
        private const Ease ZoomEase = Ease.OutSine;

        private Vector3 _startPos;
        private float _startY = 0;
        private bool _boostSpeed;
        private Vector3 _gameOverPos;
        private Vector3 _activeBlockPos;

        private const float Accuracy = 0.01f;
        
        void Awake()
        {
            _camera = GetComponent<Camera>();
            _startPos = transform.position;
            _startY = transform.position.y;
            _tween = null;
            _activeBlockPos = Vector3.zero;
            _boostSpeed = false;
            if (Background == null)
            {
                Background = GetComponentInChildren<TowerBackground>();
            }
        }

        void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<BlockHitEvent>(OnBlockHit);
            _eventManager.AddListener<BlockCancelEvent>(OnBlockCancel);
            _eventManager.AddListener<GameOverEvent>(OnGameOver);
            _eventManager.AddListener<ContinueUsedEvent>(OnContinueUsed);
        }

        void OnDisable()
        {
            _eventManager.RemoveListener<BlockHitEvent>(OnBlockHit);
            _eventManager.RemoveListener<BlockCancelEvent>(OnBlockCancel);
            _eventManager.RemoveListener<GameOverEvent>(OnGameOver);
            _eventManager.RemoveListener<ContinueUsedEvent>(OnContinueUsed);
        }

        void Update()
        {
            if (TowerGameSystem.Instance.CurrentState == GameStates.Play && _activeBlockPos != Vector3.zero)
            {
                var viewportPos = _camera.WorldToViewportPoint(_activeBlockPos);
                // The viewport gap becomes a world move scaled by time: a gap of 0.2 with
                // CamSpeedY 20 at 60 frames per second moves about 0.067 units this frame, so the
                // camera slows as it nears the target.
                var deltaY = viewportPos.y - TargetViewportY;
                // The horizontal target is the start x plus block x minus block z, while Z is
                // pulled back toward the start z.
                var currentX = _startPos.x + _activeBlockPos.x - _activeBlockPos.z;
                var deltaX = currentX - transform.position.x;
                var deltaZ = _startPos.z - transform.position.z;
                
                if (Mathf.Abs(deltaY) > Accuracy)
                {
                    var speedY = Time.deltaTime * CamSpeedY;
                    // After a continue the vertical chase runs three times faster until the gap is
                    // within Accuracy.
                    if (_boostSpeed)
                    {
                        speedY *= 3;
                    }
                    transform.TranslateY(deltaY * speedY);
                }
                else
                {
                    _boostSpeed = false;
                }

                if (Mathf.Abs(deltaX) > Accuracy)
                {
                    var speedX = Time.deltaTime * CamSpeedX;
                    transform.TranslateX(deltaX * speedX);
                }

                if (Mathf.Abs(deltaZ) > Accuracy)
                {
                    var speedZ = Time.deltaTime * CamSpeedY;
                    transform.TranslateZ(deltaZ * speedZ);
                }
            }
        }
        
        /// <summary>
        /// Following starts only above StartMovingAfterHeight and not on a miss; otherwise the
        /// camera tweens back to its start and following stops.
        /// </summary>
        private void OnBlockHit(BlockHitEvent e)
        {
            if (e.TowerHeight > StartMovingAfterHeight && e.HitType != HitTypes.Miss)
            {
                _activeBlockPos = e.BlockPosition;
            }
            else
            {
                MoveToY(_startY);
                _activeBlockPos = Vector3.zero;
            }
        }

        private void OnBlockCancel(BlockCancelEvent e)
        {
            if (e.TowerHeight > StartMovingAfterHeight)
            {
                // Uses the last block's local position, where OnBlockHit uses the position carried
                // by the event.
                _activeBlockPos = e.LastBlock.transform.localPosition;
            }
            else
            {
                MoveToY(_startY);
                _activeBlockPos = Vector3.zero;
            }
        }
        
        private void OnContinueUsed(ContinueUsedEvent e)
        {
            // The game-over pull-back is stopped first, so it cannot keep moving the camera after
            // the jump back.
            if (_moveTween != null)
            {
                _moveTween.Kill();
            }

            if (e.Tower.Count > 0)
            {
                transform.position = _gameOverPos;
                var lastBlock = e.Tower[e.Tower.Count-1];
                _activeBlockPos = lastBlock.transform.localPosition;
                _boostSpeed = true;
            }
            else
            {
                MoveToY(_startY);
                _activeBlockPos = Vector3.zero;
            }
            
            // The builder holds the blocks, as at game over, whether or not any are left.
            var tower = TowerGameSystem.Instance.ActiveBuilder.transform;
            
            // Kill(true) completes the running zoom first, so its OnComplete sets that zoom's
            // final scale before the reset tween starts.
            if (_zoomTween != null && _zoomTween.IsPlaying())
            {
                _zoomTween.Kill(true);
            }
            _zoomTween = tower.DOScale(Vector3.one, 0.5f).SetEase(ZoomEase).OnComplete(() => tower.localScale = Vector3.one);

            Background.ZoomIn(ZoomTime, ZoomEase);
        }

        private void OnGameOver(GameOverEvent e)
        {
            // Saved before the early return, so a continue can restore it for any tower height.
            _gameOverPos = transform.position;
            if (e.Tower.Count < StartMovingAfterHeight)
            {
                return;
            }
            
            //command for zoom out the camera
            var blockCommonHeight = 1.0f;

            // Sums the heights of every block except the first and the last, on top of a base of
            // 1.
            for (var i = 1; i < e.Tower.Count - 1; i++)
            {
                var block = e.Tower[i];
                blockCommonHeight += block.transform.localScale.y;
            }
            
            var correctionFactor = 1.48f;
            var zoom = 1f;

            // Measures the viewport span from the bottom of block 1 to the top of the second-last
            // block, padded by 1.48: a span of 0.9 gives 1.332 and a zoom of about 0.75. The tower
            // shrinks only when the padded span is larger than the screen.
            if (e.Tower.Count > 1)
            {
                var firstBlock = e.Tower[1];
                var lastBlock = e.Tower[e.Tower.Count - 2];
                var pos1 = firstBlock.transform.position - firstBlock.transform.localScale / 2;
                var pos2 = lastBlock.transform.position + lastBlock.transform.localScale / 2;

                var vpPos1 = _camera.WorldToViewportPoint(pos1);
                var vpPos2 = _camera.WorldToViewportPoint(pos2);
                
                var height = (vpPos2.y - vpPos1.y) * correctionFactor;
                zoom = 1 / height;
            }

            if (zoom < 1f)
            {
                var tower = e.TowerGameObject.transform;
                if (_zoomTween != null && _zoomTween.IsPlaying())
                {
                    _zoomTween.Kill(true);
                }

                var targetZoom = new Vector3(zoom, zoom, zoom);
                _zoomTween = tower.DOScale(targetZoom, ZoomTime).SetEase(ZoomEase).OnComplete(() => tower.localScale = targetZoom);
            }
            else
            {
                // 1 / Count is integer division, so this is 2 for any tower of more than one block
                // and 1 for a single block.
                correctionFactor = 1 + (1 - 1 / e.Tower.Count);
            }

            Background.ZoomOut(e.Tower.Count, ZoomTime, ZoomEase);

            // The target height is half the scaled, padded tower height; the camera then backs off
            // along its view axis by that height or by the first block's width, whichever is
            // larger.
            var pos = new Vector3(0, blockCommonHeight * zoom * correctionFactor / 2, 0);
            var offset = -transform.forward;
            //First block can be bigger than ohers, so we take this into account
            var firstBlockSize = e.Tower[0].transform.localScale.x;
            var blockSize = Mathf.Max(blockCommonHeight * zoom, firstBlockSize);
            var targetPos = pos + offset * blockSize;

            //Animate camera transition
            _moveTween = transform.DOMove(targetPos, ZoomTime).SetEase(ZoomEase);
        }

        /// <summary>
        /// Goes back to the start position with only Y replaced, so X and Z also return to their
        /// start values.
        /// </summary>
        private void MoveToY(float posY)
        {
            if (_tween != null && _tween.IsPlaying())
            {
                _tween.Kill();
            }
            var targetPos = _startPos;
            targetPos.y = posY;
            _tween = transform.DOMove(targetPos, MoveAnimationTime).SetEase(MoveAnimationType);
        }
    }
}
