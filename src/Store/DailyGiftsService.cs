/*
 * Tracks the daily gift cycle: the day whose gift comes next, the streak, and the UTC time when
 * the next gift opens. Init restores these from OnlineSaveData. UpdateGiftsStatus, run at Start,
 * decides whether today's gift is already taken, resets the cycle after a missed day, and sends a
 * miss analytics event at most once per day. ActivateTodayGift checks eligibility, then asks
 * CloudService for online time to find no connection or a device clock off by more than the
 * threshold. Only after that does it advance the day and pass the gift to DailyGiftsUiSystem.
 */
using System.Collections;
using Cloud;
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using Gamelogic.Extensions;
using GameAnalyticsSDK;
using Saves;
using UI;
using UnityEngine;
using Utils;
using System;
using RSG;

namespace Store
{
    public class DailyGiftsService : PersistentSingleton<DailyGiftsService>
    {
        public DailyGiftsList GiftsList;

        /// <summary>
        /// CurrentDay is 1-based, so day 1 reads gift element 0. It wraps back to 1 after the last
        /// gift.
        /// </summary>
        public ObscuredInt CurrentDay { get; private set; }
        public ObscuredInt GiftsStreak { get; private set; }

        /// <summary>
        /// This goes negative once the next gift time has passed. CanActivate needs it below one
        /// second.
        /// </summary>
        public TimeSpan TimeToNextGift
        {
            get
            {
                var timeDelta = _nextGiftTime - DateTime.UtcNow;
                return timeDelta;
            }
        }

        public DailyGift CurrentGift
        {
            get
            {
                return GiftsList.Gifts.Array[(int) CurrentDay - 1];
            }
        }

        public ObscuredBool TodayGiftReceived { get; private set; }

        /// <summary>
        /// All four conditions must hold. The internet and cheat flags are only updated by
        /// CheckInternetTime, so before that check they keep the values they were last reset to.
        /// </summary>
        public bool CanActivate
        {
            get
            {
                var canReceive =
                    !TodayGiftReceived
                    && _haveInternet
                    && !_timeCheated
                    && TimeToNextGift.TotalSeconds < 1d;
                return canReceive;
            }
        }

        /// <summary>
        /// LastUseTime returns the same stored value as the next gift time.
        /// </summary>
        public DateTime LastUseTime => _nextGiftTime;
        public bool HaveInternet => _haveInternet;
        public bool TimeCheated => _timeCheated;

        /// <summary>
        /// UTC time from which the next gift can be taken. Taking a gift sets it to
        /// TimeHelper.GetTomorrow(). An unparseable save sets it to DateTime.MinValue, which makes
        /// the gift available and also triggers the missed-day reset.
        /// </summary>
        private DateTime _nextGiftTime;
        private bool _haveInternet;
        private bool _timeCheated;

        private const string GiftsListPath = "DailyGiftsList";
        private readonly DateTime _date1900 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The largest allowed gap, either way, between the device clock and online time before the
        /// clock counts as cheated.
        /// </summary>
        private readonly int _timeThreshold = 65; //Time threshold, in minutes

        public override void Awake()
        {
            base.Awake();
            if (GiftsList == null)
            {
                GiftsList = ResourceLoader.GetData<DailyGiftsList>(GiftsListPath);
            }

            _haveInternet = true;
            _timeCheated = false;
        }

        public void Init(OnlineSaveData saveData)
        {
            CurrentDay = saveData.GiftsReceived;
            GiftsStreak = saveData.GiftsStreak;

            var lastUseString = saveData.GiftLastUseTime;
            if (!DateTime.TryParse(lastUseString, out _nextGiftTime))
            {
                Debug.Log("Can't parse last gift use date: " + lastUseString);
                _nextGiftTime = DateTime.MinValue;
            }
        }

        private void Start()
        {
            UpdateGiftsStatus();
        }

        public void UpdateGiftsStatus()
        {
            // The gift counts as taken while the next gift time is still in the future.
            TodayGiftReceived = (_nextGiftTime - DateTime.UtcNow).TotalSeconds > 0;

            var tomorrow = TimeHelper.GetTomorrow();
            // The cycle restarts at day 1 with streak 0 when tomorrow is more than a day past the
            // next gift time. Example: with next gift time T, a tomorrow of T + 24 h gives
            // TotalDays 1 and no reset, while T + 48 h gives 2 and a reset.
            if ((tomorrow - _nextGiftTime).TotalDays > 1)
            {
                TodayGiftReceived = false;
                CurrentDay = 1;
                GiftsStreak = 0;
                
                // GIFT MISS analytics event 
                var today = TimeHelper.GetToday();
                
                // A missing or unparseable stored miss date becomes DateTime.MinValue, so the miss
                // event is sent.
                var missSaveString = ObscuredPrefs.GetString(PrefNames.LastDailyMiss, String.Empty);
                if (!DateTime.TryParse(missSaveString, out var lastMissDt))
                {
                    lastMissDt = DateTime.MinValue;
                }
                lastMissDt = lastMissDt.ToUniversalTime();

                // The event is sent only when today is later than the stored miss date. Today is
                // then stored in round-trip "O" format, so another call on the same day finds no
                // difference and sends nothing.
                if ((today - lastMissDt).TotalDays > 0)
                {
                    ObscuredPrefs.SetString(PrefNames.LastDailyMiss, today.ToString("O"));
                    GameAnalytics.NewDesignEvent(AnalyticsNames.DailyGiftMiss, 0f);
                }
            }
        }

