/*
 * Holds the catalog of event-circle templates and the registry of live event-circle instances.
 * OnCreate builds id-to-path and name-to-id maps from the config. Templates are loaded through the
 * asset manager on first request and cached, and the CreateEventCircle methods clone a template
 * and can add actors and property memories. Live instances are indexed by template id, by type and
 * by instance id: registration fills these indexes, play and stop notifications maintain the
 * per-type lists and raise events, and the Find methods pick the nearest match. A bounds octree of
 * places lets callers test whether a region overlaps one already claimed.
 */
using System;
using System.Collections.Generic;
using Octree;
using ProjectSchoolNs.StatisticsNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ActorFinder;

namespace ProjectSchoolNs.EventCircleNs
{
    public class EventCircleModule : FrameworkNs.Module<EventCircleModule>, IDrawGizmos
    {
        #region Config

        /// <summary>
        /// Both maps are filled from the config in OnCreate. If an id or name appears twice, the
        /// later item replaces the earlier one.
        /// </summary>
        private Dictionary<long, string> eventCircleIdPathMap = new();
        private Dictionary<string, long> eventCircleNameIdMap = new();
        /// <summary>
        /// Cache of loaded templates. It also holds default entries for ids with no path, so a
        /// missing id is not looked up again.
        /// </summary>
        private Dictionary<long, EventCircle.EventCircleInstanceV2> loadedEventCircleInstanceV2s = new();
        public event Action<EventCircle.EventCircleInstanceV2> OnEventCirclePlay;
        public event Action<EventCircle.EventCircleInstanceV2> OnEventCircleStop;
        public event Action<EventCircle.EventCircleInstanceV2, bool> OnEndEvent;
        public event Action OnWorriedListChanged;
        public event Action OnBullyListChanged;

        #endregion

        /// <summary>
        /// Live instances grouped by template Id. RegisterEventCircle adds to the list without
        /// checking, so registering the same instance twice stores it twice.
        /// </summary>
        public Dictionary<long, List<EventCircle.EventCircleInstanceV2>> EventCircleDic = new();
        /// <summary>
        /// Live instances grouped by type. Registration adds only instances with
        /// DontUpdateOnNoActor; the others join when NotifyEventCirclePlay is called.
        /// </summary>
        public Dictionary<EventCircle.EventCircleType, List<EventCircle.EventCircleInstanceV2>> EventCircleTypeDic;
        public Dictionary<long, EventCircle.EventCircleInstanceV2> EventCircleInstanceDict = new();
        public readonly Dictionary<CharacterEntity, Actor> blackList = new();

        /// <summary>
        /// Per type, the TimeModule totalTime at which the most recent instance of that type was
        /// registered.
        /// </summary>
        public Dictionary<EventCircle.EventCircleType, float> lastTriggerTime;


        public BoundsOctree<PlaceFinderTools.Place> placeMap;


        protected override void OnCreate()
        {
            config = GetConfig<EventCircleModuleConfig>();
            foreach (var item in config.EventCircleAssetItems)
            {
                eventCircleIdPathMap[item.Id] = item.Path;
                eventCircleNameIdMap[item.Name] = item.Id;
            }

            base.OnCreate();
            EventCircleDic = new();
            EventCircleTypeDic = new();
            lastTriggerTime = new();
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            // A load clears all live-instance indexes and replaces the place octree, while the
            // template caches built in OnCreate are kept.
            blackList.Clear();
            EventCircleTypeDic.Clear();
            EventCircleDic.Clear();
            lastTriggerTime.Clear();
            placeMap = new BoundsOctree<PlaceFinderTools.Place>(256f, new Vector3(64, 0, 64), 1);
        }

        public bool TryGetBehaviourTemplate(long id, out EventCircle.EventCircleInstanceV2 behaviour)
        {
            if (loadedEventCircleInstanceV2s.TryGetValue(id, out behaviour))
            {
                // The instance is returned as bool through Unity's object conversion, so a cached
                // default entry yields false.
                return behaviour;
            }

            if (eventCircleIdPathMap.TryGetValue(id, out var path))
            {
                behaviour = FrameworkNs.Framework.AssetMgr.LoadAsset<EventCircle.EventCircleInstanceV2>(path);
                loadedEventCircleInstanceV2s[id] = behaviour;
            }
            else
            {
                behaviour = default;
                // Caches the miss as well, so later calls for this id return false from the cache
                // without looking at the path map again.
                loadedEventCircleInstanceV2s[id] = default;
            }

            return behaviour;
        }

        public bool TryGetBehaviourTemplate(string name, out EventCircle.EventCircleInstanceV2 behaviour)
        {
            if (string.IsNullOrEmpty(name))
            {
                behaviour = default;
                return false;
            }

            if (!eventCircleNameIdMap.TryGetValue(name, out var id))
            {
                behaviour = default;
                return false;
            }

            return TryGetBehaviourTemplate(id, out behaviour);
        }


