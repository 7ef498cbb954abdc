using Sound;
using Store;
using UnityEngine;
using Utils;

namespace UI.Buttons
{
    /// <summary>
    /// One day of the daily gifts calendar: checked for days already claimed, dimmed for days to
    /// come, and today's, which claims the gift when pressed while it can be claimed.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public class DailyGiftButton : MonoBehaviour
    {
        [Header("Links")]
        public UnityEngine.UI.Text DayText;
        [Tooltip("Glow shown while the gift can be claimed")]
        public GameObject ActiveFrame;
        [Tooltip("Mark of a claimed gift")]
        public GameObject CheckMark;

        [Range(0f, 1f)]
        public float InactiveAlpha = 0.5f;

        private UnityEngine.UI.Button _button;
        private CanvasGroup _canvasGroup;
        private bool _canActivate;

        /// <summary>
        /// Looked up on first use, as the calendar may set a button before it wakes.
        /// </summary>
        private UnityEngine.UI.Button Button
        {
            get
            {
                if (_button == null)
                {
                    _button = GetComponent<UnityEngine.UI.Button>();
                }

                return _button;
            }
        }

        private CanvasGroup CanvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                    if (_canvasGroup == null)
                    {
                        _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }

                return _canvasGroup;
            }
        }

        private void Awake()
        {
            Button.onClick.AddListener(OnClick);
        }

        /// <summary>
        /// Today's gift: highlighted and pressable when it can be claimed, shown plainly while it
        /// waits.
        /// </summary>
        public void SetActive(bool canActivate)
        {
            SetView(canActivate, false, 1f);
        }

        /// <summary>
        /// A day still to come.
        /// </summary>
        public void SetInactive()
        {
            SetView(false, false, InactiveAlpha);
        }

        /// <summary>
        /// A day already claimed.
        /// </summary>
        public void SetChecked()
        {
            SetView(false, true, 1f);
        }

        /// <summary>
        /// Only today's button claims, and only while its gift can be claimed; the service checks
        /// the time online before it gives the gift.
        /// </summary>
        public void OnClick()
        {
            if (!_canActivate)
            {
                return;
            }

            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            PersistentSingleton<DailyGiftsService>.Instance.ActivateTodayGift();
        }

        private void SetView(bool canActivate, bool isChecked, float alpha)
        {
            _canActivate = canActivate;
            Button.interactable = canActivate;
            ActiveFrame.SetActive(canActivate);
            CheckMark.SetActive(isChecked);
            CanvasGroup.alpha = alpha;
        }
    }
}
