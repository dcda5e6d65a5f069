/*
 * Queues director events and, once each entry's accumulated update time reaches its event's Delay,
 * removes the entry and opens its graph mission through the mission module. Entries can be
 * withdrawn early by reference, by debug name, or by an event named in their CancelOn list. The
 * pending list is the only state, and it is emptied when the module stops.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.MissionNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 导演系统：各处把需要提示玩家的事件排进队列，等待各自的延时后开启对应任务。
    /// 同一事件只排一次；玩家先做了相关的事（OnOtherEventHappen）时取消等待中的事件
    /// </summary>
    public class EventDirectorModule : Module<EventDirectorModule>, IUpdatable
    {
        /// <summary>
        /// Pairs a queued event with the time it has waited so far; AddEvent creates each entry
        /// with time 0.
        /// </summary>
        private class Pending
        {
            public DirectorEvent directorEvent;
            public float time;
        }

        public EventDirectorModuleConfig config;

        private readonly List<Pending> pendings = new List<Pending>();

        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<EventDirectorModuleConfig>();
        }

        protected override void OnStop()
        {
            pendings.Clear();
            base.OnStop();
        }

        /// <summary>
        /// 已在队列中时不再排入，也不重新计时（各处在条件持续时反复调用，is_override 不改变这一点）
        /// </summary>
        public void AddEvent(DirectorEvent directorEvent, bool is_override = false)
        {
            if (directorEvent == null)
            {
                return;
            }
            // Duplicates are matched by reference, so two distinct DirectorEvent objects with
            // equal contents both queue.
            if (!pendings.Exists(p => p.directorEvent == directorEvent))
            {
                pendings.Add(new Pending { directorEvent = directorEvent });
            }
        }

        public void RemoveEvent(DirectorEvent directorEvent)
        {
            pendings.RemoveAll(p => p.directorEvent == directorEvent);
        }

        public void RemoveEventByDebugName(string debugName)
        {
            pendings.RemoveAll(p => p.directorEvent.DebugName == debugName);
        }

        /// <summary>
        /// 取消等待中、以该事件为取消条件的导演事件
        /// </summary>
        public void OnOtherEventHappen(string eventName)
        {
            pendings.RemoveAll(p => p.directorEvent.CancelOn != null && System.Array.IndexOf(p.directorEvent.CancelOn, eventName) >= 0);
        }

        public void OnUpdate(float dt)
        {
            // Walking from the end lets RemoveAt drop the current entry without shifting entries
            // still to be visited.
            for (int i = pendings.Count - 1; i >= 0; i--)
            {
                var pending = pendings[i];
                pending.time += dt;
                // Example: with Delay 3 and dt 1 per call, the entry fires on the third call, when
                // time reaches 3 and is no longer below Delay.
                if (pending.time < pending.directorEvent.Delay)
                {
                    continue;
                }
                pendings.RemoveAt(i);
                // A MissionId of 0 means the entry only times out and is dropped without opening
                // anything.
                if (pending.directorEvent.MissionId != 0)
                {
                    Module<MissionModule>.Instance.OpenGraphMission(pending.directorEvent.MissionId);
                }
            }
        }
    }
}