        /// <summary>
        /// Clones the template without adding actors and copies each memory link into the clone's
        /// properties.
        /// </summary>
        public EventCircle.EventCircleInstanceV2 CreateEventCircleFromCharacterList(
            EventCircle.EventCircleInstanceV2 dataTriggerEventCircle,
            CharacterBehaviour.MemoryLink[] porperty = null)
        {
            var item = UnityEngine.Object.Instantiate(dataTriggerEventCircle);
            if (porperty != null)
            {
                foreach (var VARIABLE in porperty)
                {
                    item.porperty.SetPorperty(VARIABLE.key, VARIABLE.memory);
                }
            }

            return item;
        }

        public EventCircle.EventCircleInstanceV2 CreateEventCircleFromCharacterList(
            EventCircle.EventCircleInstanceV2 dataTriggerEventCircle,
            Dictionary<string, List<CharacterEntity>> ActorConfig,
            CharacterBehaviour.MemoryLink[] porperty = null)
        {
            var item = UnityEngine.Object.Instantiate(dataTriggerEventCircle);
            item.AddActor(ActorConfig);
            if (porperty != null)
            {
                foreach (var VARIABLE in porperty)
                {
                    item.porperty.SetPorperty(VARIABLE.key, VARIABLE.memory);
                }
            }

            return item;
        }

        public EventCircle.EventCircleInstanceV2 CreateEventCircleFromCharacterList(
            long id,
            Dictionary<string, List<CharacterEntity>> ActorConfig,
            CharacterBehaviour.MemoryLink[] porperty = null)
        {
            // Returns null when the id has no loadable template.
            if (!TryGetBehaviourTemplate(id, out var dataTriggerEventCircle))
            {
                return default;
            }

            var item = UnityEngine.Object.Instantiate(dataTriggerEventCircle);
            item.AddActor(ActorConfig);
            if (porperty != null)
            {
                foreach (var VARIABLE in porperty)
                {
                    item.porperty.SetPorperty(VARIABLE.key, VARIABLE.memory);
                }
            }

            return item;
        }

        public EventCircle.EventCircleInstanceV2 CreateEventCircle(long id)
        {
            if (!TryGetBehaviourTemplate(id, out var dataTriggerEventCircle))
            {
                return default;
            }

            return UnityEngine.Object.Instantiate(dataTriggerEventCircle);
        }

        public bool CheckECOverlap(BoundsInt bounds)
        {
            // The query box is the same transformed box that AddPlaceToMap stores: the center
            // shifts by -0.5 on x and z, and every side shrinks by 0.1, so places that only share
            // a face do not count as overlapping. For example, position (0,0,0) with size (2,1,2)
            // has center (1,0.5,1), and the query uses center (0.5,0.5,0.5) with size
            // (1.9,0.9,1.9).
            return placeMap.IsColliding(new Bounds(bounds.center + new Vector3(-0.5f, 0, -0.5f),
                bounds.size - Vector3.one * 0.1f));
        }

        public bool CheckECOverlap(PlaceFinderTools.Place currentPlace)
        {
            return placeMap.IsColliding(new Bounds(currentPlace.bounds.center + new Vector3(-0.5f, 0, -0.5f),
                currentPlace.bounds.size - Vector3.one * 0.1f));
        }

        public void AddPlaceToMap(PlaceFinderTools.Place currentPlace)
        {
            placeMap.Add(
                currentPlace, new Bounds(currentPlace.bounds.center + new Vector3(-0.5f, 0, -0.5f),
                    currentPlace.bounds.size - Vector3.one * 0.1f));
        }

        public void RemovePlaceToMap(PlaceFinderTools.Place currentPlace)
        {
            // Removal is by object, so the place must be the same instance that was added.
            placeMap.Remove(currentPlace);
        }

        public void RegisterEventCircle(EventCircle.EventCircleInstanceV2 current)
        {
            if (!EventCircleDic.TryGetValue(current.Id,
                    out List<EventCircle.EventCircleInstanceV2> list))
            {
                list = new List<EventCircle.EventCircleInstanceV2>();
                EventCircleDic[current.Id] = list;
            }

            EventCircleDic[current.Id].Add(current);

            if (!EventCircleTypeDic.TryGetValue(current.eventCircleType,
                    out List<EventCircle.EventCircleInstanceV2> typelist))
            {
                typelist = new List<EventCircle.EventCircleInstanceV2>();
                EventCircleTypeDic[current.eventCircleType] = typelist;
            }

            // Instances with this flag appear in the type list from registration on, even before
            // they play.
            if (current.DontUpdateOnNoActor)
            {
                EventCircleTypeDic[current.eventCircleType].Add(current);
            }

            EventCircleInstanceDict[current.InstanceId] = current;
            // Records the registration time as the last trigger for this type.
            lastTriggerTime[current.eventCircleType] = TimeModule.Instance.totalTime;
        }

        public void UnRegisterEventCircle(EventCircle.EventCircleInstanceV2 current)
        {
            // Removes the instance from all three indexes. Emptied lists stay in the dictionaries.
            EventCircleInstanceDict.Remove(current.InstanceId);
            if (EventCircleDic.TryGetValue(current.Id,
                    out List<EventCircle.EventCircleInstanceV2> list))
            {
                list.Remove(current);
            }

            if (EventCircleTypeDic.TryGetValue(current.eventCircleType,
                    out List<EventCircle.EventCircleInstanceV2> typelist))
            {
                typelist.Remove(current);
            }
        }


