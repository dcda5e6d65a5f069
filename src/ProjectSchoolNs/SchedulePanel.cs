/*
 * Lists organization schedules as rows and moves a pin along the timeline to the current time of
 * day. UpdateFacilities rebuilds the rows through a container, both on open and on enable.
 * Organizations without ChildHoldAnyOrganization are merged by template and shown once with the
 * template's schedule. Ones with it get their own row and schedule. OpenPanel subscribes to the
 * real-time second event to keep the pin moving, and ClosePanel removes that listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using System.Collections.Generic;
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;

namespace ProjectSchoolNs
{
    public class SchedulePanel : UIPanelBase
    {
        [SerializeField]
        private RectTransform content;
        [SerializeField]
        private DataScheduleBlock dataScheduleBlockPrefab;
        public RectTransform timepin;
        
        SimpleElementContainer<DataScheduleBlock> dataScheduleBlocks;

        public override void OpenPanel()
        {
            base.OpenPanel();
            UpdateFacilities();
            // Paired with the RemoveListener call in ClosePanel.
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);

            SetPinPosition();
        }

        void OnEnable()
        {
            UpdateFacilities();
        }

        void OnRealTimeSecondChanged(int pre, int cur)
        {
            SetPinPosition();
        }

        /// <summary>
        /// 将大头针位置吸附到所在时间上
        /// </summary>
        void SetPinPosition()
        {
            // Subtracts 6 * 60 and clamps earlier times to 0, then places the pin 1.5 local units
            // per remaining unit: DayTime 480 gives x = 180.
            var time = Module<TimeModule>.Instance.DayTime;
            time = Mathf.Max(0, time - 6 * 60);

            timepin.transform.localPosition = new Vector2(time * 1.5f, 0);
        }

        void UpdateFacilities()
        {
            // Created on first use by either OpenPanel or OnEnable.
            if (dataScheduleBlocks == null)
            {
                dataScheduleBlocks = new SimpleElementContainer<DataScheduleBlock>(CreateDataScheduleBlock);
            }

            // All rows for this rebuild come from scope.TakeOne, which can create new ones through
            // CreateDataScheduleBlock.
            using (var scope = dataScheduleBlocks.InitVisibleElementByScope())
            {
                // The set removes duplicates: three organizations sharing a TemplateId produce one
                // row.
                HashSet<long> unclassify = new HashSet<long>();
                HashSet<Organization> specified = new HashSet<Organization>();
                foreach (var item in Module<OrganizationModule>.Instance.OrganizationDict.Values)
                {
                    // Skips entries that are not Organization or are null.
                    if (item is not Organization i || i == null) continue;

                    if (i.ChildHoldAnyOrganization)
                    {
                        specified.Add(i);
                        continue;
                    }

                    unclassify.Add(i.TemplateId);
                }

                foreach (var orgId in unclassify)
                {
                    // Template rows use the template's name, icon and schedule, and are skipped
                    // when the template is missing or has no schedule.
                    if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(orgId, out var org) && org is Organization i && i.Schedule != null)
                    {
                        var d = scope.TakeOne(true);
                        var name = i.GetOrganizationTemplateName();
                        d.SetData(name, i.GetIcon());
                        d.ShowSchedule(i.Schedule);
                    }
                }

                foreach (var item in specified)
                {
                    // Organizations without a schedule get no row.
                    if (item.Schedule == null)
                        continue;

                    var d = scope.TakeOne(true);
                    var name = item.GetName();
                    d.SetData(name, item.GetIcon());
                    d.ShowSchedule(item.Schedule);
                }
            }
        }

        DataScheduleBlock CreateDataScheduleBlock()
        {
            return UnityEngine.Object.Instantiate(dataScheduleBlockPrefab, content);
        }

        public override void ClosePanel()
        {
            base.ClosePanel();

            Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);
        }
    }
}
