/*
 * Runs the rate dialog built from three canvas groups: a main prompt and success and fail
 * follow-ups. While it exists, building selection in LocationUiSystem is off. The choice buttons
 * swap the prompt for a follow-up, but taps in the first 0.7 s are ignored. RateSuccess clears the
 * save's RateGame flag and opens the store page for the app identifier. RateFail opens a mail link
 * to TargetEmail. Each close fades out and then destroys the screen.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using Saves;
using Tutorials;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace UI {
   public class RateGameScreen : AbstractTutorial {
      public string TargetEmail = "support@gamestudio.example";
      
      public CanvasGroup RatePopup;
      public CanvasGroup RateSuccessPopup;
      public CanvasGroup RateFailPopup;

      private float _startTime;
      private const float DoNotAnyFirstSec = 0.7f;

      private void Awake() {
         ResetScreen(RatePopup);
         ResetScreen(RateSuccessPopup);
         ResetScreen(RateFailPopup);
      }

      protected override void Start() {
         _startTime = Time.time;
         TweenHelper.FadeIn(RatePopup, 0.3f, Ease.InSine);

         // Re-enabled in OnDestroy, so the lock lasts exactly as long as the screen.
         Singleton<LocationTabs.LocationUiSystem>.Instance.AllowSelectBuilding = false;
      }

      protected override void OnDestroy() {
         base.OnDestroy();
         Singleton<LocationTabs.LocationUiSystem>.Instance.AllowSelectBuilding = true;
      }
      
      public void ShowRateSuccess() {
         // Opened at 10.0 s, a tap at 10.5 s is ignored; one at 10.8 s goes through.
         if (Time.time - _startTime <= DoNotAnyFirstSec) {
            return;
         }
         TweenHelper.FadeOut(RatePopup, true, 0.3f, Ease.InSine);
         TweenHelper.FadeIn(RateSuccessPopup, 0.3f, Ease.InSine);
      }

      public void ShowRateFail() {
         if (Time.time - _startTime <= DoNotAnyFirstSec) {
            return;
         }
         TweenHelper.FadeOut(RatePopup, true, 0.3f, Ease.InSine);
         TweenHelper.FadeIn(RateFailPopup, 0.3f, Ease.InSine);
      }

      public void CloseRateSuccess() {
         TweenHelper.FadeOut(RateSuccessPopup, false, 0.3f, Ease.InSine).OnComplete(() => { Destroy(gameObject); });
      }

      public void CloseRateFail() {
         TweenHelper.FadeOut(RateFailPopup, false, 0.3f, Ease.InSine).OnComplete(() => { Destroy(gameObject); });
      }

      public void RateSuccess() {
         // Clearing this flag makes RateGameObserver stop offering the popup.
         PersistentSingleton<SaveSystem>.Instance.GetLastSave().RateGame = false;
         TweenHelper.FadeOut(RateSuccessPopup, false, 0.3f, Ease.InSine).OnComplete(() => { Destroy(gameObject); });
         Debug.Log(string.Format("market://details?id={0}", Application.identifier));
         Application.OpenURL(string.Format("market://details?id={0}", Application.identifier));
      }

      public void RateFail() {
         TweenHelper.FadeOut(RateFailPopup, false, 0.3f, Ease.InSine).OnComplete(() => { Destroy(gameObject); });
         Application.OpenURL(string.Format("mailto:{0}", TargetEmail));
      }
   }
}
