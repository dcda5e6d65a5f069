/*
 * Swaps the owning organization's group schedule while the effect is active. It counts how many
 * children have been enabled. The first enable sets GroupSchedule on the owner, not on the child.
 * When the count drops back to zero, the schedule from the organization's template is restored.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TagBuffNs;
using FrameworkNs.Serializtion;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.Management
{
    [Serializable]
    public class OrganizationSchedule : ManagementCoreInstance
    {
        public Schedule schedule;

        [NonSerialized] private int enabledCount;

        public override void EnableEffect(OrganizationBase obj)
        {
            base.EnableEffect(obj);
            enabledCount++;

            if (organization is CommonOrganization cc)
            {
                cc.GroupSchedule = schedule;
            }
        }

        public override void DisableEffect(OrganizationBase obj)
        {
            base.DisableEffect(obj);
            if (enabledCount > 0) enabledCount--;

            // For example, after three children are enabled the count is 3. Removing two leaves it
            // at 1 and keeps the custom schedule. Removing the third brings it to 0, and
            // ScheduleInstance is taken from the template again.
            if (enabledCount == 0 && organization is CommonOrganization cc)
            {
                var temp = FrameworkNs.Module<OrganizationModule>.Instance.GetOrganizationTemplete(cc.TemplateId) as Organization;
                cc.ScheduleInstance = temp.Schedule;
            }
        }
    }
}
