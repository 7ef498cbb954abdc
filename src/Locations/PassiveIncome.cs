/*
 * Runs a building's repeating passive coin income as cycles from CoinsWaitingStartTime to
 * CoinsWaitingEndTime, with a Clock ticked in Update counting down the seconds left. When the
 * clock expires, the coins are either paid out at once in a PassiveIncomeEvent (auto-collect) or
 * added to CoinsPool until PickCoins pays them out, and a new cycle starts. SetProgress restores
 * saved state and sets Loaded. After that, CheckIncomeProgress matches the cycle to the current
 * UTC time on enable, regained focus, resume and overdue auto-collect, and credits the cycles that
 * ended in between. Upgrade events pause the clock or start a fresh cycle. Cycle length and coins
 * per cycle come from per-building formulas, divided or multiplied by modifier values read for a
 * given moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gamelogic.Extensions;
using Locations;
using UnityEngine;
using Utils;
using Events;
using Enums;

namespace Locations
{
    /// <summary>
    /// Пассивный доход
    /// </summary>
    [RequireComponent(typeof (UserBuilding))]
    public class PassiveIncome : BuildingComponent
    {
        /// <summary>
        /// Three-state cache: 0 means not read yet, 1 means true and -1 means false, so the
        /// building parameters are looked up only once.
        /// </summary>
        private int _autoCollect;
        private Formula _passiveCoins;
        private Formula _passiveTime;
        /// <summary>
        /// 24 hours in seconds (86400). This is the most elapsed time that AutoCollectCalc will
        /// credit in one pass.
        /// </summary>
        private const float MaxIncomeTime = 24 * 60 * 60;

        public bool AutoCollect
        {
            get
            {
                if (_autoCollect == 0)
                {
                    var autoCollect = PersistentSingleton<DataShareSystem>.Instance.BuidingParameters
                        .GetByName(Building.Name)
                        .AutoCollect;
                    _autoCollect = autoCollect ? 1 : -1;
                }

                return _autoCollect > 0;
            }
        }

        public bool AutoCollectWithMods
        {
            // True when the building's own parameter allows auto-collect or when
            // Mods.GetAutoCollectModifier returns true for this building. Most of the flow uses
            // this combined value.
            get { return AutoCollect || Mods.GetAutoCollectModifier(Building); }
        }

        public Formula PassiveCoins
        {
            get
            {
                // Read on first access from the parameters stored under Building.Name, then cached
                // for later calls.
                if (_passiveCoins == null)
                {
                    _passiveCoins = PersistentSingleton<DataShareSystem>.Instance.BuidingParameters
                        .GetByName(Building.Name)
                        .PassiveCoins;
                }

                return _passiveCoins;
            }
        }

        public Formula PassiveTime
        {
            get
            {
                if (_passiveTime == null)
                {
                    _passiveTime = PersistentSingleton<DataShareSystem>.Instance.BuidingParameters
                        .GetByName(Building.Name)
                        .PassiveTime;
                }

                return _passiveTime;
            }
        }

        // количество монет для сбора
        public double CoinsPool { get; private set; }
        /// <summary>
        /// начало ожидания очередного дохода
        /// </summary>
        public DateTime CoinsWaitingStartTime { get; private set; }

        /// <summary>
        /// момент готовности очередного дохода
        /// </summary>
        private DateTime CoinsWaitingEndTime { get; set; }

        /// <summary>
        /// Добытых монет в секунду
        /// </summary>
        public double Cps
        {
            get
            {
                // A building at level 0 earns nothing, so the rate is 0 before any division is
                // done.
                if (Building.GetLevel(DateTime.UtcNow) == 0)
                {
                    return 0;
                }

                var coins = GetPassiveCoins(DateTime.UtcNow);
                // The cycle time has a floor of 1 second. For example, 50 coins every 10 s gives
                // 5.
                var time = GetPassiveTime(DateTime.UtcNow, 1);

                return NumberFormat.ClampToMax(coins / time);
            }
        }

        /// <summary>
        /// Сколько секунд осталось до готовности получения дохода
        /// </summary>
        public float TimeLeft
        {
            get
            {
                // There is no clock while coins wait in the pool for manual pickup, or after
                // CheckIncomeProgress has cleared it without starting a new one.
                if (_coinsClock == null)
                {
                    return 0;
                }
                return _coinsClock.Time;
            }
        }

        /// <summary>
        /// Сколько процентов времени прошло с начала ожидания дохода
        /// </summary>
        public float TimeLeftPercent
        {
            get
            {
                var totalTime = CoinsWaitingEndTime - CoinsWaitingStartTime;
                // Gives the share of the current cycle that has passed. For example, a 60 s cycle
                // with 15 s left gives 100 - 25 = 75.
                return 100f - (TimeLeft / (float)totalTime.TotalSeconds)*100;
            }
        }

        /// <summary>
        /// Set while the AutoCollectCalc coroutine runs so that Update does not start a second
        /// calculation over the same period.
        /// </summary>
        public bool CalcAutoCollect { get; private set; }
        private Clock _coinsClock;

        #region regular

        private void Awake()
        {
            CoinsPool = 0;
            CalcAutoCollect = false;
        }

        private void Update()
        {
            if (_coinsClock != null)
            {
                _coinsClock.Update(Time.deltaTime);
            }

            // Catch-up for auto-collecting buildings whose cycle end passed more than a second ago
            // without the clock starting a new cycle.
            if (!CalcAutoCollect && AutoCollectWithMods)
            {
                if ((DateTime.UtcNow - CoinsWaitingEndTime).TotalSeconds > 1)
                {
                    CheckIncomeProgress();
                }
            }
        }

        private void OnEnable()
        {
            // Listeners are added here and removed in OnDisable, so a disabled component ignores
            // upgrade events.
            Events.AddListener<BuildingUpgradeStartEvent>(OnBuildingStart);
            Events.AddListener<BuildingUpgradeCompleteEvent>(OnBuildingComplete);

            // Until SetProgress has set Loaded, the cycle times are still defaults, so no check
            // runs.
            if (Loaded)
            {
                CheckIncomeProgress();
            }
        }

        private void OnDisable()
        {
            Events.RemoveListener<BuildingUpgradeStartEvent>(OnBuildingStart);
            Events.RemoveListener<BuildingUpgradeCompleteEvent>(OnBuildingComplete);
        }

        /// <summary>
        /// The clock only advances by frame time, so time spent unfocused is recovered by
        /// recomputing the cycle from UTC.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus && Loaded)
            {
                CheckIncomeProgress();
            }
        }

        /// <summary>
        /// Same recovery as on focus, for time the application spent paused.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (!paused && Loaded)
            {
                CheckIncomeProgress();
            }
        }

        private void OnBuildingStart(BuildingUpgradeStartEvent e)
        {
            if (Loaded)
            {
                // The countdown stops while this building upgrades. CheckIncomeProgress also
                // returns early for as long as an upgrade is under way.
                if (e.Building == Building && _coinsClock != null)
                {
                    _coinsClock.Pause();
                }
            }
        }

        private void OnBuildingComplete(BuildingUpgradeCompleteEvent e)
        {
            // обработка при загрузке сохранения
            if (Loaded)
            {
                // With an empty pool, the finished upgrade starts a new cycle timed at the new
                // level given by the event.
                if (e.Building == Building && CoinsPool <= 0)
                {
                    CoinsWaitingStartTime = DateTime.UtcNow;
                    var time = GetPassiveTime(e.LevelNew, DateTime.UtcNow);
                    CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(time);
                    StartTimer(time);
                }

                // Waiting coins are paid out at once for auto-collecting buildings. PickCoins
                // itself does nothing while an upgrade is still in progress.
                if (CoinsPool > 0 && AutoCollectWithMods)
                {
                    PickCoins();
                }
            }
        }

        #endregion

        /// <summary>
        /// устанавливает прогресс пассивного дохода для загрузки из сохранения
        /// </summary>
        public void SetProgress(DateTime startTime, double coinsPool)
        {
            // Setting Loaded here is what enables the event handlers and the check in OnEnable.
            // The end time uses the level at the saved start time.
            Loaded = true;
            CoinsPool = coinsPool;
            CoinsWaitingStartTime = startTime;
            CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(GetPassiveTime(CoinsWaitingStartTime));
        }

        /// <summary>
        /// оценивает статус доходности здания
        /// </summary>
        public void CheckIncomeProgress()
        {
            // Any running clock is dropped first. Each branch below either leaves it null or
            // creates a new one through StartTimer.
            _coinsClock = null;

            // In simulate mode no cycle is tracked or timed.
            if (PersistentSingleton<DataShareSystem>.Instance.SimulateMode)
            {
                return;
            }

            var beingUpgraded = Building.UpgradeComponent.IsUpgradingAtTime(DateTime.UtcNow);

            // At level 1, with no upgrade running and a cycle start earlier than the upgrade
            // start, the building was first built after that start. The cycle is therefore moved
            // to begin when construction ended, timed at level 1 with a 1 s floor.
            if (Building.UpgradeComponent.Level == 1 && !Building.UpgradeComponent.UpgradeInProgress && CoinsWaitingStartTime < Building.UpgradeComponent.UpgradeStartDate)
            {
                CoinsWaitingStartTime = Building.UpgradeComponent.UpgradeEndDate;
                CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(GetPassiveTime(1, CoinsWaitingStartTime, 1));
            }

            // Nothing happens if the building is level 0 at the cycle end, if coins are waiting
            // for manual pickup, or while it is upgrading.
            if (Building.GetLevel(CoinsWaitingEndTime) == 0 || (CoinsPool > 0 && !AutoCollectWithMods) || beingUpgraded)
            {
                return;
            }

            // A cycle that starts inside an upgrade is moved to the upgrade end and timed at the
            // level above the one it had at the start.
            var startInUpgrade = Building.UpgradeComponent.IsUpgradingAtTime(CoinsWaitingStartTime);
            if (startInUpgrade)
            {
                // if start in upgrade - wait for up
                var nextLevelTime = GetPassiveTimeOnNextLevel(CoinsWaitingStartTime);
                CoinsWaitingStartTime = Building.UpgradeComponent.UpgradeEndDate;
                CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(nextLevelTime);
            }


            // Если мы еще не достигли начала сбора - запустить таймер
            if (DateTime.UtcNow < CoinsWaitingStartTime)
            {
                // The start lies in the future, for example after being moved to an upgrade end.
                // Any pooled coins are dropped and a full cycle starts now.
                CoinsPool = 0;

                // если прогресс здания был сброшен, то начать отсчет сначала
                CoinsWaitingStartTime = DateTime.UtcNow;
                // The cycle length is for the level the building has right now.
                var time = GetPassiveTime(Building.GetLevel(DateTime.UtcNow), DateTime.UtcNow);
                CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(time);

                StartTimer(time);
            }
            else if (CoinsWaitingEndTime <= DateTime.UtcNow)
            {
                //добыть + сбор
                if (AutoCollectWithMods)
                {
                    // Auto-collect credits every full cycle since the start, up to MaxIncomeTime,
                    // in the coroutine.
                    StartCoroutine(AutoCollectCalc());
                }
                else
                {
                    // Manual collection adds one cycle's coins however many cycles have passed. No
                    // timer is started, so the pool waits for PickCoins.
                    var levelOfCoinCalc = GetLevel(CoinsWaitingEndTime);
                    if (levelOfCoinCalc > 0)
                    {
                        var coinsPerWork = GetPassiveCoins(CoinsWaitingEndTime);
                        CoinsPool += coinsPerWork;
                    }
                }
            }
            else if (!Building.UpgradeComponent.IsUpgradingAtTime(DateTime.UtcNow))
            {
                // The cycle is still running, so the countdown covers only what is left. For
                // example, an end 40 s from now gives a 40 s timer.
                var timeToWait = CoinsWaitingEndTime - DateTime.UtcNow;
                StartTimer((float) timeToWait.TotalSeconds);
            }
        }

        /// <summary>
        /// Adds up the auto-collected coins since CoinsWaitingStartTime and moves the cycle times
        /// forward by the whole cycles it counted. It then raises PassiveIncomePreparedEvent with
        /// the total and restarts the timer for the cycle now under way.
        /// </summary>
        private IEnumerator AutoCollectCalc()
        {
            CalcAutoCollect = true;
            List<UserBuilding> userBuildgins = PersistentSingleton<BuildingsPool>.Instance.GetAllUserBuildgins();

            List<DateTime> breakpoints = new List<DateTime>();

            foreach (UserBuilding userBuilding in userBuildgins)
            {
                // Only Modifier buildings split the period, since their level changes can change
                // this building's rates.
                if (userBuilding.BonusType != BonusType.Modifier)
                {
                    continue;
                }

                int levelAtPast = userBuilding.UpgradeComponent.GetLevel(CoinsWaitingStartTime);
                int levelAtPresent = userBuilding.UpgradeComponent.GetLevel(DateTime.UtcNow);
                // A modifier building whose level differs between the cycle start and now adds its
                // UpgradeEndDate as a split point.
                if (levelAtPast != levelAtPresent)
                {
                    DateTime breakpoint = userBuilding.UpgradeComponent.UpgradeEndDate;
                    breakpoints.Add(breakpoint);
                }

            }

            double sum = 0;
            double total;

            if (breakpoints.Count > 0)
            {
                breakpoints.Sort();
                // The present is added after sorting so that the last segment always reaches now.
                breakpoints.Add(DateTime.UtcNow);
                total = 0;
                foreach (DateTime breakpoint in breakpoints)
                {
                    // Split points before the start are skipped. The start moves forward after
                    // each segment, so the segments come in order.
                    if (breakpoint < CoinsWaitingStartTime)
                    {
                        continue;
                    }

                    double time = (breakpoint - CoinsWaitingStartTime).TotalSeconds;
                    // This is the allowance left under the 24 h cap after the segments counted so
                    // far.
                    double timeLeft = MaxIncomeTime - total;
                    if (time > timeLeft)
                        time = timeLeft;

                    double incomeTime = Building.PassiveComponent.GetPassiveTime(CoinsWaitingStartTime, 1);
                    // The count is rounded up, then reduced by one if the last cycle would end
                    // after now. For example, a 250 s segment with 60 s cycles gives 5, and that
                    // drops to 4 when start + 300 s is still ahead of now.
                    double n = Math.Ceiling(time / incomeTime);
                    if (CoinsWaitingStartTime.AddSeconds(incomeTime * n) > DateTime.UtcNow)
                    {
                        n--;
                    }
                    double coins = Building.PassiveComponent.GetPassiveCoins(CoinsWaitingEndTime);
                    sum += n * coins;

                    double passedTime = incomeTime * n;
                    // The start moves forward by whole cycles only, so a partly finished cycle
                    // carries over into the next segment or into the timer.
                    CoinsWaitingStartTime = CoinsWaitingStartTime.AddSeconds(passedTime);

                    double waitingTime = Building.PassiveComponent.GetPassiveTime(CoinsWaitingStartTime);
                    CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(waitingTime);

                    total += passedTime;

                    // Counting stops at the 24 h cap or once the current cycle ends in the future.
                    if (total >= MaxIncomeTime || CoinsWaitingEndTime > DateTime.UtcNow)
                    {
                        break;
                    }
                }
            }
            else
            {
                // без учета модификаторов
                total = (DateTime.UtcNow - CoinsWaitingStartTime).TotalSeconds;
                // With no split points, the whole period since the start is capped at 24 h.
                if (total > MaxIncomeTime)
                    total = MaxIncomeTime;

                double incomeTime = Building.PassiveComponent.GetPassiveTime(CoinsWaitingStartTime, 1);
                double coins = Building.PassiveComponent.GetPassiveCoins(CoinsWaitingEndTime);
                // Only whole cycles count. For example, 130 s elapsed with 60 s cycles gives 2
                // cycles and uses 120 s, and the other 10 s stays inside the new cycle.
                double x = Math.Floor(total/incomeTime);
                sum = x*coins;

                double passedTime = incomeTime*x;
                CoinsWaitingStartTime = CoinsWaitingStartTime.AddSeconds(passedTime);

                double waitingTime = Building.PassiveComponent.GetPassiveTime(CoinsWaitingStartTime);
                CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(waitingTime);
            }

            // The event is raised one frame later. CalcAutoCollect stays true until the end of the
            // coroutine.
            yield return null;

            sum = NumberFormat.ClampToMax(sum);
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new PassiveIncomePreparedEvent(Building, sum));

            // When the cap was reached, time beyond 24 h is dropped and a fresh cycle starts now.
            if (total >= MaxIncomeTime)
            {
                CoinsWaitingStartTime = DateTime.UtcNow;
                var waitingTime = Building.PassiveComponent.GetPassiveTime(CoinsWaitingStartTime);
                CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(waitingTime);

                // A timer runs only if the building has a level above 0 at the new cycle end.
                if (Building.GetLevel(CoinsWaitingEndTime) > 0)
                {
                    StartTimer(waitingTime);
                }
            }
            else if (GetLevel(CoinsWaitingEndTime) > 0)
            {
                var timeToWait = CoinsWaitingEndTime - DateTime.UtcNow;
                StartTimer((float)timeToWait.TotalSeconds);
            }

            CalcAutoCollect = false;

        }

        /// <summary>
        /// Update ticks only the current _coinsClock, so a clock replaced here stops counting and
        /// never fires.
        /// </summary>
        private void StartTimer(double time)
        {
            _coinsClock = new Clock();
            _coinsClock.Reset((float) time);
            _coinsClock.OnClockExpired += OnCoinsTimerComplete;
            _coinsClock.Unpause();
        }

        private void OnCoinsTimerComplete()
        {
            // Coins are valued at the level and modifiers in force at the cycle end.
            var coins = GetPassiveCoins(CoinsWaitingEndTime);

            bool autoCollectByModifier = Mods.GetAutoCollectModifier(Building);

            if (AutoCollect || autoCollectByModifier)
            {
                // When auto-collect applies, the coins are paid out through the event and the next
                // cycle begins at once.
                PersistentSingleton<EventManager>.Instance.TriggerEvent(
                    new PassiveIncomeEvent(Building, coins, true, false));

                CoinsWaitingStartTime = DateTime.UtcNow;
                var time = GetPassiveTime(CoinsWaitingStartTime);
                CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(time);
                StartTimer(time);
            }
            else
            {
                // With manual collection the coins are pooled and the clock is cleared. No new
                // cycle starts until PickCoins.
                CoinsPool += coins;
                _coinsClock = null;
            }
        }

        public void PickCoins()
        {
            // Nothing is paid out from an empty pool or during an upgrade.
            if ((CoinsPool <= 0) || Building.UpgradeComponent.UpgradeInProgress)
            {
                return;
            }

            PersistentSingleton<EventManager>.Instance.TriggerEvent(
                new PassiveIncomeEvent(Building, NumberFormat.ClampToMax(CoinsPool), false, false));

            CoinsPool = 0;
            CoinsWaitingStartTime = DateTime.UtcNow;
            var time = GetPassiveTime(CoinsWaitingStartTime);
            CoinsWaitingEndTime = CoinsWaitingStartTime.AddSeconds(time);

            StartTimer(time);
        }

        /// <summary>
        /// Доход за один цикл на указанном уровне с учетом модификаторов
        /// </summary>
        public double GetPassiveCoins(int level, DateTime targetTime)
        {
            // Level 0 or below earns nothing, and the formula is never read for it.
            if (level <= 0)
            {
                return 0;
            }

            double coins = PassiveCoins.GetDoubleValue(level);
            var modCoins = Mods.GetModsValueOnBuilding(ModificatorTypes.PassiveCoins, Building, targetTime);
            var modAllCoins = Mods.GetModsValueOnBuilding(ModificatorTypes.AllCoins, Building, targetTime);

            // Using double.MinValue as the floor leaves the true cycle time unrounded, so cycles
            // shorter than a second can be detected.
            var time = GetPassiveTime(level, targetTime, double.MinValue);
            // Sub-second cycles are scaled to coins per second. For example, 10 coins per 0.5 s
            // cycle becomes 20.
            if (time < 1)
            {
                // normalizing value if less than 1 seconds
                coins = 1/time*coins;
            }

            // Modifiers apply only when their product is above 1. For example, 1 and 2 (a doubling
            // on AllCoins) double the coins. A product of 1 or less leaves the base value
            // unchanged.
            if (modCoins*modAllCoins > 1)
            {
                coins = modCoins*(modAllCoins*coins);
            }

            // обрезка до допустимого максимума
            return NumberFormat.ClampToMax(Math.Floor(coins));
        }

        /// <summary>
        /// Uses the building's level at the given time.
        /// </summary>
        public double GetPassiveCoins(DateTime time)
        {
            var level = GetLevel(time);
            return GetPassiveCoins(level, time);
        }

        /// <summary>
        /// Same calculation one level above the level at the given time, for preview or upgrade
        /// timing.
        /// </summary>
        public double GetPassiveCoinsOnNextLevel(DateTime time)
        {
            var level = GetLevel(time) + 1;
            return GetPassiveCoins(level, time);
        }

        /// <summary>
        /// The base cycle time for the level is divided by the IncomeTime modifier. For example, 60
        /// s with a modifier of 2 gives 30 s. The result is never below minValue, which defaults to
        /// 1 s.
        /// </summary>
        public double GetPassiveTime(int level, DateTime time, double minValue = 1)
        {
            var baseTime = PassiveTime.GetDoubleValue(level);
            var mod = Mods.GetModsValueOnBuilding(ModificatorTypes.IncomeTime, Building, time);
            baseTime = baseTime/mod;
            return NumberFormat.ClampToMax(Math.Max(minValue, baseTime));
        }

        public double GetPassiveTime(DateTime time, float minValue = 1)
        {
            var level = GetLevel(time);
            return GetPassiveTime(level, time, minValue);
        }

        /// <summary>
        /// One level above the level at the given time. CheckIncomeProgress uses it for cycles that
        /// start during an upgrade.
        /// </summary>
        public double GetPassiveTimeOnNextLevel(DateTime time, float minValue = 1)
        {
            var level = GetLevel(time) + 1;
            return GetPassiveTime(level, time, minValue);
        }

        /// <summary>
        /// The level comes from the building's upgrade component at that moment.
        /// </summary>
        private int GetLevel(DateTime time)
        {
            return Building.GetLevel(time);
        }
    }
}
