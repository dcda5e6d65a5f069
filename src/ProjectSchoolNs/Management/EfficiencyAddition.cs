/*
 * Adds one float modifier to the efficiencyAddtion property of child organizations while the
 * management effect is on. EfficiencyAddition chooses children by allOrganiztaiion or by a
 * TemplateId listed in templeteIds. EnableEffect registers modifyer and DisableEffect unregisters
 * the same instance. SmallClassAddition overrides both methods without calling base. It applies
 * the modifier only to Class children whose member count is within a limit, and it ignores the
 * template settings.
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
    public class EfficiencyAddition : ManagementCoreInstance, ISerializationCallbackReceiver
    {
        public MathFloatPropertyModifier modifyer;

        [Obsolete]
        [SerializeField, HideInInspector]
        private string[] templete;

        public bool allOrganiztaiion = false;
        [OrganizationSelector]
        public long[] templeteIds;


        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Rebuilds templeteIds from the obsolete string ids through Utilities.ConvertGuid2Int64,
        /// and only when templeteIds is null or empty.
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
                    aaa.efficiencyAddtion.RegisterModifier(modifyer);
                    return;
                }
                // Each matching entry makes one RegisterModifier call, so duplicate ids call it
                // again. DisableEffect repeats the same loop to unregister.
                if (templeteIds != null)
                    foreach (var item in templeteIds)
                    {
                        if (allOrganiztaiion || obj.TemplateId == item)
                            aaa.efficiencyAddtion.RegisterModifier(modifyer);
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
                    aaa.efficiencyAddtion.UnregisterModifier(modifyer);
                    return;
                }

                if (templeteIds != null)
                    foreach (var item in templeteIds)
                    {
                        if (allOrganiztaiion || obj.TemplateId == item)
                            aaa.efficiencyAddtion.UnregisterModifier(modifyer);
                    }
            }
        }
    }

    /// <summary>
    /// Does not call the base methods, so allOrganiztaiion and templeteIds have no effect here.
    /// Only Class children are considered.
    /// </summary>
    [Serializable]
    public class SmallClassAddition : EfficiencyAddition
    {
        public int classMemberCountLimit;
        
        public override void EnableEffect(OrganizationBase obj)
        {
            if (obj is Class aaa)
            {
                // The member count is checked once, when the effect is enabled. For example, with
                // classMemberCountLimit 20, a class of 20 members gets the modifier and a class of
                // 21 does not. Later changes in membership do not re-check it.
                if (aaa.ClassMember.MemberCount <= classMemberCountLimit)
                {
                    aaa.efficiencyAddtion.RegisterModifier(modifyer);
                }
            }
        }

        public override void DisableEffect(OrganizationBase obj)
        {
            // Unregisters for every Class without re-checking the count. A class that never
            // qualified or has since grown still gets the UnregisterModifier call.
            if (obj is Class aaa)
            {
                aaa.efficiencyAddtion.UnregisterModifier(modifyer);
            }
        }
    }
}
