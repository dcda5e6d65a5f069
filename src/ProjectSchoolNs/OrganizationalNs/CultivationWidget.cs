/*
 * Keeps a list of cultivation plans for an organization, advances them over time and saves them.
 * When there is no save data, CultivationPlansCount blank plans are created. Otherwise one plan is
 * built per saved record, with its teacher looked up by character id. OnInit fills the list only
 * if loading did not, and registers the widget with CultivationModule; OnRelease unregisters it.
 * Each update, while time is not at rest and the organization has a map facility, cultivating
 * plans advance by deltaTime and paused plans resume. OnEnd pauses cultivating plans and OnStart
 * resumes every plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

using Random = UnityEngine.Random;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public class CultivationWidget : OrganizationWidget<CultivationWidget.CultivationWidgetPO>
    {
        [Serializable]
        public class CultivationWidgetPO : OrganizationWidgetPO
        {
            /// <summary>
            /// One record per plan, written in the same order as CultivationPlans.
            /// </summary>
            public List<CultivationPlanPO> savePlandata;
        }

        [Serializable]
        public struct CultivationPlanPO
        {
            /// <summary>
            /// 0 means the plan has no teacher.
            /// </summary>
            public long teacherId;
            public float progress;
            public StaffAbilityType type;
            public int count;
            public int needCount;
        }

        /// <summary>
        /// Number of blank plans created when there is no saved plan data.
        /// </summary>
        public int CultivationPlansCount;

        /// <summary>
        /// Not serialized directly; rebuilt from savePlandata in OnLoadPO, or as blank plans in
        /// OnInit.
        /// </summary>
        [NonSerialized]
        public List<CultivationPlan> CultivationPlans;

        protected override void OnLoadPO(CultivationWidgetPO po)
        {
            CultivationPlans = new List<CultivationPlan>();
            var planPOs = po.savePlandata;
            // A null or empty save list yields the same blank plans OnInit would create.
            if (planPOs == null || planPOs.Count <= 0)
            {
                for (int i = 0; i < CultivationPlansCount; i++)
                {
                    CultivationPlan plan = new CultivationPlan(this);
                    CultivationPlans.Add(plan);
                }
                return;
            }
            foreach (var planPO in po.savePlandata)
            {
                CultivationPlan plan = new CultivationPlan(this);
                // A teacher is restored only when the id is non-zero, the character still exists
                // and its job is Staff. Otherwise the plan stays blank, but its counts are still
                // restored below.
                if (planPO.teacherId != 0 && FrameworkNs.Module<CharacterModule>.Instance.TryGetCharacterEntity(planPO.teacherId, out var characterEntity))
                {
                    CharacterNs.Staff staff = characterEntity.Job as CharacterNs.Staff;
                    if (staff != null)
                    {
                        plan.OnLoad(staff, planPO.type, planPO.progress);
                    }
                }
                plan.count = planPO.count;
                // A stored needCount of 0, the field's default, loads as 1.
                if(planPO.needCount == 0)
                    plan.needCount = 1;
                else
                {
                    plan.needCount = planPO.needCount;
                }
                CultivationPlans.Add(plan);
            }
        }

        protected override void OnSavePO(out CultivationWidgetPO data)
        {
            data = new CultivationWidgetPO();
            data.savePlandata = new List<CultivationPlanPO>();
            foreach (var plan in CultivationPlans)
            {
                var planPO = new CultivationPlanPO();
                if (plan.Staff!=null)
                {
                    // Saves the character entity id, which OnLoadPO looks up again with
                    // TryGetCharacterEntity.
                    planPO.teacherId = plan.Staff.CharacterEntity.Id;
                }
                else
                {
                    planPO.teacherId = 0;
                }

                planPO.type = plan.type;
                planPO.progress = plan.progress;
                planPO.needCount = plan.needCount;
                planPO.count = plan.count;
                data.savePlandata.Add(planPO);
            }
        }

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<UI_DataPageNull>("DataPageNull", 2));
            // The cultivation bar receives this widget on creation, so it can read
            // CultivationPlans.
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<UI_CultivationWidgetBar>("UI_CultivationWidgetBarV2", 0) { OnCreated = (t) =>{t.SetData(this);} });
        }

        public float speed = 100.0f;
        public float growUp = 2.0f;

        protected override void OnInit()
        {
            base.OnInit();
            // Only creates blank plans when OnLoadPO has not already built the list, so loaded
            // plans are kept.
            if (CultivationPlans == null)
            {
                CultivationPlans = new List<CultivationPlan>();
                for (int i = 0; i < CultivationPlansCount; i++)
                {
                    CultivationPlan  plan= new CultivationPlan(this);
                    CultivationPlans.Add(plan);
                }
            }
            // Paired with UnregisterWidget in OnRelease.
            Module<CultivationModule>.Instance.RegisterWidget(organization, this);
        }

        protected override void OnRelease()
        {
            base.OnRelease();
            Module<CultivationModule>.Instance.UnregisterWidget(organization, this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            foreach (var plan in CultivationPlans)
            {
                plan.OnCultivationResuame();
            }
        }

        protected override void OnUpdate(float deltaTime)
        {
            // During rest time, plans neither advance nor resume.
            if (Module<TimeModule>.Instance.IsRest)
            {
                return;
            }
            if (organization == null)
            {
                return;
            }
            if (organization.MapFacility == null)
            {
                return;
            }
            if (CultivationPlans == null)
            {
                return;
            }
            // The count is read once before the loop, so plans appended during the loop are not
            // visited this pass.
            for (int i = CultivationPlans.Count, i_cnt = 0; i_cnt < i; i_cnt++)
            {
                var c = CultivationPlans[i_cnt];
                if (c != null)
                {
                    if (c.State == CultivationPlanState.cultivating)
                    {
                        c.OnCultivationUpdate(deltaTime);
                    }
                    // The checks run one after the other, so a plan that switches to pause during
                    // its update is resumed in the same pass.
                    if (c.State == CultivationPlanState.pause)
                    {
                        c.OnCultivationResuame();
                    }
                }
            }
        }

        protected override void OnEnd()
        {
            foreach (var plan in CultivationPlans)
            {
                if (plan.State == CultivationPlanState.cultivating)
                {
                    // Only cultivating plans are paused; the OnStart after it resumes every plan.
                    plan.OnCultivationPause();
                }
            }
            base.OnEnd();
        }


        public void Register(CharacterEntity characterEntity)
        {

        }

        public void Unregister(CharacterEntity characterEntity)
        {

        }
    }
}
