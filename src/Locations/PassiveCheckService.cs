/*
 * Holds passive income until it is judged safe to pay: PassiveIncomePreparedEvent arrivals are
 * queued, and LateUpdate starts a check that either re-raises them as PassiveIncomeEvent or drops
 * them. A check pays at once on trusted conditions; otherwise it asks the cloud service for online
 * time, compares the device clock with it and with the latest time income was paid, and then pays,
 * drops, turns auto-collect off, or bans. _waiting keeps one check running at a time, while
 * _wasPaused and _lastCheckTime decide whether the server is needed. CheckTime starts a check that
 * always asks the server, and CancelCheck drops pending income.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Cloud;
using Gamelogic.Extensions;
using Saves;
using UI;
using UnityEngine;
using Utils;

namespace Locations
{
    public class PassiveCheckService : PersistentSingleton<PassiveCheckService>
    {
        /// <summary>
        /// Largest allowed change, in seconds, between the current and stored clock offsets.
        /// </summary>
        private const int DeltaTimeThreshold = 60;
        /// <summary>
        /// Seconds after a check during which the next check is trusted without the server.
        /// </summary>
        private const int CheckTimeThreshold = 180;

        private const int PurchasesThreshold = 3;
        private const int PassiveOffThreshhold = 7;
        private const int AutobanThreshold = 30;


        /// <summary>
        /// Kept so OnDisable removes the listener from the same manager it was added to.
        /// </summary>
        private EventManager _eventManager;

        private List<Events.PassiveIncomePreparedEvent> _preparedEvents;
        private bool _waiting;
        private bool _wasPaused;
        private DateTime _lastCheckTime;

        public override void Awake()
        {
            base.Awake();

            _lastCheckTime = DateTime.MinValue;
            _waiting = false;
            // Starting as paused, with _lastCheckTime at MinValue, makes the first check after
            // launch go to the server unless the player has at least 3 purchases.
            _wasPaused = true;
            _preparedEvents = new List<Events.PassiveIncomePreparedEvent>();
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<Events.PassiveIncomePreparedEvent>(OnPassivePrepared);
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }

            _eventManager.RemoveListener<Events.PassiveIncomePreparedEvent>(OnPassivePrepared);
        }

        /// <summary>
        /// Pausing or losing focus has the next income batch checked against server time, unless
        /// the last check was under 180 s ago.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                _wasPaused = true;
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                _wasPaused = true;
            }
        }

        private void LateUpdate()
        {
            // _waiting stays true for a whole check, so one check runs at a time and events
            // arriving meanwhile join the queue.
            if (_preparedEvents.Count > 0 && !_waiting)
            {
                StartCoroutine(HandleAutocollect(true));
            }
        }

        private void OnPassivePrepared(Events.PassiveIncomePreparedEvent e)
        {
            _preparedEvents.Add(e);
        }

        private IEnumerator HandleAutocollect(bool firstTime)
        {
            _waiting = true;
            yield return null; // wait for event delegates

            var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
            // With auto-collect turned off in the save, every queued event is dropped without any
            // check.
            if (save.AutocollectOff)
            {
                AbortIncome();
                _waiting = false;
                yield break;
            }


            // Before any check, _lastCheckTime is MinValue, so the delta spans centuries and never
            // passes the 180 s test.
            var checkDelta = DateTime.UtcNow - _lastCheckTime;
            var purchaseCount = save.GetPurchasesCount();

            // Income is applied without a server check only on automatic checks, and only if there
            // are at least 3 purchases, the last check was under 180 s ago, or the app was not
            // paused since. For example, a check 100 s after the last one applies at once; a clock
            // set back before the last check is checked.
            var autoApply = firstTime && (purchaseCount >= PurchasesThreshold ||
                                          checkDelta.TotalSeconds >= 0 && checkDelta.TotalSeconds < CheckTimeThreshold || !_wasPaused);
            if (autoApply)
            {
                ApplyIncome();
                _waiting = false;
                _wasPaused = false;
                _lastCheckTime = DateTime.UtcNow;

                yield break;
            }

            // The spinner stays up until the online time request succeeds or fails.
            PersistentSingleton<MainUiSystem>.Instance.ShowSpinner();

            PersistentSingleton<CloudService>.Instance.GetOnlineTime().Then(onlineTime =>
            {
                PersistentSingleton<MainUiSystem>.Instance.HideSpinner();

                var localTime = DateTime.UtcNow;
                // Only the size of the device clock's offset from online time is kept, not its
                // direction.
                var onlineDelta = Math.Abs((onlineTime - localTime).TotalSeconds);
                var lastDelta = ObscuredPrefs.GetDouble(PrefNames.LastTimeDelta, 0d);
                // Income is paid when the offset moved by at most 60 s since it was stored; for
                // example, stored 0 and now 3600 aborts and stores 3600, after which a steady 3600
                // offset passes.
                var deltaChange = Math.Abs(onlineDelta - lastDelta);

                var maxIncomeDate = TimeHelper.GetDate(PrefNames.MaxIncomeDate, DateTime.MinValue);
                // The gap is positive when the device clock is now behind the furthest time income
                // was ever applied. A gap over 7 days turns passive income off, and a gap over 30 days
                // bans the player; both apply only with no purchases.
                var dateGap = maxIncomeDate - localTime;

                if (dateGap.TotalDays > AutobanThreshold && purchaseCount == 0)
                {
                    Debug.LogWarning("Time cheating autoban");
                    AbortIncome();
                    var message = $"Time cheated: {dateGap.TotalDays:F2} days";
                    PersistentSingleton<CloudService>.Instance.BanMe(Enums.BanReason.TimeCheating, message);
                }
                else if (dateGap.TotalDays > PassiveOffThreshhold && purchaseCount == 0)
                {
                    Debug.LogWarning("Time cheating passive off");
                    save.AutocollectOff = true;
                    AbortIncome();
                }
                else if (deltaChange <= DeltaTimeThreshold)
                {
                    ApplyIncome();
                }
                else
                {
                    // An error popup is shown only for checks started through CheckTime.
                    if (!firstTime)
                    {
                        PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.UnknownError);
                    }

                    AbortIncome();
                    // Storing the new offset lets the next check accept a clock that has stayed at
                    // it.
                    ObscuredPrefs.SetDouble(PrefNames.LastTimeDelta, onlineDelta);
                }

                // Reached after every server answer, whatever the outcome, so the next check may
                // run without the server again.
                _wasPaused = false;
                _waiting = false;
                _lastCheckTime = DateTime.UtcNow;

                if (!firstTime)
                {
                    PersistentSingleton<MainUiSystem>.Instance.HideCurrentPopup();
                }
            }).Catch(exception =>
            {
                // On failure, neither _waiting nor the queue is cleared, so LateUpdate starts no
                // new check; the events wait for CheckTime to retry or CancelCheck to drop them.
                PersistentSingleton<MainUiSystem>.Instance.HideSpinner();

                if (firstTime)
                {
                    PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.PassiveIncome, true, null, () =>
                    {
                        // Sums the counts still queued when the popup opens and clamps the total
                        // before showing it.
                        var sum = 0.0;
                        foreach (var passiveIncomePreparedEvent in _preparedEvents)
                        {
                            sum += passiveIncomePreparedEvent.Count;
                        }

                        sum = NumberFormat.ClampToMax(sum);
                        Singleton<PassiveIncomePopup>.Instance.SetValue(sum);
                        Singleton<PassiveIncomePopup>.Instance.SetNormalView();
                    });
                    PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
                }
                else
                {
                    Singleton<PassiveIncomePopup>.Instance.SetErrorView();
                }
            });
        }

        /// <summary>
        /// Raises one PassiveIncomeEvent per queued event, then empties the queue.
        /// </summary>
        private void ApplyIncome()
        {
            foreach (var ev in _preparedEvents)
            {
                PersistentSingleton<EventManager>.Instance.TriggerEvent(
                    new Events.PassiveIncomeEvent(ev.Building, ev.Count, true, true));
            }

            _preparedEvents.Clear();

            var now = DateTime.UtcNow;

            // The stored date only ever moves forward, so it keeps the latest time income was
            // paid, which the date gap check compares against.
            var lastMax = TimeHelper.GetDate(PrefNames.MaxIncomeDate, DateTime.MinValue);
            if (now > lastMax)
            {
                TimeHelper.SetDate(PrefNames.MaxIncomeDate, now);
            }
        }

        private void AbortIncome()
        {
            _preparedEvents.Clear();
        }

        /// <summary>
        /// Passes false, so the check never pays at once and always asks the server, with error
        /// popups enabled.
        /// </summary>
        public void CheckTime()
        {
            StartCoroutine(HandleAutocollect(false));
        }

        /// <summary>
        /// Also clears _waiting, so a check stuck after a failed request no longer blocks
        /// LateUpdate.
        /// </summary>
        public void CancelCheck()
        {
            AbortIncome();
            _waiting = false;
        }
    }
}
