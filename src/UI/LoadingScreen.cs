/*
 * Slides each stick in from a fixed off-screen X back to its authored anchored X, one after
 * another. Awake records the authored positions and moves the sticks out before Start launches the
 * tweens.
 */
using UnityEngine;
using DG.Tweening;

namespace UI
{
    public class LoadingScreen : MonoBehaviour
    {
        private readonly float _outOfScreenX = 875; //With canvas width 1080

        [Space]
        public RectTransform[] Sticks;

        public float StartDelay = 0.3f;
        public float OneStickTime = 1f;
        public float StickDelay = 0.5f;
        public Ease AnimationEase = Ease.OutSine;

        private Vector2[] _startPositions;

        public void Awake()
        {
            _startPositions = new Vector2[Sticks.Length];
            for (int i = 0; i < Sticks.Length; i++)
            {
                _startPositions[i] = Sticks[i].anchoredPosition;
                // Only X is changed, so each stick later slides back along a horizontal line.
                Sticks[i].anchoredPosition = new Vector2(_outOfScreenX, Sticks[i].anchoredPosition.y);
            }
        }

        public void Start()
        {
            StartAnimation();
        }

        public void StartAnimation()
        {
            for (int i = 0; i < Sticks.Length; i++)
            {
                // Stick i starts after StartDelay + i * (OneStickTime + StickDelay). With the
                // defaults that is 0.3, 1.8 and 3.3 s, so each stick waits for the previous one to
                // finish plus 0.5 s.
                Sticks[i].DOAnchorPosX(_startPositions[i].x, OneStickTime).SetEase(AnimationEase)
                    .SetDelay(StartDelay + OneStickTime * i + StickDelay * i);
            }
        }

    }
}
