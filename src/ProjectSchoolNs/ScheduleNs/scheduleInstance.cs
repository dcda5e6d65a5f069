/*
 * Turns a timeline asset into per-tick schedule queries. The constructor snapshots every output
 * track and its clips into TrackInstances, and the evaluation methods then walk those snapshots
 * for a given tick. Clip times in seconds are multiplied by TickMutiple to get ticks, and a track
 * is skipped unless its DayActive flag for TimeModule's current Day is set. ScheduleTrack clips
 * carry behaviour groups that are added to characters, while ScheduleEventTrack clips carry groups
 * and organization events that are invoked. Day is used directly as an index into the seven-entry
 * DayActive array, so Day 0 reads the Day1 flag.
 */
using System;
using System.Collections.Generic;
using CharacterBehaviour;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using Zennerix.ScheduleSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityEngine.Timeline;

namespace ProjectSchoolNs.ScheduleNs
{
    public class ScheduleInstance
    {
        /// <summary>
        /// Ticks per timeline second: a clip spanning 1.5 s to 2.0 s covers ticks 90 up to 120.
        /// </summary>
        public const float TickMutiple = 60;
        public readonly int OutputTrackCount;
        public readonly TimelineAsset TimelineAsset;
        /// <summary>
        /// 一个i<OutPutTrack总数>的集合，储存着单条轨道和它包含的TimelineClip
        /// </summary>
        public readonly List<ScheduleTrackInstance> TrackInstances;
        /// <summary>
        /// A null or destroyed asset gives zero tracks, so every evaluation method then adds or
        /// invokes nothing. Clip lists are copied once here, so clips added to the timeline later
        /// are not seen by this instance.
        /// </summary>
        public ScheduleInstance(TimelineAsset timelineAsset)
        {
            TimelineAsset = timelineAsset;
            OutputTrackCount = TimelineAsset ? TimelineAsset.outputTrackCount : 0;
            TrackInstances = new List<ScheduleTrackInstance>(OutputTrackCount); //以总轨道数创建容器
            for (int i = 0; i < OutputTrackCount; i++)
            {
                var track = TimelineAsset.GetOutputTrack(i);
                TrackInstances.Add(new ScheduleTrackInstance()
                {
                    //对于单条轨道，将TrackAsset赋值为i轨，将该轨道的TimelineClips赋值为所有属于该轨道的TimelineClips
                    TrackAsset = track,
                    TimelineClips = new List<TimelineClip>(track.GetClips())
                });
            }
        }
        /// <summary>
        /// 评估指定时间点的日程块，并将结果添加到提供的结果列表中。
        /// </summary>
        /// <param name="tick">需要评估日程的时间点，以tick为单位</param>
        /// <param name="result">用于存储评估结果的列表，结果列表中的日程块将按它们在轨道中的出现顺序添加</param>
        public void EvaluateGetSchedule(int tick, List<ScheduleBlockAsset> result)
        {
            var day = Module<TimeModule>.Instance.Day; //获取当前天
            for (int i = 0; i < OutputTrackCount; i++) //遍历轨道集合
            {
                var track = TrackInstances[i];

                //轨道为空则继续
                var scheduleTrack = track.TrackAsset as ScheduleTrack;
                if (scheduleTrack == null || scheduleTrack.DayActive[day] == false)
                    continue;
                foreach (var clip in track.TimelineClips) //遍历该轨道的所有TimelineClip
                {
                    var schedule = clip.asset as ScheduleBlockAsset; //获取TimelineClip的截取资源
                    if (schedule == null)
                        continue;
                    if (Mathf.Round((float)clip.start * ScheduleInstance.TickMutiple) <= tick &&
                        Mathf.Round((float)clip.end * ScheduleInstance.TickMutiple) > tick)
                    {
                        result.Add(schedule); //将符合条件的TimelineClip的截取资源添加到结果列表中
                    }
                }
            }
        }

