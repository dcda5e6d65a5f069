/*
 * Turns an organization into a research facility: on start it registers itself with
 * TechnologyModule and on end it unregisters. While active, it mirrors its IsWork flag onto the
 * map facility's visual state every update. For the inspector it appends a ResearchModuleBar that
 * is bound to this organization and widget. GetResearchers gathers every member of every job slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    public class ResearchWidget : OrganizationWidget
    {
        public bool IsWork { get; set; }
        #region 研究员绑定方法

        /// <summary>
        /// Appends to the caller's list without clearing it, so members from earlier calls stay. A
        /// null organization or an empty slot dictionary adds nothing.
        /// </summary>
        public void GetResearchers(List<CharacterEntity> characterEntities)
        {
            if (organization == null)
            {
                return;
            }

            if (organization.JobSlotDict.Count <= 0)
            {
                return;
            }

            foreach (var (key, jobSlot) in organization.JobSlotDict)
            {
                if (jobSlot.MemberCount > 0)
                {
                    foreach (CharacterEntity characterEntity in jobSlot.GetMembers())
                    {
                        characterEntities.Add(characterEntity);
                    }
                }
            }
        }

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            inspectorWidgetProviders.Add(UI_DataPageNull.InspectorWidgetProvider);
            // The provider builds a fresh ResearchModuleBar instance each time it runs and hands
            // it both the organization and this widget.
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
            {
                GameObject instance = ObjectTable.GetUIDataInstance("ResearchModuleBar", UILayer.MiddleUI);
                var script = instance.GetComponent<ResearchModuleBar>();
                script.SetData(organization, this);
                return instance;
            }, 0));
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<TechnologyModule>.Instance.RegisterResearch(organization, this);
        }

        protected override void OnUpdate(float deltaTime)
        {
            // While working, the facility is forced into the research state. When work stops, the
            // override is cleared only if the facility is currently in that research state, so any
            // other override stays in place.
            if (IsWork)
                organization.MapFacility.SetOverrideState(ResearchFacilityState.State);
            else if (organization.MapFacility.FacilityState == ResearchFacilityState.State)
                organization.MapFacility.SetOverrideState(null);
        }

        protected override void OnEnd()
        {
            Module<TechnologyModule>.Instance.UnregisterResearch(organization, this);
            base.OnEnd();
        }

        #endregion
    }
}
