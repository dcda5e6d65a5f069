/*
 * Drives one dispatch map page. Init creates the map content, initializes every BigMapSite,
 * registers each site's id, and gathers target step roots under one shared root. UpdateRandom and
 * UpdateSchedule decide which dispatch events to enable from school level and game time. A click
 * that reaches the map itself clears every toggle, and MoveTo pans the content onto a site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Helpers2;
using ProjectSchoolNs;
using Sirenix.OdinInspector;
using Newtonsoft.Json;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;

namespace Zennerix.DispatchSystem
{
    public class DispatchMap : SerializedMonoBehaviour, IPointerClickHandler
    {
        public Scaler scaler;
        public DispatchSchedule schedule;
        public RandomDispatchConfig randomConfig;
        /// <summary>
        /// Filled on first access from children, inactive ones included; after that the cached list
        /// is returned as is, and it is rescanned only while it stays empty.
        /// </summary>
        public List<DispatchTarget> Targets
        {
            get
            {
                if (targets.Count == 0) targets.AddRange(GetComponentsInChildren<DispatchTarget>(true));
                return targets;
            }
        }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Passing true sends change notifications, so each site's listener runs its deselect
            // logic; the loop then turns off every target bubble.
            toggleGroup.SetAllTogglesOff(true);
            foreach (var t in Targets)
            {
                t.bubble.isOn = false;
            }
        }

        private readonly List<DispatchTarget> targets = new List<DispatchTarget>();
        public Transform DispatcherIconRoot;
        public Image mapContentPrefab;
        public Image mapImage { get; private set; }
        public Transform stepPointRoot { get; private set; }
        [NonSerialized] public TabTitle tab;

        private ToggleGroup toggleGroup;

        /// <summary>
        /// Needs Init to have run first, because stepPointRoot is created there; moving it to the
        /// last sibling draws step points above the site content.
        /// </summary>
        private void Start()
        {
            stepPointRoot.SetAsLastSibling();
        }

        public void Init()
        {
            mapImage = Instantiate(mapContentPrefab, scaler.transform);
            toggleGroup = mapImage.GetComponentInChildren<ToggleGroup>();
            stepPointRoot = new GameObject("StepPointRoot").transform;
            stepPointRoot.SetParent(mapImage.transform, false);

            // Includes inactive sites, so hidden sites are also initialized and registered.
            foreach (var site in mapImage.GetComponentsInChildren<BigMapSite>(true))
            {
                site.Init(this);
                if (!Module<DispatchModule>.Instance.siteDict.TryAdd(site.id, site))
                    Debug.LogError($"大地图地点ID重复 {site.id} {site.GetName()}", site);
                if (site is DispatchTarget target && target.StepRoot)
                {
                    target.StepRoot.name = target.name + " StepRoot";
                    target.StepRoot.gameObject.SetActive(false);
                    // Step roots are hidden and moved under the shared root, so they render above
                    // the map image.
                    target.StepRoot.transform.parent = stepPointRoot;
                }
            }
        }

        public void UpdateRandom()
        {
            if (!randomConfig) return;

            // Reseeds Unity's global Random from the clock, which also affects any other code
            // using UnityEngine.Random.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);

            int lv = Module<SchoolModule>.Instance.schoolLv;
            int randomCount = (int)randomConfig.countCurve.Evaluate(Module<SchoolModule>.Instance.SmoothLv);
            var levelRange = randomConfig.levelCurve.EvMinMaxCurve(lv);
            var inRange = randomConfig.events.list.Where(pair => pair.Item2.level.IsWithinIncluded(levelRange.x, levelRange.y)).ToList();
            // RemoveAll returns how many in-range events are already active and also drops them
            // from the candidates.
            var enabled = inRange.RemoveAll(pair => pair.Item2.IsEnabled);

            // Example: the count curve gives 3 and one in-range event is active, so 3 - 1 = 2 > 0
            // and one more event is enabled. Each call enables at most one.
            if (randomCount - enabled <= 0) return;

            inRange.RemoveAll(pair => !pair.Item2.CanEnable);
            if (inRange.Count == 0) return;
            var random = inRange.GetRandomOne(Module<SchoolModule>.Instance.SmoothLv);
            random.Enable();
        }

        /// <summary>
        /// 检查日程安排，返回值为true，代表当前有由日程表管理的派遣开始。
        /// </summary>
        public bool UpdateSchedule()
        {
            // Returns true if any scheduled event was enabled; a monopolizing track stops the scan
            // at its first enabled clip.
            if (!schedule) return false;
            var diff = false;
            // 检查所有轨道
            foreach (var track in schedule.GetOutputTracks())
            {
                // 只检查等级范围内的轨道
                if (track is DispatchTrack dt && Module<SchoolModule>.Instance.schoolLv.IsWithinIncluded(dt.minLevel, dt.maxLevel))
                {
                    var length = track.LengthFrame24();
                    // Example: track length 168 and TotalHours 400 give now 64 in loop 2. A clip
                    // from 60 to 80 contains 64, so it is enabled with deadline 2 * 168 + 80 =
                    // 416.
                    float now = Module<TimeModule>.Instance.TotalHours % length;
                    int loop = (int)(Module<TimeModule>.Instance.TotalHours / length);
                    foreach (var clip in track.GetClips())
                    {
                        var dispatch = (clip.asset as DispatchEventPlayable)?.dispatch;
                        // CanEnable is checked first, so an event already running on its target is
                        // skipped.
                        if (dispatch && dispatch.CanEnable)
                        {
                            var starts = clip.StartFrame24();
                            var end = clip.EndFrame24();
                            if (now.IsWithinIncluded(starts, end))
                            {
                                dispatch.Enable();
                                dispatch.GetTarget().OverwriteDeadline(loop * length + end);
                                diff = true;
                                if (dt.monopolize) return true;
                            }
                        }
                    }
                }
            }

            return diff;
        }

        private void OnDisable()
        {
            // Clears the panel's selection when the map is disabled, so no site stays selected on
            // a hidden map.
            UI_DispatchPanel.Instance.SetSelectTarget(null);
        }

        public void MoveTo(Transform site)
        {
            // Example: a site at (300, 100) and the scaler's grandparent at (0, 0) move the scaler
            // by (-300, -100), bringing the site onto the grandparent's position.
            var diff = site.transform.position - scaler.transform.parent.parent.position;
            scaler.transform.position -= diff;
        }
    }
}
