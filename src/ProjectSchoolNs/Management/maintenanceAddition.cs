/*
 * Adds one float modifier to the maintenanceCostByProperty property of child organizations while
 * the management effect is on. The base class calls EnableEffect and DisableEffect for each child,
 * including children added or removed later. With allOrganiztaiion set, every Organization child
 * is affected. Otherwise only children whose TemplateId is listed in templeteIds are affected.
 * Enable registers the modifyer instance and disable unregisters that same instance, so both must
 * select the same children.
 */
using System;
using System.Linq;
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
    public class maintenanceAddition : ManagementCoreInstance, ISerializationCallbackReceiver
    {
        public MathFloatPropertyModifier modifyer;

        [Obsolete]
        [SerializeField, HideInInspector]
        private string[] templete;

        public bool allOrganiztaiion;
        [OrganizationSelector]
        public long[] templeteIds;

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Copies the obsolete string ids into templeteIds through Utilities.ConvertGuid2Int64. It
        /// does so only when templeteIds is null or empty, so values set on the new field are kept.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (templeteIds == null || templeteIds.Length == 0)
            {
                if (templete != null && templete.Length != 0)
                {
                    templeteIds = templete.Select(Utilities.ConvertGuid2Int64).ToArray();
                }
            }
        }

        public override void EnableEffect(OrganizationBase obj)
        {
            base.EnableEffect(obj);
            if (obj is Organization aaa)
            {
                if (allOrganiztaiion)
                {
                    aaa.maintenanceCostByProperty.RegisterModifier(modifyer);
                    return;
                }
                
                // A null list affects nothing. Each entry equal to this child's TemplateId calls
                // RegisterModifier once, so a repeated id calls it again.
                if (templeteIds != null)
                    foreach (var item in templeteIds)
                    {
                        if (allOrganiztaiion || obj.TemplateId == item)
                            aaa.maintenanceCostByProperty.RegisterModifier(modifyer);
                    }
            }
        }

        public override void DisableEffect(OrganizationBase obj)
        {
            base.DisableEffect(obj);

            if (obj is Organization aaa)
            {
                if (allOrganiztaiion)
                {
                    aaa.maintenanceCostByProperty.UnregisterModifier(modifyer);
                    return;
                }
                
                // Uses the same matching as enable, one UnregisterModifier call per matching
                // entry. Editing templeteIds between enable and disable would leave the register
                // and unregister calls unbalanced.
                if (templeteIds != null)
                    foreach (var item in templeteIds)
                    {
                        if (allOrganiztaiion || obj.TemplateId == item)
                            aaa.maintenanceCostByProperty.UnregisterModifier(modifyer);
                    }
            }
        }
    }
}
