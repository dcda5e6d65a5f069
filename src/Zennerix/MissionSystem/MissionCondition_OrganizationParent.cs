/*
 * Checks whether organizations made from one template sit under a given parent template in the
 * organization chart. Depending on allOrg, at least one of them or all of them must be placed this
 * way. The condition is binary: OnStart resets CurrentValue to 0 and TargetValue to 1, and a check
 * sets CurrentValue to the target once the placement holds. Any organization connection change
 * re-runs CheckCondition, and both OnEnd and OnReleaseNode unsubscribe. After deserialization,
 * legacy GUID string fields are converted into the long template ids.
 */
using System;
using UnityEngine;
using ProjectSchoolNs.OrganizationalNs;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityExtensions;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_OrganizationParent: ConditionNode
    {
        /// <summary>
        /// Obsolete GUID form of OrgId. It stays serialized so older data can still be read, and
        /// OnAfterDeserialize migrates it.
        /// </summary>
        [HideInInspector]
        [Obsolete]
        [SerializeField]
        string OrganizationId;

        [HideInInspector]
        [Obsolete]
        [SerializeField]
        public string OrganizationParentId;

        [OrganizationSelector]
        public long OrgId;

        [OrganizationSelector]
        public long OrgParentId;

        public bool allOrg;

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // Migration only runs while the long id is still 0, so an id that is already set is
            // never overwritten by the legacy string.
            if (OrgId == 0 && !string.IsNullOrEmpty(OrganizationId))
            {
                OrgId = Utilities.ConvertGuid2Int64(OrganizationId);
            }
            if (OrgParentId == 0 && !string.IsNullOrEmpty(OrganizationParentId))
            {
                OrgParentId = Utilities.ConvertGuid2Int64(OrganizationParentId);
            }
        }
        
        protected override void OnStart() {
            base.OnStart();
            this.CurrentValue = 0;
            this.TargetValue = 1;
            FrameworkNs.Module<OrganizationModule>.Instance.OnOrganizationConnectionChanged += OnOrganizationConnectionChanged;
            this.CheckCondition();
        }

        void OnOrganizationConnectionChanged(OrganizationBase obj)
        {
            CheckCondition();
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            // orgs receives the placed organizations created from the OrgId template.
            Module<OrganizationModule>.Instance.TryGetOrgainzations(OrgId, out var orgs);
            // In this branch every checked organization must have the parent template somewhere up
            // its ancestor chain. A single miss returns and leaves CurrentValue unchanged. If
            // there are no organizations, the loop does nothing and the condition is treated as
            // met.
            if (allOrg)
            {
                foreach (var organizationBase in orgs)
                {
                    // When OrgParentId is 0, organizations without a parent are skipped instead of
                    // being checked.
                    if (OrgParentId !=0 || organizationBase.GetParent())
                    {
                        if (!CheckInParent(organizationBase))
                        {
                            //没达成
                            return;
                        }
                    }
                }

                //达成
                CurrentValue = TargetValue;
            }
            else
            {
                foreach (var organizationBase in orgs)
                {
                    // One organization is enough. With OrgParentId 0 that can be a top-level
                    // organization with no parent; otherwise it is one whose ancestor chain
                    // contains the parent template.
                    if ((OrgParentId == 0 && organizationBase.GetParent() == null) || CheckInParent(organizationBase))
                    {
                        CurrentValue = TargetValue;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Walks up GetParent() recursively and succeeds at the first ancestor whose TemplateId
        /// equals OrgParentId, so indirect management also counts. Example: for A under B under C,
        /// with OrgParentId set to C's template, B fails and C succeeds. Reaching a root without a
        /// match returns false.
        /// </summary>
        private bool CheckInParent(OrganizationBase organizationBase)
        {
            var p = organizationBase.GetParent();
            if(p == null)
                return false;
            if(p.TemplateId == OrgParentId)
            {
                return true;
            }
            
            return CheckInParent(p);
        }

        protected override void OnEnd() {
            FrameworkNs.Module<OrganizationModule>.Instance.OnOrganizationConnectionChanged -= OnOrganizationConnectionChanged;
            base.OnEnd();
        }

        /// <summary>
        /// Also unsubscribes on release, so a node discarded without OnEnd stops receiving
        /// connection events.
        /// </summary>
        protected override void OnReleaseNode()
        {
            FrameworkNs.Module<OrganizationModule>.Instance.OnOrganizationConnectionChanged -= OnOrganizationConnectionChanged;
            base.OnReleaseNode();
        }

        protected override string OnGetMissionText()
        {
            string orgName = "";
            string orgParentName = "";
            // A template id that cannot be resolved leaves its name as an empty string in the
            // text.
            if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(OrgId, out var organization))
            {
                orgName = organization.GetOrganizationTemplateName();
            }
            if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(OrgParentId, out var parent))
            {
                orgParentName = parent.GetOrganizationTemplateName();
            }

             if (allOrg)
             {
                return FrameworkNs.Framework.I18nMgr.GetFormartText("任务项：组织关系所有", "调整组织图使{0}管理所有{1}", orgParentName, orgName);

             }
             else
             {
                return FrameworkNs.Framework.I18nMgr.GetFormartText("任务项：组织关系1个", "调整组织图使{0}管理至少1个{1}", orgParentName, orgName);
             }
        }
        
        /// <summary>
        /// Clears the UI state stack, opens the organization panel and adds a prompt box keyed by a
        /// fixed label.
        /// </summary>
        protected override void OnTrace() {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.OrganizationPanel);
            CommonUIToolKit.AddPromptBox("管理按钮");

        }
    }
}
