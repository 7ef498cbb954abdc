/*
 * Shows the crowns needed for the next free wonder, without decimals. Fades itself out
 * HideAfterSec after each enable, and the fade tween is killed on disable.
 */
using UI;
using Utils;
using DG.Tweening;
using Enums;
using UnityEngine;

namespace UI.LocationTabs
{
    public class FreeWondersTooltip : MonoBehaviour
    {
        public CanvasGroup TooltipGroup;
        public CurrencyGroup Count;
        public float HideAfterSec;

        private Tween _tween;

        private void OnEnable()
        {
            Count.SetValue(PersistentSingleton<ScoreSystem>.Instance.NextFreeWonderPrestige.ToString("F0"), Currency.Crowns, true);
            _tween = TweenHelper.FadeOut(TooltipGroup, true).SetDelay(HideAfterSec);
        }

        private void OnDisable()
        {
            _tween.Kill();
            StopAllCoroutines();
        }

        private void Start()
        {
            Count.SetValue(PersistentSingleton<ScoreSystem>.Instance.NextFreeWonderPrestige.ToString("F0"), Currency.Crowns, true);
        }
    }
}
