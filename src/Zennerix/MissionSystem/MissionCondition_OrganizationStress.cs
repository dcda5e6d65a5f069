/*
 * Watches the organizations of one template and compares each one's stress ratio,
 * BearStress.Difficulty divided by BearStress.Ability, with StressLimmit using the chosen
 * comparison. The condition is binary: CurrentValue becomes 1 when the comparison holds and 0 when
 * it does not. Two paths feed it. An hourly scan passes if any organization of the template
 * satisfies the comparison, while stress sub-module events re-evaluate only the organization they
 * report. OnStart subscribes to both paths and checks at once; OnEnd removes every subscription.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_OrganizationStress : ConditionNode
    {
        /// <summary>
        /// Obsolete GUID form of TempleteId; OnAfterDeserialize converts it only while TempleteId
        /// is still 0.
        /// </summary>
        [SerializeField] [HideInInspector] [Obsolete]
        private string TempleteGuid;
        
        [OrganizationSelector]
        public long TempleteId;

        /// <summary>
        /// Threshold for the Difficulty / Ability ratio, applied according to comparision.
        /// </summary>
        public float StressLimmit;

        public Comparision comparision;

        

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            if (TempleteId == 0 && !string.IsNullOrEmpty(TempleteGuid))
            {
                TempleteId = FrameworkNs.UtilitiesNs.Utilities.ConvertGuid2Int64(TempleteGuid);
            }
        }

        protected override string OnGetMissionText()
        {
            switch (comparision)
            {
                case Comparision.Equal:
                    break;
                case Comparision.NotEqual:
                    break;
                case Comparision.Greater:
                    break;
                case Comparision.GreaterOrEqual:
                    break;
                case Comparision.Less:
                    break;
                case Comparision.LessOrEqual:
                    break;
            }
            string orgName = "";
            // The text uses the template's name, which stays empty when the template cannot be
            // resolved.
            if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(TempleteId, out var organization))
            {
                orgName = organization.GetName();
            }
            return Framework.I18nMgr.GetFormartText("让X设施压力恢复正常", "让{0}压力恢复正常", orgName);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The hour event uses AddListener, while the stress sub-module events below use += and
            // all route to CheckCurrent.
            Module<TimeModule>.Instance.OnHourChanged.AddListener(OnHourChanged);
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnManaged+= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressNormal+= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressOverflow+= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressRecover+= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressCrash+= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressCrashRecover+= CheckCurrent;
            CheckCondition();
        }

        private void OnHourChanged(int pre, int cur)
        {
            var isok = false;
            
            
            if (Module<OrganizationModule>.Instance.TryGetOrgainzations(TempleteId, out var organiatinobj))
            {
                for (var i = 0; i < organiatinobj.Count; i++)
                {
                    // Results are ORed across all organizations, so one passing organization gives
                    // CurrentValue 1. A failed lookup or an empty list gives 0.
                    isok |= CheckOrganization(organiatinobj[i]);
                }
            }

            CurrentValue = isok ? 1 : 0;
            CheckCondition();
        }

        void CheckCurrent(Organization obj)
        {
            // Events for null or for other templates are ignored. The reported organization alone
            // decides the value, so it can set CurrentValue to 0 even when another organization of
            // the template would pass; the next hourly scan corrects this.
            if(obj != null && obj.TemplateId == TempleteId)
            {
                CurrentValue = CheckOrganization(obj) ? 1 : 0;
                CheckCondition();
            }
        }

        bool CheckOrganization(OrganizationBase organization)
        {
            var isok = false;
            // The explicit cast throws InvalidCastException for any OrganizationBase that is not
            // an Organization.
            Organization org = (Organization) organization;
            switch (comparision)
            {
                case Comparision.Equal:
                    // Example: Difficulty 40 and Ability 20 give a ratio of 2. With Greater and
                    // StressLimmit 1.5 the check passes; with LessOrEqual it fails.
                    isok = org.BearStress.Difficulty / org.BearStress.Ability == StressLimmit;
                    break;
                case Comparision.NotEqual:
                    isok = org.BearStress.Difficulty / org.BearStress.Ability != StressLimmit;
                    break;
                case Comparision.Greater:
                    isok = org.BearStress.Difficulty / org.BearStress.Ability > StressLimmit;
                    break;
                case Comparision.GreaterOrEqual:
                    isok = org.BearStress.Difficulty / org.BearStress.Ability >= StressLimmit;
                    break;
                case Comparision.Less:
                    isok = org.BearStress.Difficulty / org.BearStress.Ability < StressLimmit;
                    break;
                case Comparision.LessOrEqual:
                    isok = org.BearStress.Difficulty / org.BearStress.Ability <= StressLimmit;
                    break;
            }

            return isok;
        }

        protected override void OnEnd() {
            base.OnEnd();
            Module<TimeModule>.Instance.OnHourChanged.RemoveListener(OnHourChanged);
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnManaged-= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressNormal-= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressOverflow-= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressRecover-= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressCrash-= CheckCurrent;
            Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressCrashRecover-= CheckCurrent;
        }

        protected override void OnTrace()
        {
            base.OnTrace();
            //调整组织面板
            if (Module<OrganizationModule>.Instance.TryGetOrgainzations(TempleteId, out var organiatinobj))
            {
                if (organiatinobj.Count > 0)
                {
                    // Selects the first organization of the template on the map, if there is one,
                    // before the organization panel opens.
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(organiatinobj[0] as Organization);
                }
            }
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.OrganizationPanel);
        }
    }
}
