/*
 * Adds one integer modifier to the BaseGiveStressAddtion property of child organizations while
 * this management effect is active. It has the same selection rules as the bear-stress variant.
 * allOrganiztaiion affects every Organization child; otherwise a child is affected only when its
 * TemplateId is in templeteIds. EnableEffect registers modifyer and DisableEffect unregisters the
 * same instance. The base class drives both calls for each child added to or removed from the
 * owning organization.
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
    public class BaseGiveStressAddition : ManagementCoreInstance
    {
        public MathIntPropertyModifier modifyer;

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
        /// Converts the legacy string ids into templeteIds through Utilities.ConvertGuid2Int64, and
        /// only when templeteIds is null or empty. A non-empty templeteIds always wins over the old
        /// data.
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
                    aaa.BaseGiveStressAddtion.RegisterModifier(modifyer);
                    return;
                }
                // Each entry equal to this child's TemplateId leads to one RegisterModifier call.
                // A repeated id therefore calls it more than once, and DisableEffect makes the
                // matching number of unregister calls.
                if (templeteIds != null)
                    foreach (var item in templeteIds)
                    {
                        if (allOrganiztaiion || obj.TemplateId == item)
                            aaa.BaseGiveStressAddtion.RegisterModifier(modifyer);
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
                    aaa.BaseGiveStressAddtion.UnregisterModifier(modifyer);
                    return;
                }
                // Mirrors the enable loop with one UnregisterModifier call per matching entry, so
                // the calls stay balanced only if templeteIds is unchanged between enable and
                // disable.
                if (templeteIds != null)
                    foreach (var item in templeteIds)
                    {
                        if (allOrganiztaiion || obj.TemplateId == item)
                            aaa.BaseGiveStressAddtion.UnregisterModifier(modifyer);
                    }
            }
        }
    }
}
