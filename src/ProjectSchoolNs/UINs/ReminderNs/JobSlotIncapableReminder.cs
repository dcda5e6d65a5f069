/*
 * Counts job slots that the organization module lists as incapable, keeping only those whose
 * organization's facility is in the open state, and shows the reminder with that count while it is
 * above zero. The count is rebuilt on job, capability, organization open or remove, and facility
 * open-state events, and on the twenty-minute time task. Each click selects the organization of
 * the next listed slot, focuses it, turns the inspector to its crew page and raises a prompt box,
 * cycling through the list.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using TMPro;
using UnityEngine;
using Object = System.Object;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public class JobSlotIncapableReminder : ReminderUIBase
    {
        private readonly List<JobSlot> list = new List<JobSlot>();
        public TextMeshProUGUI counter;
        /// <summary>
        /// Position of the slot the next click selects; it wraps to 0 once it passes the end of the
        /// list.
        /// </summary>
        private int index;

        public void Start()
        {
            Module<OrganizationModule>.Instance.OnOrganizationRemove += OnOrganizationChanged;
            Module<OrganizationModule>.Instance.OnJobChanged += Check;
            Module<OrganizationModule>.Instance.onJobSlotCapable += Check;
            Module<OrganizationModule>.Instance.onJobSlotIncapable += Check;
            Module<OrganizationModule>.Instance.OnOrganizationOpen += OnOrganizationChanged;
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityOpenStateChanged += OnFacilityOpenStateChanged;
            Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.AddListener(Check);
            ShowReminder = false;
            Check();
        }

        private void OnFacilityOpenStateChanged(MapFacility obj)
        {
            Check();
        }

        private void OnOrganizationChanged(OrganizationBase obj)
        {
            Check();
        }

        private void OnDestroy()
        {
            Module<OrganizationModule>.Instance.OnOrganizationOpen -= OnOrganizationChanged;
            Module<OrganizationModule>.Instance.OnOrganizationRemove -= OnOrganizationChanged;
            Module<OrganizationModule>.Instance.OnJobChanged -= Check;
            Module<OrganizationModule>.Instance.onJobSlotCapable -= Check;
            Module<OrganizationModule>.Instance.onJobSlotIncapable -= Check;
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityOpenStateChanged -= OnFacilityOpenStateChanged;

            // Only the twenty-minute listener has a guard: it is removed only while a TimeModule
            // instance still exists.
            if (Module<TimeModule>.Instance != null)
            {
                Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.RemoveListener(Check);
            }
        }

        /// <summary>
        /// Lets the JobSlot-typed module events reuse the parameterless Check.
        /// </summary>
        private void Check(JobSlot obj)
        {
            Check();
        }

        public override void Check()
        {
            list.Clear();

            foreach (var slot in Module<OrganizationModule>.Instance.incapableJobSlots)
            {
                // Slots whose Organization tests false are skipped, and a missing MapFacility
                // makes the pattern match false through the null-conditional, so only slots at
                // open facilities count.
                if (slot.Organization)
                {
                    if (slot.Organization.MapFacility?.FacilityState is OpenState)
                    {
                        list.Add(slot);
                    }
                }
            }

            counter.text = list.Count.ToString();
            ShowReminder = list.Count > 0;
        }

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public override GameObject GetTipsData()
        {
            using var scope = StringUtility.NewStringBuilderScope();
            var sb = scope.Sb;
            sb.AppendLine(I18nMgr.GetText("以下岗位职员能力不足，将产生隐患"));

            foreach (var slot in list)
            {
                sb.Append('\t');
                sb.AppendLine(slot.GetJobSlotName());
            }

            return TipsUtility.GetTextTips(sb.ToString());
        }

        public override void OnClick()
        {
            if (list.Count <= 0) return;

            // Resets an index left stale by a shrinking list: with index 3 and a list of 2, the
            // click selects slot 0.
            index = index >= list.Count ? 0 : index;

            try
            {
                // A failure while selecting is logged and swallowed, so focusing, the page switch
                // and the index step still run.
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(list[index].Organization);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            Module<MapModule>.Instance.MapSelecterSubModule.selectTarget.Focus();
            if (ObjectInspectorPanel.Instance)
            {
                ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
            }

            CommonUIToolKit.AddPromptBox("人员分配页");

            // Stepping after the click makes a two-slot list select 0, then 1, then 0 again.
            index++;
        }
    }
}
