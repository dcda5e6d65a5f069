/*
 * Adds one integer modifier to the BaseBearStressAddtion property of child organizations while
 * this management effect is active. The base ManagementCoreInstance calls EnableEffect and
 * DisableEffect once for each child. Each call registers or unregisters the same modifyer
 * instance, so enable and disable must see the same settings to stay paired. With allOrganiztaiion
 * set, every Organization child is affected; otherwise only children whose TemplateId appears in
 * templeteIds are affected. Children that are not Organization instances are skipped.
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
    public class BaseBearStressAddition : ManagementCoreInstance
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
        /// Fills templeteIds from the legacy templete string array by passing each entry through
        /// Utilities.ConvertGuid2Int64. It does this only when templeteIds is null or empty, so ids
        /// already set are never overwritten.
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
                    aaa.BaseBearStressAddtion.RegisterModifier(modifyer);
                    return;
                }
                // RegisterModifier is called once for each matching entry, so an id listed twice
                // calls it twice for the same organization. A null list affects nothing.
                if (templeteIds != null)
                    foreach (var item in templeteIds)
                    {
                        if (allOrganiztaiion || obj.TemplateId == item)
                            aaa.BaseBearStressAddtion.RegisterModifier(modifyer);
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
                    aaa.BaseBearStressAddtion.UnregisterModifier(modifyer);
                    return;
                }
                if (templeteIds != null)
                    foreach (var item in templeteIds)
                    {
                        if (allOrganiztaiion || obj.TemplateId == item)
                            aaa.BaseBearStressAddtion.UnregisterModifier(modifyer);
                    }
            }
        }
    }
}
