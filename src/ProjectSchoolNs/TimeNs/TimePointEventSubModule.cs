/*
 * Fires configured game events at in-game time points, limited by optional year, month and
 * trigger-count filters. OnLoad builds one instance per configured event. RefreshCurMonthEvents
 * runs on every month change and after the archive loads; it drops the previous registrations and
 * registers TriggerTimePoint with the owner for each event still eligible this month. When the
 * owner calls back, matching events have their counts raised and their GameEvent entries invoked,
 * and exhausted events are unregistered. Trigger counts are the only saved state, restored before
 * the first refresh so that spent events are not registered again.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using Fenbemex;
using UnityEngine;

namespace ProjectSchoolNs.TimeNs
{
    public class TimePointEventSubModule : TimeSubModule, IArchiveableModule
    {
        /// <summary>
        ///     timpPointEvent监听的Id
        /// </summary>
        private HashSet<long> listenIds = new HashSet<long>();

        /// <summary>
        ///     timePointEvent的实例字典
        /// </summary>
        private Dictionary<long, TimePointEventInstance> timePointEventInstances =
            new Dictionary<long, TimePointEventInstance>();

        /// <summary>
        ///     当前月时点触发器配置
        /// </summary>
        private TimePointEventSubModuleConfig timePointEventSubModuleConfig;


        /// <summary>
        /// Only builds instances; nothing is registered with the owner until RefreshCurMonthEvents
        /// runs. A duplicate config Id overwrites the earlier instance.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();

            timePointEventSubModuleConfig = GetConfig<TimePointEventSubModuleConfig>();

            //刷新本月监听的时间点
            foreach (var item in timePointEventSubModuleConfig.CustomTimePointEvents)
            {
                timePointEventInstances[item.Id] = new TimePointEventInstance(item);
            }

            Owner.OnMonthChanged.AddListener(OnMonthChanged);
        }

        protected override void OnUnload()
        {
            // Unsubscribes only the month listener.
            Owner.OnMonthChanged.RemoveListener(OnMonthChanged);
            base.OnUnload();
        }

        private void OnMonthChanged(int pre, int cur)
        {
            RefreshCurMonthEvents();
        }

        /// <summary>
        /// A Year or Month of 0 or less matches any year or month, and a TriggerCount of 0 or less
        /// means unlimited. Example: Year 0, Month 2, TriggerCount 1 is registered in month 2 of
        /// every year until its instance has fired once.
        /// </summary>
        private void RefreshCurMonthEvents()
        {
            //移除旧的监听的时间点
            foreach (var id in listenIds)
            {
                if (timePointEventInstances.TryGetValue(id, out var timePointEventInstance))
                {
                    // Unregistered with the same time point it was registered with.
                    Owner.RemoveGameDayTimePointEvent(timePointEventInstance.Config.TimePoint, TriggerTimePoint);
                }
            }

            listenIds.Clear();
            var curYear = Owner.TimePoint.Year;
            var curMonth = Owner.TimePoint.Month;
            //刷新本月监听的时间点
            foreach (var (id, timePointEventInstance) in timePointEventInstances)
            {
                var config = timePointEventInstance.Config;
                if (config.Year <= 0 || config.Year == curYear)
                {
                    if (config.Month <= 0 || config.Month == curMonth)
                    {
                        if (config.TriggerCount <= 0 || timePointEventInstance.TriggerCount < config.TriggerCount)
                        {
                            listenIds.Add(id);
                            Owner.AddGameDayTimePointEvent(config.TimePoint, TriggerTimePoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The owner's argument is compared against every listened event rather than used to look
        /// one up, so each callback checks all events registered for the month.
        /// </summary>
        private void TriggerTimePoint(GameDayTimePoint gameDayTimepoint)
        {
            using (var des = CollectionPool.GetCollectionScope<List<long>>())
            {
                foreach (var id in listenIds)
                {
                    if (!timePointEventInstances.TryGetValue(id, out var config))
                    {
                        //没找到配置,洗掉这个id
                        des.Collection.Add(id);
                        continue;
                    }

                    if (config.IsOver) continue;

                    var timePoint = config.Config.TimePoint;
                    // A Day of 0 or less leaves the day unchecked. Otherwise the day must match
                    // before the rest of the time point is compared.
                    if (timePoint.Day > 0 && timePoint.Day != gameDayTimepoint.Day)
                    {
                        //天不相等
                        continue;
                    }

                    if (timePoint.EqualsIgnoreDay(gameDayTimepoint))
                    {
                        // Counted before the events run, so the count is already raised even if an
                        // event throws.
                        config.TriggerCount++;
                        if (config.IsOver) //触发一次之后超过次数了
                        {
                            // Removal is deferred to the pooled list because listenIds cannot be
                            // changed while it is being enumerated.
                            des.Collection.Add(id); //准备洗掉
                        }

                        var gameEvents = config.Config.GameEvent;
                        if (gameEvents is {Length: > 0})
                        {
                            foreach (var gameEvent in gameEvents)
                            {
                                try
                                {
                                    // Each event is wrapped on its own, so an exception is logged
                                    // and the remaining events still run.
                                    gameEvent?.Invoke();
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }
                            }
                        }
                    }
                }

                //洗掉用过的
                if (des.HasBeenUsed && des.Collection.Count > 0)
                {
                    for (int i = 0, length = des.Collection.Count; i < length; i++)
                    {
                        var id = des.Collection[i];

                        //从GameTime移除监听
                        if (timePointEventInstances.TryGetValue(id, out var x))
                        {
                            Owner.RemoveGameDayTimePointEvent(x.Config.TimePoint, TriggerTimePoint);
                            //从当前监听中移除
                            listenIds.Remove(id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new archive, or one with no saved counts, leaves every event at zero. Otherwise saved
        /// counts are copied onto matching instances, and ids no longer in the config are ignored.
        /// Refreshing last keeps exhausted events from being registered.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
            {
                RefreshCurMonthEvents();
                return;
            }

            var local = archiveContext.GetData<CustomTimePointSubModuleArchiveData>();
            if (local.CustomTimePointEvents == null)
            {
                RefreshCurMonthEvents();
                return;
            }

            //装载已用过的数据
            for (int i = 0; i < local.CustomTimePointEvents.Count; i++)
            {
                var cur = local.CustomTimePointEvents[i];
                if (timePointEventInstances.TryGetValue(cur.Id, out var timePointEventInstance))
                {
                    timePointEventInstance.TriggerCount = cur.TriggerCount;
                }
            }

            RefreshCurMonthEvents();
        }

        /// <summary>
        /// The list is rebuilt on every save. Events never triggered are left out and read back as
        /// a count of 0, because no entry overrides the default.
        /// </summary>
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var local = archiveContext.GetData<CustomTimePointSubModuleArchiveData>();
            local.CustomTimePointEvents = new List<CustomTimePointEvent_PO>();
            //保存已用过的数据
            //增量保存
            foreach (var (id, timePointEventInstance) in timePointEventInstances)
            {
                //没有被触发过，不保存
                if (timePointEventInstance.TriggerCount <= 0)
                {
                    continue;
                }

                local.CustomTimePointEvents.Add(new CustomTimePointEvent_PO
                {
                    Id = id,
                    TriggerCount = timePointEventInstance.TriggerCount
                });
            }
        }

        [Serializable]
        [ArchiveDataIdentity("Time.TimePointEvent")]
        private class CustomTimePointSubModuleArchiveData : ArchiveData
        {
            public List<CustomTimePointEvent_PO> CustomTimePointEvents;
        }


        [Serializable]
        private class CustomTimePointEvent_PO
        {
            public long Id;
            public int TriggerCount;
        }

        /// <summary>
        /// Runtime counterpart of one CustomTimePointEvent, pairing the config with how many times
        /// it has fired.
        /// </summary>
        private class TimePointEventInstance
        {
            /// <summary>
            ///     对应的配置
            /// </summary>
            public CustomTimePointEvent Config { get; }

            /// <summary>
            ///     当前触发的次数【存档数据】
            /// </summary>
            public int TriggerCount;

            /// <summary>
            /// TriggerCount starts at 0. IsOver becomes true once the count reaches a positive
            /// Config.TriggerCount, and never when that limit is 0 or less.
            /// </summary>
            public TimePointEventInstance(CustomTimePointEvent config)
            {
                this.Config = config;
            }

            public long Id => Config.Id;

            /// <summary>
            ///     是否过气了
            /// </summary>
            public bool IsOver => Config.TriggerCount > 0 && TriggerCount >= Config.TriggerCount;
        }
    }
}