        public void ActivateTodayGift()
        {
            StartCoroutine(ActivateTodayGiftCoroutine());
        }

        /// <summary>
        /// Apart from the early exit, this coroutine never yields. The real work runs in the
        /// promise callback once CheckInternetTime settles.
        /// </summary>
        IEnumerator ActivateTodayGiftCoroutine()
        {
            var popup = Singleton<DailyGiftsUiSystem>.Instance;
            popup.HideError();
            
            // Resetting the flags makes this first CanActivate check depend only on the received
            // state and the time. The network and clock results come from the fresh check below.
            _haveInternet = true;
            _timeCheated = false;
            if (!CanActivate)
            {
                Debug.LogFormat("Can't activate gift. Internet={2}\nToday received: {0}, Next Gift time: {1}",
                    TodayGiftReceived, TimeToNextGift, _haveInternet);
                yield break;
            }
            
            // The spinner stays up until the online time request settles. Finally hides it on both
            // success and failure.
            PersistentSingleton<MainUiSystem>.Instance.ShowSpinner();
            //Check internet and time cheat and activate gift
            CheckInternetTime()
                .Finally(() =>
                {
                    PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
                    // CanActivate is checked again because CheckInternetTime has now set
                    // _haveInternet and _timeCheated. An error is shown for each failing flag, and
                    // the countdown is refreshed.
                    if (!CanActivate)
                    {
                        Debug.LogFormat("Can't activate gift. Internet={2}\nToday received: {0}, Next Gift time: {1}",
                            TodayGiftReceived, TimeToNextGift, _haveInternet);
                        if (!_haveInternet)
                        {
                            popup.ShowInternetError();
                        }

                        if (_timeCheated)
                        {
                            popup.ShowTimeError();
                        }

                        popup.SetTimeToNextBonus();
                        return;
                    }

                    // The analytics event reports the day number before it is advanced.
                    GameAnalytics.NewDesignEvent(AnalyticsNames.DailyGiftReceive((int) CurrentDay), 1f);

                    TodayGiftReceived = true;
                    _nextGiftTime = TimeHelper.GetTomorrow();
                    // The gift is read before CurrentDay increments, so the box shows the gift for
                    // the day just claimed.
                    var currentGift = CurrentGift;
                    CurrentDay++;
                    GiftsStreak++;

                    // Wraps to day 1 after the last gift. Example: with 7 gifts, claiming day 7
                    // moves CurrentDay to 8 and then back to 1. GiftsStreak keeps counting without
                    // wrapping.
                    if (CurrentDay > GiftsList.Gifts.Length)
                    {
                        CurrentDay = 1;
                    }

                    Singleton<DailyGiftsUiSystem>.Instance.ShowGiftBox(currentGift);
                });
        }


        /// <summary>
        /// Compares CloudService online time with the device UTC clock, and a gap beyond
        /// _timeThreshold sets _timeCheated. A failed request is handled in Catch by setting
        /// _haveInternet to false. Example: online 12:00 with device 13:10 gives -70 minutes, which
        /// is over 65, so the clock is flagged. A device time of 13:05 gives exactly 65, which is
        /// not flagged.
        /// </summary>
        public IPromise<DateTime> CheckInternetTime()
        {
            _timeCheated = false;
            return PersistentSingleton<CloudService>.Instance.GetOnlineTime().Then(onlineTime =>
            {
                _haveInternet = true;

                var curTime = DateTime.UtcNow.ToUniversalTime();
                var minutesDelta = (onlineTime - curTime).TotalMinutes;
                if (Math.Abs(minutesDelta) > _timeThreshold)
                {
                    Debug.LogWarningFormat("Time Cheating detected!");
                    Debug.LogFormat("Time delta: {0}", minutesDelta);
                    _timeCheated = true;
                }
            }).Catch(exception =>
            {
                _haveInternet = false;
            });
        }
    }
}
