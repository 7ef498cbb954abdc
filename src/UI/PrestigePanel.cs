/*
 * Displays a location's crowns as a whole-number label plus a fill bar holding the fractional
 * part, and animates the panel when the value rises. Start loads the last value stored for the
 * location, shows it, then animates up to the score system's current crowns. Popup-hide and
 * coins-changed events trigger the same animation later. StartProgressAnimation builds a DOTween
 * sequence that fills the bar once per whole crown gained and bounces the panel as each circle
 * completes. OnProgressTweenUpdate writes every step back through SavedCrowns.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Utils;

namespace UI {
   public class PrestigePanel : MonoBehaviour {
      [Header("Animation Params")]
      [Tooltip("Если значение престижа изменилось больше чем на это значение, запустить анимацию")]
      public float CrownsDiffDelta = 0.05f;

      [Tooltip("Во сколько раз увеличивается плашка при анимации")]
      [Range(1f, 1.5f)]
      public float BounceSize = 1.1f;

      [Tooltip("Время проигрывания анимации увеличения плашки")]
      [Range(0f, 0.5f)]
      public float BounceAnimationTime = 0.1f;

      [Tooltip("Тип анимации увеличения плашки")]
      public Ease BounceAnimationEase = Ease.InOutBounce;

      [Tooltip("Время, за которое анимация прогресс-бара совершает 1 оборот")]
      [Range(0f, 1f)]
      public float ProgressAnimationTime = 0.5f;

      [Tooltip("Тип анимации прогресс-бара")]
      public Ease ProgressAnimationEase = Ease.OutSine;

      [Header("Links")]
      public Text ProgressValue;
      public ProceduralImage ProgressBar;

      private float _savedCrowns;

      /// <summary>
      /// Each assignment, including every animation frame, writes to ObscuredPrefs under the
      /// current location's key, so _currentLocation must be set first; OnEnable sets it before
      /// Start runs.
      /// </summary>
      public float SavedCrowns { get { return _savedCrowns; } private set {
         _savedCrowns = value;
         ObscuredPrefs.SetFloat(PrefNames.CrownsByLocation(_currentLocation), value);
      } }

      private string _currentLocation;

      private Tween _bounceTween;
      private Sequence _progressTweenSequence;

      private ScoreSystem _score;
      private EventManager _eventManager;

      /// <summary>
      /// Set at the end of Start; until then StartProgressAnimation ignores every request.
      /// </summary>
      private bool _loaded;

      private void OnEnable() {
         _score = PersistentSingleton<ScoreSystem>.Instance;
         _eventManager = PersistentSingleton<EventManager>.Instance;
         _currentLocation = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;

         _eventManager.AddListener<PopupShowEvent>(OnPopupShow);
         _eventManager.AddListener<PopupHideEvent>(OnPopupHide);
         _eventManager.AddListener<CoinsChanged>(OnCurrencyChanged);

      }

      private void OnDisable() {
         // The animations end with the panel; a killed one shows its end value.
         if (_progressTweenSequence != null) {
            _progressTweenSequence.Kill();
         }
         if (_bounceTween != null) {
            _bounceTween.Kill();
         }
         ObscuredPrefs.Save();
         _eventManager.RemoveListener<PopupShowEvent>(OnPopupShow);
         _eventManager.RemoveListener<PopupHideEvent>(OnPopupHide);
         _eventManager.RemoveListener<CoinsChanged>(OnCurrencyChanged);
      }

      private void Start() {
         float saveCrowns = _score.GetCrowns(_currentLocation);
         // The stored value defaults to the current score, so on a first visit the two match and
         // no animation runs.
         SavedCrowns = ObscuredPrefs.GetFloat(PrefNames.CrownsByLocation(_currentLocation), saveCrowns);

         ProgressValue.text = Mathf.FloorToInt(SavedCrowns).ToString();
         // The bar holds only the fractional part: 3.4 crowns gives label 3 and fill 0.4.
         ProgressBar.fillAmount = SavedCrowns - Mathf.Floor(SavedCrowns);
         _loaded = true;
         
         if (NeedAnimation(SavedCrowns, saveCrowns)) {
            StartProgressAnimation(SavedCrowns, saveCrowns);
         }
      }

      private void OnPopupShow(PopupShowEvent e) {
      }

      private void OnPopupHide(PopupHideEvent e) {
         if (_progressTweenSequence != null && _progressTweenSequence.IsPlaying()) {
            return;
         }

         float endValue = _score.GetCrowns(_currentLocation);
         if (NeedAnimation(SavedCrowns, endValue)) {
            StartProgressAnimation(SavedCrowns, endValue);
         }     
      }

      private void OnCurrencyChanged(CoinsChanged e) {
         if (NeedAnimation(SavedCrowns, e.NewCrowns)) {
            // The check compares against the stored value, but the animation starts from the
            // event's PrevCrowns.
            StartProgressAnimation(e.PrevCrowns, e.NewCrowns);
         }
      }

      private bool NeedAnimation(float oldValue, float newValue) {
         float delta = newValue - oldValue;
         int deltaInt = Mathf.FloorToInt(newValue) - Mathf.FloorToInt(oldValue);
         // Only increases qualify: 2.10 to 2.12 is ignored with the default 0.05, while 2.97 to
         // 3.01 animates because the whole part grows.
         return delta >= CrownsDiffDelta || deltaInt > 0;
      }

      private void StartProgressAnimation(float startCrowns, float endCrowns) {
         if (!_loaded) {
            return;
         }
         if (_progressTweenSequence != null && _progressTweenSequence.IsPlaying()) {
            // Kill(true) completes the old sequence first, so its callbacks store its end value
            // before the new sequence begins.
            _progressTweenSequence.Kill(true);
         }

         _progressTweenSequence = DOTween.Sequence();

         float startValue = startCrowns - Mathf.Floor(startCrowns);
         float endValue = endCrowns - Mathf.Floor(endCrowns);
         int deltaInt = Mathf.FloorToInt(endCrowns) - Mathf.FloorToInt(startCrowns);
         if (deltaInt == 0) {
            Tween t = DOTween.To(() => startValue, OnProgressTweenUpdate, endValue, ProgressAnimationTime)
                             .SetEase(ProgressAnimationEase).OnStart(StartBounceAnimation);
            _progressTweenSequence.Append(t);
         }
         else {
            // Time is proportional to what remains of the current circle: start 2.25, end 4.6 and
            // time 0.5 give 0.375 s to fill 0.25 to 1, one 0.5 s circle from the loop, then 0.5 s
            // from 0 to 0.6.
            float firstCircleTime =
               (1 - (startValue - Mathf.Floor(startValue))) * ProgressAnimationTime;
            Tween t0 = DOTween.To(() => startValue, OnProgressTweenUpdate, 1f, firstCircleTime)
                              .SetEase(Ease.InSine).OnComplete(OnFullCircleComplete);
            _progressTweenSequence.Append(t0);
            for (int i = 1; i < deltaInt; i++) {
               Tween t = DOTween.To(() => 0, OnProgressTweenUpdate, 1f, ProgressAnimationTime)
                                .SetEase(Ease.Linear).OnComplete(OnFullCircleComplete);
               _progressTweenSequence.Append(t);
            }
            Tween t2 = DOTween.To(() => 0, OnProgressTweenUpdate, endValue, ProgressAnimationTime)
                              .SetEase(ProgressAnimationEase);
            _progressTweenSequence.Append(t2);
         }

          // OnStart snaps display and storage to the start value; OnKill and OnComplete both leave
          // the end value, so an interrupted sequence still lands on endCrowns.
          _progressTweenSequence.OnStart(() => {
                                 SavedCrowns = startCrowns;
                                 ProgressBar.fillAmount = startValue;
                                 ProgressValue.text = Mathf.FloorToInt(startCrowns).ToString();
                              })
                              .OnKill(() => {
                                 SavedCrowns = endCrowns;
                                 ProgressBar.fillAmount = endValue;
                                 ProgressValue.text = Mathf.FloorToInt(endCrowns).ToString();
                              })
                              .OnComplete(() => {
                                 SavedCrowns = endCrowns;
                                 ProgressBar.fillAmount = endValue;
                                 ProgressValue.text = Mathf.FloorToInt(endCrowns).ToString();
                              });
         _progressTweenSequence.Play();
      }
      
      private void StartBounceAnimation() {
         if (_bounceTween != null && _bounceTween.IsPlaying()) {
            _bounceTween.Kill(true);
         }

         // An earlier bounce is completed first and its OnKill restores the scale before this
         // read, so repeated bounces don't compound the size.
         Vector3 startScale = transform.localScale;
         Vector3 endScale = startScale * BounceSize;
         _bounceTween = transform.DOScale(endScale, BounceAnimationTime).SetEase(BounceAnimationEase)
                                 .SetLoops(2, LoopType.Yoyo)
                                 .OnKill(() => { transform.localScale = startScale; });
      }

      private void OnFullCircleComplete() {
         // Runs right after a value of 1 has carried SavedCrowns to the next whole number, so the
         // label shows that new integer.
         ProgressValue.text = SavedCrowns.ToString("F0");
         StartBounceAnimation();
      }
      
      private void OnProgressTweenUpdate(float value) {
         // Adding the tween value to the whole part makes a value of 1 carry over: 2.9 with value
         // 1 becomes 3.0, and the next circle builds on 3.
         SavedCrowns = Mathf.Floor(SavedCrowns) + value;
         ProgressBar.fillAmount = value;
      }
   }
}
