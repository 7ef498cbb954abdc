/*
 * Shows the coin amount in the passive-income popup and switches between a normal state and an
 * error state. Each state swaps the image and puts a localized term in the bottom text with its
 * newlines turned to spaces, and the error state also shakes that text. OK starts a check in
 * PassiveCheckService, while Cancel stops the check and closes the popup.
 */
using DG.Tweening;
using Gamelogic.Extensions;
using I2.Loc;
using Locations;
using Utils;
using Sound;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PassiveIncomePopup : Singleton<PassiveIncomePopup>
    {
        [Header("Links")]
        public CurrencyGroup Currency;
        public Image GuyImage;
        public Text BottomText;

        [Header("Sprites")]
        public Sprite GoodGuy;
        public Sprite SadGuy;

        [Header("Terms")]
        [TermsPopup]
        public string NeedInternetTerm;
        [TermsPopup]
        public string InternetErrorTerm;

        private Tween _shakeTween;

        private void Awake()
        {
            instance = this;
        }

        public void SetValue(double value)
        {
            Currency.SetValue(NumberFormat.ToFormattedString(value, '.', 2), Enums.Currency.Coins);
        }

        public void SetNormalView()
        {
            GuyImage.sprite = GoodGuy;
            BottomText.text = ScriptLocalization.Get(NeedInternetTerm).Replace('\n', ' ');
        }

        public void SetErrorView()
        {
            GuyImage.sprite = SadGuy;
            BottomText.text = ScriptLocalization.Get(InternetErrorTerm).Replace('\n', ' ');
            ShakeText();
        }

        /// <summary>
        /// A vertical punch of 10 units for 1 s with 5 vibrations and elasticity 1. A running shake
        /// is killed first, and every end path (complete, step complete, kill) restores startPos,
        /// so repeated shakes don't drift.
        /// </summary>
        private void ShakeText()
        {
            const int shakePower = 10;
            var shakeDirection = new Vector3(0f, shakePower, 0f);
            if (_shakeTween != null && _shakeTween.IsPlaying())
            {
                _shakeTween.Kill(false);
            }
            // Read after the old tween's OnKill has restored the position, so this is the resting
            // position.
            var startPos = BottomText.transform.position;
            _shakeTween = BottomText.transform.DOPunchPosition(shakeDirection, 1, 5, 1).SetEase(Ease.Linear).OnComplete(() =>
            {
                BottomText.transform.position = startPos;
            }).OnStepComplete(() =>
            {
                BottomText.transform.position = startPos;
            }).OnKill(() =>
            {
                BottomText.transform.position = startPos;
            });
        }

        public void OkClick()
        {
            PassiveCheckService.Instance.CheckTime();
        }

        public void CancelClick()
        {
            PassiveCheckService.Instance.CancelCheck();
            PersistentSingleton<MainUiSystem>.Instance.HideCurrentPopup();
        }
    }
}
