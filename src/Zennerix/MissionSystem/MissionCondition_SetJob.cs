/*
 * Mission condition that completes when a job slot in one organization has at least one member.
 * The organization id can come from an input port and is re-read on every check and trace. Job
 * changes trigger a recheck, and tracing selects the organization and opens its crew page.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class MissionCondition_SetJob : ConditionNode
    {
        public override bool ShowProgressText => false;

        [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        public long OrganizationGUID;

        public string JobKey;




        /// <summary>
        /// The text degrades step by step: raw id and key when the organization is missing,
        /// organization name and key when the slot is missing.
        /// </summary>
        protected override string OnGetMissionText()
        {
            if (!Module<OrganizationModule>.Instance.
                TryGetOrgainzation<Organization>(OrganizationGUID, out var result))
            {
                return Framework.I18nMgr.GetFormartText("为设施分配职位", "为{0}分配{1}",
                     OrganizationGUID, JobKey);
            }

            if (!result.TryGetJobSlot(JobKey, out var job))
            {
                return Framework.I18nMgr.GetFormartText("为设施分配职位", "为{0}分配{1}",
                     result.GetName(), JobKey);
            }
            return Framework.I18nMgr.GetFormartText("为设施分配职位", "为{0}分配{1}",
               result.GetName(), job.GetJobSlotName());
        }

        protected override void OnTrace()
        {
            OrganizationGUID = GetInputValue(nameof(OrganizationGUID), OrganizationGUID);
            if (Module<OrganizationModule>.Instance.
                TryGetOrgainzation<Organization>(OrganizationGUID, out var result))
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(result);

                // The page switch is skipped when the inspector panel does not exist; the
                // selection still happens.
                if (ObjectInspectorPanel.Instance)
                {

                    ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            Module<OrganizationModule>.Instance.OnJobChanged += CheckCondition;

            CheckCondition();
        }
        protected override void OnEnd()
        {
            base.OnEnd();

            Module<OrganizationModule>.Instance.OnJobChanged -= CheckCondition;
        }
        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();

            OrganizationGUID = GetInputValue(nameof(OrganizationGUID), OrganizationGUID);

            // Zero means no organization has been supplied; progress is left unchanged.
            if (OrganizationGUID == 0)
            {
                return;
            }

            if (!Module<OrganizationModule>.Instance.
                TryGetOrgainzation<Organization>(OrganizationGUID, out var result))
            {
                return;
            }
            if (result.TryGetJobSlot(JobKey, out var job))
            {
                // Progress is a 0 or 1 flag and can drop back to 0 if the slot empties before
                // completion; a missing slot leaves the value untouched.
                CurrentValue = job.MemberCount > 0 ? 1 : 0;
            }
        }
    }
}
