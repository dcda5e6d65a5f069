/*
 * Advances a game calendar from unscaled frame time: each clamped frame delta becomes game
 * milliseconds through the current speed and the real-time scale. The module switches between an
 * active day window and a rest period outside it. Each update runs a fixed pipeline: advance the
 * date, shift the previous/current buffers, update sub-modules, check day start, raise
 * calendar-change events, replay tick, second, minute and hour callbacks for every game tick
 * crossed, then check rest transitions. Lock sets gate the pipeline and, when enabled, drive
 * Unity's time scale, and the game date and play time are saved to and restored from archives.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using Fenbemex;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.TimeNs
{
    /// <summary>
    /// OnCreate sets the config, tick size, window and start date, so anything reading those needs
    /// it to have run first.
    /// </summary>
    public class TimeModule : Module<TimeModule>, IArchiveableModule, IUpdatable, IEventSender
    {
        /// <summary>
        /// Archive payload holding the raw tick count of the game date and whether the current game
        /// day had started; OnSaveArchive writes it and OnLoadArchive reads it back.
        /// </summary>
        [Serializable]
        [ArchiveDataIdentity("Time.TimeData")]
        private class TimeModuleArchiveData : ArchiveData
        {
            public long TimeTicks;
            public bool IsGameDayStart;
        }

        #region Fields

        /// <summary>
        /// Game-date ticks per simulation tick: TicksPerMinute divided by GameTickPreMinute, so
        /// with the default 4 a simulation tick is a quarter of a game minute. Every buffer update
        /// divides by it, so it must be set before the first InitGameDateTime.
        /// </summary>
        private long tickPreGameTick;
        private float gameTickDeltaTime;
        /// <summary>
        /// Reused argument objects for the tick being replayed and the tick before it. Old is
        /// copied from cur before cur is overwritten, and second, minute and hour changes are
        /// detected by comparing the two.
        /// </summary>
        private GameUpdateArgs oldUpdateArgs = new GameUpdateArgs();
        private GameUpdateArgs curUpdateArgs = new GameUpdateArgs();

        private TimeModuleConfig timeModuleConfig;

        /// <summary>
        /// Game seconds per real second at speed 1: a one-second frame at speed 1 adds
        /// RealTimeScale * 1000 game milliseconds.
        /// </summary>
        private float realTimeScale;
        /// <summary>
        /// Active day window as seconds of the day; outside it the module rests. Config hours are
        /// multiplied by 3600 and truncated, so (8, 22) becomes (28800, 79200).
        /// </summary>
        private Vector2Int simulationSecondRange;

        private SimulationSpeed restSimulationSpeed;
        private SimulationSpeed simulationSpeed;

        private float gameDeltaTime;
        private GameDateTime gameDateTime;

        /// <summary>
        /// Date before the last advance; CheckRest compares its second of day with the current one
        /// to find a crossing of the will-end threshold. InitGameDateTime sets it equal to the new
        /// date, so a jump itself never counts as a crossing.
        /// </summary>
        private GameDateTime previousGameDateTime;
        private GameTimeSpan gameTimeSpan;

        /// <summary>
        /// Refreshed from currentDataBuffer on every buffer update and exposed as TimePoint; the
        /// Api getters read it.
        /// </summary>
        private GameTimePoint currentFrameTimePoint;

        /// <summary>
        /// Calendar fields of the last two updates; CheckTimeEvents raises an event for each field
        /// that differs between them.
        /// </summary>
        private TimeDataBuffer previousDataBuffer = new TimeDataBuffer();
        private TimeDataBuffer currentDataBuffer = new TimeDataBuffer();

        /// <summary>
        /// Total game ticks and minutes of the last two updates; CheckSimulationTimeEvents replays
        /// every tick after previous, up to and including current.
        /// </summary>
        private SimulationTimeDataBuffer previousSimulationTimeDataBuffer = new SimulationTimeDataBuffer();
        private SimulationTimeDataBuffer currentSimulationTimeDataBuffer = new SimulationTimeDataBuffer();

        /// <summary>
        /// isRest is true outside the day window. breakRest makes SimulationTime use the rest speed
        /// even while the day is active.
        /// </summary>
        private bool isRest;
        private bool breakRest;
        /// <summary>
        /// Lock sets keyed by the caller's object. While the simulation lock is held, OnUpdate
        /// advances nothing. The update lock counts as a pause, so time advances only while
        /// resting. The control lock is only reported through IsTimeControlLock. GameDayStartLock
        /// holds back CheckGameDayStart.
        /// </summary>
        private LogicLock simulationLock = new LogicLock();
        private LogicLock timeControlLock = new LogicLock();
        private LogicLock timeUpdateLock = new LogicLock();
        public LogicLock GameDayStartLock = new LogicLock();
        private bool isGameDayStart;

        /// <summary>
        /// Minute callbacks keyed by day time point. A key with Day 0 fires every day at that time,
        /// on top of any key for the exact day.
        /// </summary>
        private Dictionary<GameDayTimePoint, TimePointTriggerEvent> gameTimePointEvents =
            new Dictionary<GameDayTimePoint, TimePointTriggerEvent>();

        /// <summary>
        /// Listeners replayed per simulation tick and on second, minute and hour changes; being
        /// sets, a listener registered twice is held once.
        /// </summary>
        private HashSet<IGameHourUpdate> gameHourUpdates = new HashSet<IGameHourUpdate>();
        private HashSet<IGameMinuteUpdate> gameMinuteUpdates = new HashSet<IGameMinuteUpdate>();
        private HashSet<IGameSecondUpdate> gameSecondUpdates = new HashSet<IGameSecondUpdate>();
        private HashSet<IGameTickUpdate> gameTickUpdates = new HashSet<IGameTickUpdate>();

        private SubModuleCollection<TimeSubModule, TimeModule> subModuleCollection =
            new SubModuleCollection<TimeSubModule, TimeModule>();

        private TimeTaskSubModule timeTaskSubModule;
        private TimePointEventSubModule timePointEventSubModule;

        /// <summary>
        /// Raised with the previous and current value whenever the matching buffer field differs
        /// between consecutive updates, jumps included. A jump over several days therefore fires
        /// OnDayChanged once, with the two end values.
        /// </summary>
        public TimePointEvent OnYearChanged { get; private set; } = new TimePointEvent();
        public TimePointEvent OnMonthChanged { get; private set; } = new TimePointEvent();
        public TimePointEvent OnDayChanged { get; private set; } = new TimePointEvent();
        public TimePointEvent OnHourChanged { get; private set; } = new TimePointEvent();
        public TimePointEvent OnMinuteChanged { get; private set; } = new TimePointEvent();
        public TimePointEvent OnRealTimeSecondChanged { get; private set; } = new TimePointEvent();

        public bool BreakRest
        {
            get { return breakRest; }
            // Setting true unregisters and then registers this module as a save locker, so it is
            // held once even if set true repeatedly; setting false releases it.
            set
            {
                breakRest = value;
                if (breakRest)
                {
                    GameControlModule.Instance.UnregisterSaveLocker(this);
                    GameControlModule.Instance.RegisterSaveLocker(this);
                }
                else
                {
                    GameControlModule.Instance.UnregisterSaveLocker(this);
                }
            }
        }

        #endregion

        #region Event

        public event RestEvent OnStartRest;
        public event RestEvent OnEndRest;

        public event GameDayEvent OnGameDayStart;

        public event GameDayEvent OnGameDayEnd;

        public event GameDayEvent OnGameDayWillEnd;

        public event Action<SimulationSpeed> OnSimulationSpeedChanged;

        public event Action OnTimeInited;

        public event Action<bool> OnTimeLockChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gives the base module both sub-modules, in the order InitSubModules added them.
        /// </summary>
        protected override IReadOnlyList<ISubModule> readOnlySubModules => subModuleCollection;

        public TimeTaskSubModule TaskSubModule => timeTaskSubModule;

        public TimePointEventSubModule TimePointEventSubModule => timePointEventSubModule;

        public float RealTimeScale => realTimeScale;

        public float GameDeltaTime => gameDeltaTime;

        public GameDateTime GameDateTime => gameDateTime;

        public GameTimeSpan GameTimeSpan => gameTimeSpan;

        public Vector2Int SimulationSecondRange => simulationSecondRange;

        public GameTimePoint TimePoint => currentFrameTimePoint;

        public int RealTimeSecond => currentDataBuffer.RealTimeSecond;

        public bool IsSimulationTime => !simulationLock.IsLocked;

        /// <summary>
        /// Covers the update and simulation locks only; the control lock is not part of it.
        /// </summary>
        public bool IsTimeLock => timeUpdateLock.IsLocked || simulationLock.IsLocked;

        public bool IsTimeControlLock => timeControlLock.IsLocked;

        public bool IsRest => isRest;

        public bool IsGameDayStart => isGameDayStart;

        public bool IsRestOrPause => isRest || IsTimePause;

        /// <summary>
        /// Counts as paused under either of those locks, or when the speed's value is zero or
        /// below.
        /// </summary>
        public bool IsTimePause => IsTimeLock || simulationSpeed.GetSpeed() <= 0;

        public SimulationSpeed SimulationSpeed => simulationSpeed;

        #endregion

        #region Module Update

        /// <summary>
        /// Order matters here: sub-modules exist before the first update iterates them, the config
        /// is read before the tick size is derived from it, and the tick size is set before
        /// InitGameDateTime divides by it.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            InitSubModules();

            simulationSpeed = new SimulationSpeed(SimulationSpeedType.NoSpeed);

            timeModuleConfig = GetConfig<TimeModuleConfig>();

            realTimeScale = timeModuleConfig.RealTimeScale;
            restSimulationSpeed = timeModuleConfig.RestSimulationSpeed;

            simulationSecondRange = new Vector2Int(
                (int)(timeModuleConfig.SimulationDayRange.x * 60 * 60),
                (int)(timeModuleConfig.SimulationDayRange.y * 60 * 60)
            );

            InitGameDateStandard();
            // Starting in rest lets the immediate update in InitGameDateTime decide the state. The
            // start date is midnight of year 1 plus the window start rounded to whole hours, so x
            // = 8.5 lands at 9:00 (32400 ≥ 30600) and rest ends at once, while x = 8.4 lands at
            // 8:00 (28800 < 30240) and stays in rest.
            isRest = true;
            InitGameDateTime(
                new GameDateTime(1, 1, 1).AddHours(Mathf.RoundToInt(timeModuleConfig.SimulationDayRange.x)));
            // Goes through the full setter so the Unity time scale and OnSimulationSpeedChanged
            // follow the stopped speed.
            SetSimulationSpeed(SimulationSpeedType.NoSpeed);
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            // Day start and OnTimeInited wait until an archive has loaded; OnUnload removes this
            // handler again.
            GameLoadingManager.Instance.OnArchiveLoaded += Instance_OnArchiveLoaded;
        }

        /// <summary>
        /// Each step has its own guard, so an exception during day start still lets OnTimeInited
        /// fire.
        /// </summary>
        private void Instance_OnArchiveLoaded()
        {

            try
            {
                CheckGameDayStart();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                OnTimeInited?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

        }

        /// <summary>
        /// Must run after the config is read. MinuteDeltaTime is split over the same number of
        /// ticks to give gameTickDeltaTime.
        /// </summary>
        private void InitGameDateStandard()
        {
            tickPreGameTick = GameDateStandard.Instance.TicksPerMinute / timeModuleConfig.GameTickPreMinute;
            gameTickDeltaTime = timeModuleConfig.MinuteDeltaTime / timeModuleConfig.GameTickPreMinute;
        }

        protected override void OnUnload()
        {
            // Puts Unity's time scale back to 1 only when this module was the one setting it.
            if (timeModuleConfig.SyncTimeScale)
            {
                UnityEngine.Time.timeScale = 1;
            }

            GameLoadingManager.Instance.OnArchiveLoaded -= Instance_OnArchiveLoaded;

            base.OnUnload();
        }

        /// <summary>
        /// Places the date with previous equal to it, so no threshold crossing is seen from the old
        /// date. With updateTime false, refreshing the buffers and raising events is left to the
        /// caller, as the jumps and archive loading do.
        /// </summary>
        private void InitGameDateTime(GameDateTime newGameDateTime, bool updateTime = true)
        {
            previousGameDateTime = newGameDateTime;
            gameTimeSpan = new GameTimeSpan(newGameDateTime.Ticks);
            gameDateTime = newGameDateTime;

            if (updateTime)
            {
                // A zero delta without simulation refreshes the buffers and runs the day, calendar
                // and rest checks, but replays no tick callbacks.
                UpdateTimeImmediately(0, false);
            }
        }

        private void InitSubModules()
        {
            subModuleCollection.SetOwner(this);
            subModuleCollection.AddSubModule<TimeTaskSubModule>(timeTaskSubModule = new TimeTaskSubModule());
            subModuleCollection.AddSubModule<TimePointEventSubModule>(
                timePointEventSubModule = new TimePointEventSubModule()
            );
        }

        /// <summary>
        /// Keeps the other settings of the current speed and replaces only its type.
        /// </summary>
        public void SetSimulationSpeed(SimulationSpeedType simulationSpeedType)
        {
            var newSimulationSpeed = simulationSpeed;
            newSimulationSpeed.Type = simulationSpeedType;
            SetSimulationSpeed(newSimulationSpeed);
        }

        /// <summary>
        /// The field is stored before UpdateTimeScale reads it; exceptions from listeners are
        /// logged, not rethrown.
        /// </summary>
        public void SetSimulationSpeed(SimulationSpeed simulationSpeed)
        {
            this.simulationSpeed = simulationSpeed;
            UpdateTimeScale();

            try
            {
                OnSimulationSpeedChanged?.Invoke(simulationSpeed);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void SetSimulationSecondRange(Vector2Int simulationSecondRange)
        {
            this.simulationSecondRange = simulationSecondRange;
        }

        /// <summary>
        /// Every lock change here and below re-derives Unity's time scale and raises
        /// OnTimeLockChanged with IsTimeLock.
        /// </summary>
        public void AddTimeSimulationLocker(object locker)
        {
            simulationLock.Lock(locker);
            UpdateTimeScale();
            try
            {
                OnTimeLockChanged?.Invoke(IsTimeLock);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void RemoveTimeSimulationLocker(object locker)
        {
            simulationLock.Unlock(locker);
            UpdateTimeScale();
            try
            {
                OnTimeLockChanged?.Invoke(IsTimeLock);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Also raises OnTimeLockChanged, although IsTimeLock does not include this lock, so the
        /// reported value may not have changed.
        /// </summary>
        public void AddTimeControlLocker(object locker)
        {
            timeControlLock.Lock(locker);
            UpdateTimeScale();
            try
            {
                OnTimeLockChanged?.Invoke(IsTimeLock);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void RemoveTimeControlLocker(object locker)
        {
            timeControlLock.Unlock(locker);
            UpdateTimeScale();
            try
            {
                OnTimeLockChanged?.Invoke(IsTimeLock);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void AddTimeUpdateLocker(object locker)
        {
            timeUpdateLock.Lock(locker);
            UpdateTimeScale();

            try
            {
                OnTimeLockChanged?.Invoke(IsTimeLock);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void RemoveTimeUpdateLocker(object locker)
        {
            timeUpdateLock.Unlock(locker);
            UpdateTimeScale();
            try
            {
                OnTimeLockChanged?.Invoke(IsTimeLock);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Registered listeners are called only from CheckSimulationTimeEvents, that is, only on
        /// updates that actually simulate time.
        /// </summary>
        public void RegisterHourUpdate(IGameHourUpdate gameHourUpdate)
        {
            gameHourUpdates.Add(gameHourUpdate);
        }

        public void UnregisterHourUpdate(IGameHourUpdate gameHourUpdate)
        {
            gameHourUpdates.Remove(gameHourUpdate);
        }

        public void RegisterMinuteUpdate(IGameMinuteUpdate gameMinuteUpdate)
        {
            gameMinuteUpdates.Add(gameMinuteUpdate);
        }

        public void UnregisterMinuteUpdate(IGameMinuteUpdate gameMinuteUpdate)
        {
            gameMinuteUpdates.Remove(gameMinuteUpdate);
        }

        public void RegisterSecondUpdate(IGameSecondUpdate gameSecondUpdate)
        {
            gameSecondUpdates.Add(gameSecondUpdate);
        }

        public void UnregisterSecondUpdate(IGameSecondUpdate gameSecondUpdate)
        {
            gameSecondUpdates.Remove(gameSecondUpdate);
        }

        public void RegisterGameTickUpdate(IGameTickUpdate gameTickUpdate)
        {
            gameTickUpdates.Add(gameTickUpdate);
        }

        public void UnregisterGameTickUpdate(IGameTickUpdate gameTickUpdate)
        {
            gameTickUpdates.Remove(gameTickUpdate);
        }

        /// <summary>
        /// Does nothing unless SyncTimeScale is set. The simulation lock takes priority: with it
        /// held Unity runs at scale 1 while OnUpdate keeps game time frozen. The update lock alone
        /// sets scale 0; otherwise the speed's value is used.
        /// </summary>
        private void UpdateTimeScale()
        {
            if (!timeModuleConfig.SyncTimeScale)
            {
                return;
            }

            if (simulationLock.IsLocked)
            {
                UnityEngine.Time.timeScale = 1;
            }
            else if (timeUpdateLock.IsLocked)
            {
                UnityEngine.Time.timeScale = 0;
            }
            else
            {
                UnityEngine.Time.timeScale = simulationSpeed.GetSpeed();
            }
        }

        public void OnUpdate(float a)
        {
            // Zeroed first so readers see 0 on frames where time does not advance.
            gameDeltaTime = 0;
            if (!IsSimulationTime)
            {
                return;
            }

            // While resting, neither the update lock nor a zero speed stops time, because rest
            // advances at the rest speed; only the simulation lock stops it.
            if (IsTimePause && !isRest)
            {
                return;
            }

            // Unscaled time is read because UpdateTimeScale may already have set Unity's scale to
            // the speed, and scaled time would apply the speed twice. Frames over 0.2 s are
            // clamped, so a one-second hitch advances as 0.2 s.
            var dt = UnityEngine.Time.unscaledDeltaTime;

            if (dt > 0.2f)
            {
                dt = 0.2f;
            }

            UpdateTimeImmediately(dt, true);
        }

        /// <summary>
        /// Buffers shift before anything compares them, and sub-modules see the new date. Day start
        /// is checked before rest, so a day whose rest just ended starts on a later update. Rest is
        /// checked last, against the new second of day.
        /// </summary>
        private void UpdateTimeImmediately(float dt, bool simulation)
        {
            if (simulation)
            {
                SimulationTime(dt);
            }

            UpdateTimeDataBuffer();
            UpdateSimulationTimeDataBuffer();

            UpdateSubModules();
            CheckGameDayStart();
            CheckTimeEvents();
            if (simulation)
            {
                CheckSimulationTimeEvents();
            }

            CheckRest();
        }

        /// <summary>
        /// Replays each crossed tick in order: previous 100 and current 103 replay 101, 102 and
        /// 103, rebuilding the date from tick * tickPreGameTick each time. After a jump the buffers
        /// already hold the jumped-to tick, so the skipped ticks are not replayed.
        /// </summary>
        private void CheckSimulationTimeEvents()
        {
            if (currentSimulationTimeDataBuffer.TotalGameTick - previousSimulationTimeDataBuffer.TotalGameTick <= 0)
            {
                return;
            }

            for (var gameTick = previousSimulationTimeDataBuffer.TotalGameTick + 1;
                 gameTick <= currentSimulationTimeDataBuffer.TotalGameTick;
                 gameTick++)
            {
                oldUpdateArgs.CopyFrom(curUpdateArgs);
                curUpdateArgs.DateTime = new GameDateTime(gameTick * tickPreGameTick);
                curUpdateArgs.TimePoint = new GameTimePoint(curUpdateArgs.DateTime);
                curUpdateArgs.GameTick = gameTick;

                if (gameTickUpdates.Count > 0)
                {
                    // Loops over a pooled list scope built from the set, released by the using
                    // block, rather than enumerating the set directly. Each handler's exception is
                    // logged so later handlers still run.
                    using (var gameTickUpdateListScope = gameTickUpdates.ToPoolListScope())
                    {
                        for (int i = 0, imax = gameTickUpdateListScope.Collection.Count; i < imax; i++)
                        {
                            var gameTickUpdate = gameTickUpdateListScope.Collection[i];
                            try
                            {
                                gameTickUpdate.OnTickUpdate(curUpdateArgs);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                }

                // Cascade: the minute is checked only when the second changed on this tick, and
                // the hour only when the minute changed.
                if (CheckAndInvokeSimulationSecondChange())
                {
                    if (CheckAndInvokeSimulationMinuteChange())
                    {
                        CheckAndInvokeSimulationHourChange();
                    }
                }
            }
        }

        private bool CheckAndInvokeSimulationHourChange()
        {
            if (curUpdateArgs.TimePoint.Hour == oldUpdateArgs.TimePoint.Hour)
            {
                return false;
            }

            if (gameHourUpdates.Count > 0)
            {
                using (var gameHourUpdateListScope = gameHourUpdates.ToPoolListScope())
                {
                    for (int i = 0, imax = gameHourUpdateListScope.Collection.Count; i < imax; i++)
                    {
                        var gameHourUpdate = gameHourUpdateListScope.Collection[i];
                        try
                        {
                            gameHourUpdate.OnHourUpdate(curUpdateArgs);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns whether the minute changed. After the minute listeners run, it fires the time
        /// point callbacks registered for this minute.
        /// </summary>
        private bool CheckAndInvokeSimulationMinuteChange()
        {
            if (curUpdateArgs.TimePoint.Minute == oldUpdateArgs.TimePoint.Minute)
            {
                return false;
            }

            if (gameMinuteUpdates.Count >= 0)
            {
                using (var gameMinuteUpdateListScope = gameMinuteUpdates.ToPoolListScope())
                {
                    for (int i = 0, imax = gameMinuteUpdateListScope.Collection.Count; i < imax; i++)
                    {
                        var gameMinuteUpdate = gameMinuteUpdateListScope.Collection[i];
                        try
                        {
                            gameMinuteUpdate?.OnMinuteUpdate(curUpdateArgs);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }


            if (gameTimePointEvents.Count <= 0)
            {
                return true;
            }

            TimePointTriggerEvent eventForTime = null;
            var gameDayTimePoint = new GameDayTimePoint(curUpdateArgs.TimePoint);
            // Looks up the exact day first, then the Day 0 key. Combining a null delegate with the
            // every-day one yields the every-day delegate alone.
            if (gameTimePointEvents.TryGetValue(gameDayTimePoint, out var timePointTriggerEvent))
            {
                eventForTime = timePointTriggerEvent;
            }

            gameDayTimePoint.Day = 0;
            if (gameTimePointEvents.TryGetValue(gameDayTimePoint, out var everyDayPointEvent))
            {
                eventForTime += everyDayPointEvent;
            }

            // Day is set back to the real day before invoking, so every-day callbacks also receive
            // the current day.
            gameDayTimePoint.Day = curUpdateArgs.TimePoint.Day;
            try
            {
                eventForTime?.Invoke(gameDayTimePoint);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }


            return true;
        }

        private bool CheckAndInvokeSimulationSecondChange()
        {
            if (curUpdateArgs.TimePoint.Second == oldUpdateArgs.TimePoint.Second)
            {
                return false;
            }

            if (gameSecondUpdates.Count > 0)
            {
                using (var gameSecondUpdateListScope = gameSecondUpdates.ToPoolListScope())
                {
                    for (int i = 0, imax = gameSecondUpdateListScope.Collection.Count; i < imax; i++)
                    {
                        var gameSecondUpdate = gameSecondUpdateListScope.Collection[i];
                        try
                        {
                            gameSecondUpdate?.OnSecondUpdate(curUpdateArgs);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Hands the current date to each sub-module on every pipeline run, including zero-delta
        /// ones from jumps.
        /// </summary>
        private void UpdateSubModules()
        {
            foreach (var timeSubModule in subModuleCollection)
            {
                timeSubModule.Update(gameDateTime);
            }
        }

        private void CheckTimeEvents()
        {
            CheckAndInvokeEvent(previousDataBuffer.Year, currentDataBuffer.Year, OnYearChanged);
            CheckAndInvokeEvent(previousDataBuffer.Month, currentDataBuffer.Month, OnMonthChanged);
            CheckAndInvokeEvent(previousDataBuffer.Day, currentDataBuffer.Day, OnDayChanged);
            CheckAndInvokeEvent(previousDataBuffer.Hour, currentDataBuffer.Hour, OnHourChanged);
            CheckAndInvokeEvent(previousDataBuffer.Minute, currentDataBuffer.Minute, OnMinuteChanged);
            CheckAndInvokeEvent(previousDataBuffer.RealTimeSecond, currentDataBuffer.RealTimeSecond, OnRealTimeSecondChanged);
        }

        /// <summary>
        /// An exception from any handler is logged and does not stop the checks for the remaining
        /// fields.
        /// </summary>
        private static void CheckAndInvokeEvent(int pre, int cur, TimePointEvent timePointEvent)
        {
            try
            {
                if (pre != cur)
                {
                    timePointEvent.Invoke(pre, cur);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Example: dt 0.02 s, GetSpeed() 1, RealTimeScale 60 gives 0.02 * 60 * 1000 = 1200 game
        /// milliseconds this frame. While resting, or while breakRest is set, the rest speed
        /// replaces the chosen speed.
        /// </summary>
        private void SimulationTime(float dt)
        {
            previousGameDateTime = gameDateTime;

            var speed = (isRest || breakRest ? restSimulationSpeed : simulationSpeed).GetSpeed();
            gameDeltaTime = dt * speed;
            var msec = gameDeltaTime * realTimeScale * 1000;
            var newGameDateTime = gameDateTime.AddMilliseconds(msec);
            gameTimeSpan = new GameTimeSpan(newGameDateTime.Ticks);
            gameDateTime = newGameDateTime;
        }

        private void UpdateSimulationTimeDataBuffer()
        {
            previousSimulationTimeDataBuffer.CopyFrom(currentSimulationTimeDataBuffer);
            // Integer division floors, so a partly crossed tick is not counted until it completes.
            currentSimulationTimeDataBuffer.TotalGameTick = gameTimeSpan.Ticks / tickPreGameTick;
            currentSimulationTimeDataBuffer.TotalMinutes = (long)gameTimeSpan.TotalMinutes;
        }

        private void UpdateTimeDataBuffer()
        {
            previousDataBuffer.CopyFrom(currentDataBuffer);
            currentDataBuffer.Year = gameDateTime.Year;
            currentDataBuffer.Month = gameDateTime.Month;
            currentDataBuffer.Day = gameDateTime.Day;
            currentDataBuffer.Hour = gameDateTime.Hour;
            currentDataBuffer.Minute = gameDateTime.Minute;
            currentDataBuffer.Second = gameDateTime.Second;
            currentDataBuffer.SecondOfDay = (int)gameDateTime.TimeOfDay.TotalSeconds;
            // Example: at 10:00 SecondOfDay is 36000, and with scale 60 RealTimeSecond is 600.
            // With 60/60/24 the day has 86400 seconds, so 12:00 gives NormalizedTime 0.5.
            currentDataBuffer.RealTimeSecond = (int)(Math.Floor(currentDataBuffer.SecondOfDay / realTimeScale));
            var secondOfDay = GameDateStandard.Instance.SecondPerMinute
                              * GameDateStandard.Instance.MinutePerHour * GameDateStandard.Instance.HourPerDay;
            currentDataBuffer.NormalizedTime = (float)currentDataBuffer.SecondOfDay / secondOfDay;
            currentDataBuffer.TotalRealTime = (float)(gameTimeSpan.TotalMilliseconds / realTimeScale / 1000);
            currentDataBuffer.UpdateGameTimePoint(ref currentFrameTimePoint);
        }

        /// <summary>
        /// Starts the game day at most once per active period. It needs the module out of rest, the
        /// day not yet started and GameDayStartLock free. A speed other than NoSpeed or Normal is
        /// reset to Normal here.
        /// </summary>
        private void CheckGameDayStart()
        {
            if (isRest)
            {
                return;
            }

            if (isGameDayStart)
            {
                return;
            }

            if (GameDayStartLock.IsLocked)
            {
                return;
            }

            isGameDayStart = true;

            if (simulationSpeed.Type != SimulationSpeedType.NoSpeed
                && simulationSpeed.Type != SimulationSpeedType.Normal)
            {
                SetSimulationSpeed(SimulationSpeedType.Normal);
            }

            try
            {
                OnGameDayStart?.Invoke(currentDataBuffer.Day);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Rest ends once the second of day is in [x, y); an active day ends only when it goes
        /// strictly past y. With (28800, 79200) and the default 300, will-end fires when an update
        /// moves from 78900 or less to above 78900, and the day ends on the first update past
        /// 79200.
        /// </summary>
        private void CheckRest(bool checkLock = true)
        {
            var newSecondOfDay = currentDataBuffer.SecondOfDay;
            if (isRest)
            {
                if (newSecondOfDay >= simulationSecondRange.y)
                {
                    return;
                }
                if (newSecondOfDay < simulationSecondRange.x)
                {
                    return;
                }
                isRest = false;
                try
                {
                    OnEndRest?.Invoke(currentDataBuffer.Day);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else
            {
                // While time is locked, end-of-day checks wait; jumps pass false to skip this
                // wait.
                if (checkLock && IsTimeLock)
                {
                    return;
                }

                if (!isRest)
                {
                    var preSecond = (int)previousGameDateTime.TimeOfDay.TotalSeconds;
                    var checkGameMinute = simulationSecondRange.y -
                                          timeModuleConfig.DayWillEndSecondsBeforeEndSeconds;

                    if (preSecond <= checkGameMinute && newSecondOfDay > checkGameMinute)
                    {
                        try
                        {
                            OnGameDayWillEnd?.Invoke(currentDataBuffer.Day);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    if (newSecondOfDay > simulationSecondRange.y)
                    {
                        try
                        {
                            OnGameDayEnd?.Invoke(currentDataBuffer.Day);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }

                        // Handlers of OnGameDayEnd and OnStartRest still see IsRest false, because
                        // isRest is set only after both have run.
                        isGameDayStart = false;
                        try
                        {
                            OnStartRest?.Invoke(currentDataBuffer.Day);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }

                        isRest = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds to an existing multicast callback for this point, or stores the first one.
        /// </summary>
        public void AddGameDayTimePointEvent(GameDayTimePoint gameTimePoint, TimePointTriggerEvent callback)
        {
            if (gameTimePointEvents.TryGetValue(gameTimePoint, out var timePointTriggerEvent))
            {
                gameTimePointEvents[gameTimePoint] += callback;
            }
            else
            {
                gameTimePointEvents[gameTimePoint] = callback;
            }
        }

        /// <summary>
        /// Removing the last handler drops the key, so the Count check in the minute path stays
        /// cheap; removing from a missing key does nothing.
        /// </summary>
        public void RemoveGameDayTimePointEvent(GameDayTimePoint gameTimePoint, TimePointTriggerEvent callback)
        {
            if (!gameTimePointEvents.TryGetValue(gameTimePoint, out var timePointTriggerEvent))
            {
                return;
            }

            timePointTriggerEvent -= callback;
            gameTimePointEvents[gameTimePoint] = timePointTriggerEvent;
            if (timePointTriggerEvent == null)
            {
                gameTimePointEvents.Remove(gameTimePoint);
            }
        }

        #endregion

        #region Get Time

        /// <summary>
        /// Example: 750 gives h 12.5, so (1, 1); 720 gives h 12, so (1, 0).
        /// </summary>
        static public (int, int) GetDayAndHour(float time)
        {
            var h = time / 60;
            return ((int)(h / 12), Mathf.CeilToInt(h % 12));
        }

        #endregion

        #region Play Count

        /// <summary>
        /// Play time stored at the last load or save, plus wall-clock time since then.
        /// </summary>
        public TimeSpan RunningGameTime => new TimeSpan(playTimeTicks + (System.DateTime.Now.Ticks - runningGameTimeTicks));

        private long playTimeTicks;
        private long runningGameTimeTicks;


        /// <summary>
        /// For an existing archive, restores the flag and date without running the pipeline. The
        /// buffer pair runs three times: the first pass fills current with the loaded date while
        /// previous holds older values, and later passes copy it into previous too. The next update
        /// therefore compares against the loaded state. A new archive keeps the date set in
        /// OnCreate.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            var timeModuleArchiveData = archiveContext.GetData<TimeModuleArchiveData>();
            if (!archiveContext.IsNewArchive)
            {
                isGameDayStart = timeModuleArchiveData.IsGameDayStart;
                InitGameDateTime(new GameDateTime(timeModuleArchiveData.TimeTicks), false);
                UpdateTimeDataBuffer();
                UpdateSimulationTimeDataBuffer();

                UpdateTimeDataBuffer();
                UpdateSimulationTimeDataBuffer();

                UpdateTimeDataBuffer();
                UpdateSimulationTimeDataBuffer();
            }

            var archiveDetailArchiveData = archiveContext.GetData<ArchiveDetailArchiveData>();
            // Restarts the wall-clock count from now, so RunningGameTime excludes time spent
            // before loading.
            runningGameTimeTicks = System.DateTime.Now.Ticks;
            playTimeTicks = archiveDetailArchiveData.PlayTimeTicks;
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var timeModuleArchiveData = archiveContext.GetData<TimeModuleArchiveData>();
            timeModuleArchiveData.TimeTicks = gameDateTime.Ticks;
            timeModuleArchiveData.IsGameDayStart = isGameDayStart;

            var archiveDetailArchiveData = archiveContext.GetData<ArchiveDetailArchiveData>();
            archiveDetailArchiveData.TimeTicks = gameDateTime.Ticks;
            // Adds the wall-clock ticks since the last load or save, then restarts the count so
            // repeated saves do not count the same span twice. Example: loaded with 10 minutes and
            // saved 5 minutes later stores 15 minutes.
            archiveDetailArchiveData.PlayTimeTicks += System.DateTime.Now.Ticks - runningGameTimeTicks;
            runningGameTimeTicks = System.DateTime.Now.Ticks;
            playTimeTicks = archiveDetailArchiveData.PlayTimeTicks;
        }

        #endregion

        #region Api

        /// <summary>
        /// Zero-based, so year 1 of TimePoint reads as 0; Month and Day below follow the same rule.
        /// </summary>
        public int Year => TimePoint.Year - 1;

        public int TotalDay => (int)gameTimeSpan.TotalDays;

        public float TotalHours => (float)gameTimeSpan.TotalHours;

        public int Month => TimePoint.Month - 1;

        public int Day => TimePoint.Day - 1;

        public int YearDay => gameDateTime.DayOfYear - 1;

        /// <summary>
        /// Divides the minute by 59: 10:30 gives 10 + 30/59 ≈ 10.508, and 10:59 gives 11.0.
        /// </summary>
        public float DayHours => TimePoint.Hour + TimePoint.Minute / 59f;

        /// <summary>
        /// totalTime
        /// Unit:Sec
        /// </summary>
        public float totalTime => currentDataBuffer.TotalRealTime;

        /// <summary>
        /// dayTime
        /// Unit:Sec
        /// </summary>
        public int DayTime => currentDataBuffer.RealTimeSecond;

        /// <summary>
        /// Picks the rest speed only from isRest; unlike SimulationTime, it ignores breakRest.
        /// </summary>
        public float timeScale => (isRest ? restSimulationSpeed : simulationSpeed).GetSpeed();

        public float normalizedTime => currentDataBuffer.NormalizedTime;

        private Locker uiPauseLocker = new Locker("UIPause");

        /// <summary>
        /// Uses the update lock, so an active day stops advancing while rest keeps running; with
        /// sync on and no simulation lock, Unity's scale becomes 0.
        /// </summary>
        public void SetUIPause(bool pause)
        {
            if (pause)
            {
                AddTimeUpdateLocker(uiPauseLocker);
            }
            else
            {
                RemoveTimeUpdateLocker(uiPauseLocker);
            }
        }

        private Locker simulationLocker = new Locker("SimulationPause");

        /// <summary>
        /// Uses the simulation lock, which stops all advancing, rest included; with sync on,
        /// Unity's scale becomes 1.
        /// </summary>
        public void SetSimulationPause(bool pause)
        {
            if (pause)
            {
                AddTimeSimulationLocker(simulationLocker);
            }
            else
            {
                RemoveTimeSimulationLocker(simulationLocker);
            }
        }

        public void SetTimeSpeed(int speed)
        {
            SetSimulationSpeed(ProjectSchoolNs.TimeNs.SimulationSpeed.ConvertTo(speed));
        }

        /// <summary>
        /// Converts hours to seconds with truncation, so 7.5 becomes 27000. The rest state changes
        /// only at the next CheckRest.
        /// </summary>
        public void SetSimulationDayRange(Vector2 simulationDayRange)
        {
            SetSimulationSecondRange(new Vector2Int(
                (int)(simulationDayRange.x * 60 * 60),
                (int)(simulationDayRange.y * 60 * 60)
            ));
        }

        /// <summary>
        /// Lands at midnight of the current date plus the given days, plus the window start. If the
        /// day had started it is ended first; the day reported is from currentFrameTimePoint, which
        /// still holds the pre-jump date. The module then enters rest if it was active. The
        /// immediate update that follows ends rest at the window start and raises OnEndRest, and
        /// day start waits for a later pipeline run.
        /// </summary>
        public void JumpTimeByDay(int day = 1)
        {
            var gameDateTime = new GameDateTime(this.gameDateTime.Year, this.gameDateTime.Month, this.gameDateTime.Day);
            gameDateTime = gameDateTime.AddDays(day);
            InitGameDateTime(gameDateTime.AddSeconds(simulationSecondRange.x), false);
            if (isGameDayStart)
            {
                try
                {
                    OnGameDayEnd?.Invoke(currentFrameTimePoint.Day);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                isGameDayStart = false;
            }

            if (!isRest)
            {
                try
                {
                    OnStartRest?.Invoke(currentFrameTimePoint.Day);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                isRest = true;
            }

            UpdateTimeImmediately(0, false);
            // Runs the active-day checks again with locks ignored, so the end of day is not held
            // back by a time lock.
            CheckRest(false);
        }
        
        public void JumpTimeTodayUnscale(float seconds)
        {
            // Converts real seconds to game seconds: 600 * 60 = 36000, which is 10:00.
            seconds *= realTimeScale;
            JumpTimeToday(seconds);
        }

        /// <summary>
        /// Moves within the current day to the given game seconds from midnight and leaves rest and
        /// day changes to CheckRest. With window (28800, 79200), jumping to 36000 while resting
        /// ends rest. Jumping past 79200 while active ends the day, even under a time lock, because
        /// the second CheckRest ignores locks.
        /// </summary>
        public void JumpTimeToday(float seconds)
        {
            var gameDateTime = new GameDateTime(this.gameDateTime.Year, this.gameDateTime.Month, this.gameDateTime.Day);
            InitGameDateTime(gameDateTime.AddSeconds(seconds), false);
            UpdateTimeImmediately(0, false);
            CheckRest(false);
        }

        #endregion
    }

    [CreateAssetMenu(menuName = "DataTable/System/TimeModuleConfig", fileName = "TimeModuleConfig")]
    public class TimeModuleConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// Game seconds per real second at speed 1.
        /// </summary>
        public float RealTimeScale = 60;
        /// <summary>
        /// Day window in hours, x the start and y the end; OnCreate and SetSimulationDayRange
        /// convert it to seconds.
        /// </summary>
        public Vector2 SimulationDayRange;
        public SimulationSpeed RestSimulationSpeed = new SimulationSpeed(20);

        /// <summary>
        /// Game seconds before the window end at which OnGameDayWillEnd fires.
        /// </summary>
        public int DayWillEndSecondsBeforeEndSeconds = 300;

        /// <summary>
        /// When set, the module writes Unity's Time.timeScale on every speed or lock change and
        /// resets it on unload.
        /// </summary>
        public bool SyncTimeScale;
        public GameTimeConfig GameTimeConfig = GameTimeConfig.Default;
        /// <summary>
        /// Simulation ticks per game minute; it is a divisor of TicksPerMinute and of
        /// MinuteDeltaTime, so it must be nonzero.
        /// </summary>
        public int GameTickPreMinute = 4;
            
        public float MinuteDeltaTime = 1f;
    }
}
