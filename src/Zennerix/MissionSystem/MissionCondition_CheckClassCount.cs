/*
 * Met when the number of classes at a given grade reaches count. It recounts on each
 * organization-open notification, and CheckIsTrue refreshes CurrentValue as it counts.
 */
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using System;
using System.Linq;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidthAttribute(500)]
    public class MissionCondition_CheckClassCount : ConditionNode
    {
        /// <summary>
        /// The tooltip range 1 to 3 is only an editor hint. The code does not check it.
        /// </summary>
        [Tooltip("[1, 3]")]
        public int grade = 1;

        public int count = 1;

        protected override string OnGetMissionText()
        {
            return Framework.I18nMgr.GetFormartText("任务项：检查年级教室数量", "建造{0}个{1}年级教室", count, grade);
        }

        protected override void OnStart()
        {
            base.OnStart();
            TargetValue = count;
            // Checked before subscribing, so classes that already exist count straight away.
            CheckCondition();
            Module<OrganizationModule>.Instance.OnOrganizationOpen += OnOrganizationOpen;
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<OrganizationModule>.Instance.OnOrganizationOpen -= OnOrganizationOpen;
        }

        protected override void OnReleaseNode()
        {
            // Also removed on release. Removing a handler that is not attached leaves a C# event
            // unchanged.
            Module<OrganizationModule>.Instance.OnOrganizationOpen -= OnOrganizationOpen;
            base.OnReleaseNode();
        }

        private void OnOrganizationOpen(Organization obj)
        {
            CheckCondition();
        }

        public override bool CheckIsTrue()
        {
            // For example, classes with gridLevel 1, 1 and 2 with grade 1 give CurrentValue 2.
            // With count 3 the result is false.
            CurrentValue = Module<OrganizationModule>.Instance.ClassSubModule.ClassList
                .Count(c => c.gridLevel == grade);
            return CurrentValue >= count;
        }
    }
}