        /// <summary>
        /// Appends the decision group and overwrideDecisionP of each block active at time, where
        /// time is in ticks and is divided by TickMutiple before being compared with clip seconds.
        /// Both bounds are exclusive: for a clip from 1.5 s to 2.0 s, time 90 gives 1.5, which is
        /// not greater than the start, so only times 91 through 119 match. Blocks without a
        /// DecisionGroup add nothing.
        /// </summary>
        public void GetCurrentBlock(List<(CharacterBehaviourGroupV2, float)> resualt, float time, JobSlot job = null)
        {
            var day = Module<TimeModule>.Instance.Day;
            string slotIndex = null;
            // Finds, by reference comparison, the key under which job is stored in its
            // organization's JobSlotDict; with no job or no organization, slotIndex stays null.
            if (job != null && job.Organization != null)
            {
                foreach (var (slotName, slot) in job.Organization.JobSlotDict)
                {
                    if (slot == job)
                    {
                        slotIndex = slotName;
                        break;
                    }
                }
            }
            foreach (var track in TrackInstances)
            {
                if (track.TrackAsset is ScheduleTrack trackAsset)
                {
                    var trackName = trackAsset.name;
                    // A track that maps its name to a job slot applies only when its name equals
                    // that key; a track with UseNameToJobSlot off applies whatever job is given.
                    if (trackAsset.UseNameToJobSlot && slotIndex != trackName)
                        continue;

                    if (trackAsset.DayActive[day] == false)
                        continue;
                    foreach (var clip in track.TimelineClips)
                    {
                        if (time / TickMutiple > clip.start && time / TickMutiple < clip.end)
                        {
                            var timeLineAsset = (ScheduleBlockAsset)clip.asset;
                            if (timeLineAsset.DecisionGroup != null)
                                resualt.Add((timeLineAsset.DecisionGroup, timeLineAsset.overwrideDecisionP));

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Calls handler once for each event block whose tick range contains tick, on
        /// ScheduleEventTrack tracks active today, in track order and then clip order. The range
        /// includes the start tick and excludes the end tick, and a null handler returns before the
        /// day is read.
        /// </summary>
        public void ForeachEvent(int tick, Action<ScheduleBlockEventAsset> handler)
        {
            if (handler == null) return;
            var day = Module<TimeModule>.Instance.Day; //获取当前天
            for (int i = 0; i < OutputTrackCount; i++) //遍历轨道集合
            {
                var track = TrackInstances[i];
                if (track.TrackAsset is not ScheduleEventTrack ||
                    ((ScheduleEventTrack)track.TrackAsset).DayActive[day] == false)
                    continue;
                foreach (var clip in track.TimelineClips) //遍历该轨道的所有TimelineClip
                {
                    var schedule = clip.asset as ScheduleBlockEventAsset; //获取TimelineClip的截取资源
                    if (schedule == null)
                        continue;
                    if (tick >= Mathf.RoundToInt((float)clip.start * ScheduleInstance.TickMutiple) &&
                        tick < Mathf.RoundToInt((float)clip.end * ScheduleInstance.TickMutiple))
                        handler(schedule);
                }
            }
        }
        //根据时间点触发事件轨道上日程块的进入和退出事件
        public void EvaluateEvent(int tick, Organization currentOrganization = null, Action<ScheduleBlockEventAsset> handler = null, bool checkStartTicks = true)
        {
            var day = Module<TimeModule>.Instance.Day; //获取当前天
            foreach (var track in TrackInstances)
            {
                if (track.TrackAsset is not ScheduleEventTrack trackAsset ||
                    trackAsset.DayActive[day] == false)
                    continue;
                foreach (var clip in track.TimelineClips)
                {
                    var schedule = clip.asset as ScheduleBlockEventAsset;
                    if (schedule == null)
                        continue;
                    // 获取clip的起始和结束时间点（以Tick为单位）
                    var eventStartTicks = Mathf.RoundToInt((float)clip.start * ScheduleInstance.TickMutiple);
                    var eventEndTicks = Mathf.RoundToInt((float)clip.end * ScheduleInstance.TickMutiple);
                    //计算出结束后执行EXit方法
                    if (eventEndTicks == tick)
                    {
                        
                        // ExitGroup runs whether or not an organization is given, but ExitEvent
                        // receives the organization only when one is present. A
                        // SetSchoolTimeInterval event is also invoked with a null organization, so
                        // when an organization is present it is invoked twice.
                        schedule.ExitGroup?.Invoke();
                        if (currentOrganization != null)
                        {
                            schedule.ExitEvent?.InvokEvent(currentOrganization, clip);
                        }
                        if (schedule.ExitEvent is SetSchoolTimeInterval)
                        {
                             schedule.ExitEvent?.InvokEvent(null, clip);
                        }
                    }
                    //到达开始时间点时触发EnterGroup
                    if (checkStartTicks)
                    {
                        if (eventStartTicks == tick)
                        {
                            
                            schedule.EnterGroup?.Invoke();
                            if (currentOrganization != null)
                            {
                                schedule.EnterEvent?.InvokEvent(currentOrganization, clip);
                            }
                            if (schedule.EnterEvent is SetSchoolTimeInterval)
                            {
                                schedule.EnterEvent?.InvokEvent(null, clip);
                            }
                        }
                    }
                    else
                    {
                        // Any tick in [start, end) counts here, so a call made partway through a
                        // block still runs its enter actions.
                        if (tick >= eventStartTicks && tick < eventEndTicks)
                        {
                            
                            schedule.EnterGroup?.Invoke();
                            if (currentOrganization != null)
                            {
                                schedule.EnterEvent?.InvokEvent(currentOrganization, clip);
                            }
                            if (schedule.EnterEvent is SetSchoolTimeInterval)
                            {
                                schedule.EnterEvent?.InvokEvent(null, clip);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 启发式评估目标日程。从Organization和组织的所有JobSlot中获取所有的CharacterEntity开始行为。
        /// </summary>
        /// <param name="tick">：当前的tick值。</param>
        /// <param name="organization">：组织方的引用。</param>
        /// <param name="checkStartTicks">：是否检查开始时间点。</param>
        public void EvaluateScheduleFromOrganization(int tick, Organization organization, bool checkStartTicks = true)
        {
            var day = Module<TimeModule>.Instance.Day; //获取当前天
            foreach (var track in TrackInstances)
            {
                var scheduleTrack = track.TrackAsset as ScheduleTrack;
                if (scheduleTrack == null || scheduleTrack.DayActive[day] == false)
                    continue;
                var id = ((ScheduleTrack)track.TrackAsset).name;
                if (scheduleTrack.UseNameToJobSlot)
                {
                    if (organization.TryGetJobSlot(id, out var jobSlot))  //查看是否有和轨道名对应的有效JobSelot索引
                    {
                        var member = jobSlot.GetMembers(); //使得成员=JobSelot的所有成员。
                        EvaluateScheduleTrack(tick, track, member, organization, checkStartTicks);
                    }
                }
                else
                {
                    foreach (var (key, value) in organization.JobSlotDict)
                    {
                        var member = value.GetMembers(); //使得成员=JobSelot的所有成员。
                        EvaluateScheduleTrack(tick, track, member, organization, checkStartTicks);
                    }
                }
            }
        }
        //重载，直接对给定的角色组评估所有日程轨道
        public void EvaluateScheduleFromOrganization(int tick, IReadOnlyList<CharacterEntity> group, Organization organization = null, bool checkStartTicks = true)
        {
            var day = Module<TimeModule>.Instance.Day; //获取当前天
            foreach (var track in TrackInstances)
            {
                var scheduleTrack = track.TrackAsset as ScheduleTrack;
                if (scheduleTrack == null || scheduleTrack.DayActive[day] == false)
                    continue;
                EvaluateScheduleTrack(tick, track, group, organization, checkStartTicks);
            }
        }
        /// <summary>
        /// Memory property key under which each started enter behaviour stores its organization.
        /// </summary>
        public const string organizationKey = "organization jobslot";
        /// <summary>
        /// Two-slot array shared by all instances and refilled on each call that has an
        /// organization, so every such call passes the same array to AddBehaviourGroup.
        /// </summary>
        private static MemoryLink[] memoryLinkCache;
        /// <summary>
        /// Makes two passes over the track's clips: first every block ending at tick gets its exit
        /// actions, then every block starting at tick gets its enter actions. Because of this
        /// order, on a tick where one block ends and the next begins, the old block's exit group is
        /// added and its enter group broken before the new enter group is added.
        /// </summary>
        private static void EvaluateScheduleTrack(int tick, ScheduleTrackInstance track, IReadOnlyList<CharacterEntity> member, Organization organization, bool checkStartTicks)
        {
            var scheduleTrack = track.TrackAsset as ScheduleTrack;
            if (scheduleTrack == null)
                return;
            var memoryLinks = default(MemoryLink[]);
            if (organization != null)
            {
                if (memoryLinkCache == null)
                {
                    memoryLinkCache = new MemoryLink[2];
                }
                // Both slots are overwritten on every call, so the links always describe this
                // call's organization and not an earlier one.
                memoryLinkCache[0] = new(organization, "organization");
                memoryLinkCache[1] = new(organization.MapFacility, "facility");
                memoryLinks = memoryLinkCache;
            }

            foreach (var clip in track.TimelineClips)
            {
                var scheduleClip = clip.asset as ScheduleBlockAsset;  // 同样是对于空引用的检查
                if (scheduleClip == null)
                    continue;
                var eventEndTicks = Mathf.RoundToInt((float)clip.end * ScheduleInstance.TickMutiple);
                if (eventEndTicks == tick)
                {
                    if (scheduleClip.ExitGroup != null)
                        for (int i = 0, count = member.Count; i < count; i++)
                        {
                            var m = member[i];
                            // An empty conditionMask admits every member; otherwise
                            // conditionConfig.Check must pass for that member.
                            if (string.IsNullOrEmpty(scheduleTrack.conditionMask) ||
                                ResourcesLoader.conditionConfig.Check(scheduleTrack.conditionMask, m))
                                m.AddBehaviourGroup(scheduleClip.ExitGroup, memoryLinks, setPriority: scheduleClip.overwrideExitP);
                        }

                    // Breaks, in each member, only the first behaviour group whose Id matches the
                    // block's EnterGroup; this step runs for all members without the
                    // condition-mask test.
                    if (scheduleClip.RemoveBehaviourOnExit)
                        for (int i = 0, count = member.Count; i < count; i++)
                        {
                            foreach (var item in member[i].characterBehaviourGroup)
                            {
                                if (item.Id == scheduleClip.EnterGroup.Id)
                                {
                                    item.Break();
                                    break;
                                }
                            }
                        }
                }
            }
            foreach (var clip in track.TimelineClips)
            {
                //在轨道的所有截取表中，找到Assets
                var scheduleClip = (ScheduleBlockAsset)clip.asset;
                var eventStartTicks = Mathf.RoundToInt((float)clip.start * ScheduleInstance.TickMutiple);
                var eventEndTicks = Mathf.RoundToInt((float)clip.end * ScheduleInstance.TickMutiple);


                // With checkStartTicks false, a block is entered on any tick from its start up to
                // but not including its end, for example ticks 90 to 119 for a clip from 1.5 s to
                // 2.0 s.
                if (checkStartTicks)         //如果“检查开始时间点”，则进入此条件逻辑
                {
                    //只有tick是这个轨道的开始时间点时才遍历成员，否则就放弃这个片段
                    if (eventStartTicks != tick)
                        continue;
                }
                else if (tick < eventStartTicks || tick >= eventEndTicks)
                    continue;

                if (scheduleClip.EnterGroup != null)
                    for (int i = 0, count = member.Count; i < count; i++)
                    {
                        var m = member[i];
                        if (string.IsNullOrEmpty(scheduleTrack.conditionMask) ||
                            ResourcesLoader.conditionConfig.Check(scheduleTrack.conditionMask, m))
                        {
                            // When AddBehaviourGroup returns a behaviour, the organization is
                            // written into that behaviour's memory under organizationKey.
                            var behaviour = m.AddBehaviourGroup(scheduleClip.EnterGroup, memoryLinks, setPriority: scheduleClip.overwrideEnterP);
                            if (behaviour != null)
                            {
                                behaviour.Memory.SetPorperty(organizationKey, organization);
                            }
                        }
                    }
            }
        }
    }


}