        public void NotifyEventCirclePlay(EventCircle.EventCircleInstanceV2 current)
        {
            if (!EventCircleTypeDic.TryGetValue(current.eventCircleType,
                    out List<EventCircle.EventCircleInstanceV2> typelist))
            {
                typelist = new List<EventCircle.EventCircleInstanceV2>();
                EventCircleTypeDic[current.eventCircleType] = typelist;
            }

            // A second play notification for an instance already in the list returns without
            // raising any event.
            if (typelist.Contains(current))
            {
                return;
            }
            else
            {
                typelist.Add(current);
            }

            // Only the worried and bully types raise their list-changed events. Every type raises
            // OnEventCirclePlay.
            switch (current.eventCircleType)
            {
                case EventCircle.EventCircleType.worried:
                    OnWorriedListChanged?.Invoke();
                    break;
                case EventCircle.EventCircleType.bully:
                    OnBullyListChanged?.Invoke();
                    break;
            }

            OnEventCirclePlay?.Invoke(current);
        }

        public void NotifyEventCircleStop(EventCircle.EventCircleInstanceV2 current)
        {
            if (!EventCircleTypeDic.TryGetValue(current.eventCircleType,
                    out List<EventCircle.EventCircleInstanceV2> typelist))
            {
                return;
            }

            // Without CloseWhenStop, the instance stays in the type list but the stop events still
            // fire. With it, an instance that was not in the list returns without raising events.
            if (current.CloseWhenStop)
            {
                if (!typelist.Remove(current))
                {
                    return;
                }
            }

            switch (current.eventCircleType)
            {
                case EventCircle.EventCircleType.worried:
                    OnWorriedListChanged?.Invoke();
                    break;
                case EventCircle.EventCircleType.bully:
                    OnBullyListChanged?.Invoke();
                    break;
            }

            OnEventCircleStop?.Invoke(current);
        }

        /// <summary>
        /// Returns the nearest instance within range; a range of 0 or less means no limit. Passing
        /// FindisFull as true lets full instances be picked as well.
        /// </summary>
        public EventCircle.EventCircleInstanceV2 FindEventCircle(long id, bool FindisFull, Vector3 startWorldPos,
            float range = -1)
        {
            if (EventCircleDic.ContainsKey(id))
            {
                var minDistance = float.MaxValue;
                EventCircle.EventCircleInstanceV2 finalPick = null;
                // Returns the first instance found at the smallest distance; ties keep the earlier
                // one in the list. For example, with range 10 and distances 12, 4 and 7, the 12 is
                // skipped and the 4 is picked. Returns null when nothing qualifies.
                foreach (var item in EventCircleDic[id])
                {
                    if (item.isFull && !FindisFull)
                    {
                        continue;
                    }

                    var distance = Vector3.Distance(startWorldPos, item.transform.position);

                    if (range > 0)
                    {
                        if (distance > range)
                        {
                            continue;
                        }
                    }

                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        finalPick = item;
                    }
                }

                if (finalPick != null)
                {
                    return finalPick;
                }
            }

            return default;
        }

        /// <summary>
        /// As in FindEventCircle, FindisFull as true lets full instances be picked as well,
        /// instead of excluding them.
        /// </summary>
        public EventCircle.EventCircleInstanceV2 FindEventCircleByType(EventCircle.EventCircleType type,
            bool FindisFull, Vector3 startWorldPos, float range = -1)
        {
            if (EventCircleTypeDic.ContainsKey(type))
            {
                var minDistance = float.MaxValue;
                EventCircle.EventCircleInstanceV2 finalPick = null;
                // Searches only the type list, which holds instances that have played or were
                // registered with DontUpdateOnNoActor.
                foreach (var item in EventCircleTypeDic[type])
                {
                    if (item.isFull && !FindisFull)
                    {
                        continue;
                    }

                    var distance = Vector3.Distance(startWorldPos, item.transform.position);

                    if (range > 0)
                    {
                        if (distance > range)
                        {
                            continue;
                        }
                    }

                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        finalPick = item;
                    }
                }

                if (finalPick != null)
                {
                    return finalPick;
                }
            }


            return default;
        }

        public void NotifyEndEventCircle(bool isCompleted, EventCircle.EventCircleInstanceV2 eventCircleInstanceV2)
        {
            if (eventCircleInstanceV2 == null)
            {
                return;
            }

            if (isCompleted)
            {
                // The statistic counts only completed events, and it is increased before listeners
                // are told.
                StatisticsModule.Instance.solveViciousEventCount++;
            }

            OnEndEvent?.Invoke(eventCircleInstanceV2, isCompleted);
        }

        public bool TryGetBehaviourByInstanceId(long instanceId,
            out EventCircle.EventCircleInstanceV2 eventCircleInstanceV2)
        {
            return EventCircleInstanceDict
                .TryGetValue(instanceId, out eventCircleInstanceV2);
        }

        public EventCircleModuleConfig config;

        public bool WorriedCanHappen;
        public bool BullyCanHappen;
    }
}
