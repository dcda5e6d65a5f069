/*
 * Base for management effects that act on the children of an owning organization. Inlt stores the
 * organization, job slot and widget, and must run before OnEnable, which reads
 * organization.childs. OnEnable applies EnableEffect to existing children and then follows
 * OnChildAdd and OnChildRemove, so children added or removed later gain or lose the effect.
 * OnDisable undoes each child and unsubscribes. Subclasses put their real work in EnableEffect and
 * DisableEffect.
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
    [PersistentObject]
    public abstract class ManagementCoreInstance
    {
        public Sprite icon;
        /// <summary>
        /// These runtime links are not serialized. They hold values only after Inlt has been
        /// called.
        /// </summary>
        [NonSerialized]
        public bool isEnable;
        [NonSerialized]
        public Organization organization;
        [NonSerialized]
        public JobSlot job;
        [NonSerialized]
        public ManagementWidget widget;


        public void Inlt(Organization current, JobSlot job, ManagementWidget widget)
        {
            this.organization = current;
            this.job = job;
            this.widget = widget;
        }

        /// <summary>
        /// The isEnable guard stops a second OnEnable from reapplying effects and subscribing the
        /// handlers twice.
        /// </summary>
        public virtual void OnEnable()
        {
            if (isEnable)
                return;
            isEnable = true;
            foreach (var child in organization.childs)
            {
                EnableEffect(child);
            }

            organization.OnChildRemove += DisableEffect;
            organization.OnChildAdd += EnableEffect;
        }

        public virtual void EnableEffect(OrganizationBase obj)
        {
        }

        public virtual void DisableEffect(OrganizationBase obj)
        {
        }


        /// <summary>
        /// Clears the flag and reverses every child's effect before unsubscribing.
        /// </summary>
        public virtual void OnDisable()
        {
            isEnable = false;

            foreach (var child in organization.childs)
            {
                DisableEffect(child);
            }

            organization.OnChildRemove -= DisableEffect;
            organization.OnChildAdd -= EnableEffect;
        }
    }
}
