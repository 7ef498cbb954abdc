/*
 * Shows a side panel that sums passive income from PassiveIncomeEvent and slides it in and out
 * with DOTween. A four-state machine drives the flow. NonActive starts a delayed ShowPanel
 * coroutine, Waiting restarts that delay, OnScreen refreshes the shown amount, and Showed drops
 * further income. ShowPanel waits ShowAfter seconds, slides the panel in, holds it and slides it
 * out. Regaining focus or resuming from pause kills any tween and coroutine and puts the panel
 * back in the hidden NonActive state.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using UnityEngine;
using UI.LocationTabs;
using Utils;

namespace UI {
   public class PassiveSidePanel : MonoBehaviour {
      private enum States {
         NonActive,
         Waiting,
         OnScreen,
         Showed
      }

      [Tooltip("Показывать панель через столько секунд после загрузки локации")]
      public float ShowAfter = 0.5f;

      [Tooltip("Убрать панель через столько секунд")]
      public float HideAfter = 4.0f;

      public RectTransform Panel;
      public CurrencyGroup Currency;

      private EventManager _eventManager;

      private double _coins;
      private RectTransform _transform;
      private Coroutine _coroutine;
      private Tween _tween;

      private StateMachine<States> _stateMachine;

      private const float AnimTime = 0.4f;

      private void ResetPanelPosition() {
         // Shifts the panel left by its own width, the same x the hide tween targets, so a later
         // slide-in always starts from the hidden spot.
         _transform.anchoredPosition = new Vector2(-_transform.sizeDelta.x, _transform.anchoredPosition.y);
         _transform.gameObject.SetActive(false);
      }

      private void Awake() {
         _transform = Panel;
         ResetPanelPosition();
         _coins = 0;
         _stateMachine = new StateMachine<States>();
         _stateMachine.AddState(States.NonActive);
         _stateMachine.AddState(States.Waiting);
         _stateMachine.AddState(States.OnScreen);
         _stateMachine.AddState(States.Showed);
         _stateMachine.CurrentState = States.NonActive;
      }

      private void OnApplicationFocus(bool hasFocus) {
         if (!hasFocus) {
            return;
         }

         if (_tween != null && _tween.IsPlaying()) {
            _tween.Kill();
         }

         if (_coroutine != null) {
            StopCoroutine(_coroutine);
            _coroutine = null;
         }

         ResetPanelPosition();
         // These resets and the one in OnApplicationPause are the only transitions out of Showed,
         // so the panel appears at most once between resets.
         _stateMachine.CurrentState = States.NonActive;
      }

      private void OnApplicationPause(bool pauseStatus) {
         if (pauseStatus) {
            return;
         }

         if (_tween != null && _tween.IsPlaying()) {
            _tween.Kill();
         }

         if (_coroutine != null) {
            StopCoroutine(_coroutine);
            _coroutine = null;
         }

         ResetPanelPosition();
         _stateMachine.CurrentState = States.NonActive;
      }

      private void OnEnable() {
         _eventManager = PersistentSingleton<EventManager>.Instance;
         _eventManager.AddListener<PassiveIncomeEvent>(OnPassiveIncome);
      }

      private void OnDisable() {
         _eventManager.RemoveListener<PassiveIncomeEvent>(OnPassiveIncome);
      }

      private void OnPassiveIncome(PassiveIncomeEvent e) {
         // Only income with both AutoCollect and FromPast set is counted; once Showed, events are
         // dropped until a focus or resume reset.
         if (!e.AutoCollect || !e.FromPast || _stateMachine.CurrentState == States.Showed) {
            return;
         }

         _coins += e.Count;

         switch (_stateMachine.CurrentState) {
            case States.NonActive:
               _coroutine = StartCoroutine(ShowPanel());
               break;
               
            // Each event during the delay restarts it, so a burst is summed into one showing: with
            // ShowAfter 0.5, events at 0.0 s and 0.3 s make the panel appear near 0.8 s with both
            // amounts.
            case States.Waiting:
               if (_coroutine != null) {
                  StopCoroutine(_coroutine);
               }
               _coroutine = StartCoroutine(ShowPanel());
               break;
               
            case States.OnScreen:
               Currency.SetValue(NumberFormat.ToFormattedString(_coins), Enums.Currency.Coins);
               break;
         }
      }

      private IEnumerator ShowPanel() {
         _stateMachine.CurrentState = States.Waiting;
         yield return new WaitForSeconds(ShowAfter);
         // If the sum is zero the panel stays hidden and the state remains Waiting, so the next
         // event restarts the wait.
         if (_coins == 0) {
            yield break;
         }

         _transform.gameObject.SetActive(true);
         Currency.SetValue(NumberFormat.ToFormattedString(_coins), Enums.Currency.Coins);

         _tween = _transform.DOAnchorPos(new Vector2(0, _transform.anchoredPosition.y), AnimTime)
                   .SetEase(Ease.OutSine)
                   .OnStart(() => {
                               // Zeroing the sum here and switching to OnScreen makes later events
                               // update the label directly instead of restarting the wait.
                               _coins = 0;
                               _stateMachine.CurrentState = States.OnScreen;
                            });
         // The hold is counted from when the slide-in tween is created, so the 0.4 s animation is
         // part of HideAfter.
         yield return new WaitForSeconds(HideAfter);

         _tween = _transform.DOAnchorPos(new Vector2(-_transform.sizeDelta.x, _transform.anchoredPosition.y), AnimTime)
                   .SetEase(Ease.InSine)
                   .OnComplete(() => {
                                  _stateMachine.CurrentState = States.Showed;
                                  _transform.gameObject.SetActive(false);
                               });
      }
   }
}
