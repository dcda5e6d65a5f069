/*
 * One slot of a ManagementWidget; it holds a GameItem and runs the management-core effects that
 * item carries. SetItem removes the item from any slot of the same widget that holds it, then
 * disables and drops the old effect instances. It then copies each of the item's templates,
 * initialises the copy with the widget's organization and job slot, enables it and keeps it. The
 * slot listens to the job slot's member changes and uses isLock to switch each effect off when
 * locked and back on when unlocked. OnDisable removes that listener.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.AssetNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.Management;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    public class ManagementCoreSlot
    {
        /// <summary>
        /// The owning widget; its slots, jobSlot, organization and Certificate array are read by
        /// this slot.
        /// </summary>
        [HideInInspector]
        public readonly ManagementWidget widget;
        public GameItem item { get; private set; }

        public List<ManagementCoreInstance> instanceDatas;

        /// <summary>
        /// Position used to pick widget.Certificate[index] in isLock.
        /// </summary>
        public int index;

        public ManagementCoreSlot(ManagementWidget widget)
        {
            this.widget = widget;
            // Subscribes only if the widget and its job slot exist at construction time; OnDisable
            // undoes it.
            if (widget != null)
            {
                var jobSlot = widget.jobSlot;
                if (jobSlot != null)
                {
                    jobSlot.OnMemberChanged += CheckState;
                }
            }
        }

        public void OnDisable()
        {
            if (widget != null)
            {
                var jobSlot = widget.jobSlot;
                if (jobSlot != null)
                {
                    jobSlot.OnMemberChanged -= CheckState;
                }
            }
        }

        private void CheckState()
        {
            if (instanceDatas != null)
            {
                foreach (var i in instanceDatas)
                {
                    // isLock is re-evaluated for each instance, and only instances whose enabled
                    // state disagrees are toggled.
                    if (isLock() && i.isEnable)
                    {
                        i.DisableEffect(widget.organization);
                    }
                    else if (!isLock() && !i.isEnable)
                    {
                        i.EnableEffect(widget.organization);
                    }
                }
            }
        }

        public void SetItem(GameItem item)
        {
            if (item != null)
            {
                // Any slot of the widget already holding this item, including this one, is emptied
                // first.
                foreach (var currentSlot in widget.slots)
                {
                    if (currentSlot.item == item)
                    {
                        currentSlot.RemoveItem();
                    }
                }
            }
            
            
            if (instanceDatas != null)
            {
                for (int i = 0; i < instanceDatas.Count; i++)
                {
                    // Each OnDisable is guarded, so one failing instance is logged and the rest
                    // are still disabled before the list is cleared.
                    try
                    {
                        instanceDatas[i].OnDisable();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    instanceDatas[i] = null;
                }
                instanceDatas.Clear();
                
            }
            this.item = item;
            if (this.item != null)
            {
                instanceDatas = new List<ManagementCoreInstance>();
                foreach (var templete in item.ManagerFunctionTempletes)
                {
                    try
                    {
                        // Each slot gets its own copy of the template, so enabling it here does
                        // not change the item's template objects.
                        var instanceData = (ManagementCoreInstance)SerializationUtility.CreateCopy(templete);
                        instanceData.Inlt(widget.organization, widget.jobSlot, widget);
                        instanceData.OnEnable();
                        instanceDatas.Add(instanceData);
                    }
                    catch (Exception e)
                    {
                        // A template that fails to copy or initialise is logged and skipped; the
                        // others are still added.
                        Debug.LogException(e);
                    }
                }
            }
        }

        public void RemoveItem()
        {
            // Instances are disabled but stay in instanceDatas until the next SetItem clears the
            // list.
            if (instanceDatas is not null)
            {
                foreach (var i in instanceDatas)
                {
                    i.OnDisable();
                }
            }
            
            this.item = null;
        }

        public bool HasMember()
        {
            // Only the first member counts; a null first member means no member.
            var members = widget.jobSlot.GetMembers();
            if (members.Count == 0)
            return false;
            return members[0] != null;
        }

        /// <summary>
        /// Locked when there is no member or the first member is null. A Staff member is locked
        /// only when a certificate is set at this index and the staff lacks its function. Any other
        /// job is unlocked. For example, with a Certificate array of length 2 and index 2, a Staff
        /// member is unlocked.
        /// </summary>
        public bool isLock()
        {
            var members = widget.jobSlot.GetMembers();
            if (members.Count == 0)
            {
                return true;
            }

            var member = members[0];
            if (member == null)
            {
                return true;
            }

            if (member.CharacterInfo.Job is Staff staff)
            {
                if (widget.Certificate == null)
                {
                    return false;
                }


                if (widget.Certificate.Length<=index)
                {
                    return false;
                }

                if (widget.Certificate[index] == null)
                {
                    return false;
                }
                
                if (staff.HasCertificateFunction(widget.Certificate[index].Id))
                {
                    return false;
                }

                return true;
            }
            else if (member.CharacterInfo.Job is Student)
            {
                return false;
            }

            return false;
        }
    }
    
    
}
