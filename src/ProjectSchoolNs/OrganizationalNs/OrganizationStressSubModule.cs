/*
 * Tracks which organizations are managed, in stress overflow or crashed, using three sets. Each
 * Set method moves an organization into or out of those sets, raises the matching per-organization
 * event and marks the module changed. OnUpdate turns any number of changes since the last update
 * into a single OnChanged call. When the owning module removes an organization, it is dropped from
 * every set that held it, and the matching normal or recovery event fires.
 */
using System;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using System.Collections.Generic;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    public class OrganizationStressSubModule : OrganizationSubModule, IUpdatable
    {
        public Action<Organization> OnManaged;
        public Action<Organization> OnStressNormal;
        public Action<Organization> OnStressOverflow;
        public Action<Organization> OnStressRecover;
        public Action<Organization> OnStressCrash;
        public Action<Organization> OnStressCrashRecover;
        public Action<Organization> OnStressChange;

        /// <summary>
        /// All three sets are created in OnLoad and are null before it.
        /// </summary>
        public HashSet<Organization> ManagedOrganization;
        public HashSet<Organization> OverflowOrganization;
        public HashSet<Organization> CrashOrganization;

        private bool isChanged = false;
        public Action OnChanged;

        protected override void OnLoad()
        {
            base.OnLoad();
            ManagedOrganization = new();
            OverflowOrganization = new();
            CrashOrganization = new();
            // Paired with the unsubscribe in OnUnload.
            Owner.OnOrganizationRemove += OnOrganizationRemove;
        }

        protected override void OnUnload()
        {
            Owner.OnOrganizationRemove -= OnOrganizationRemove;
            base.OnUnload();
        }

        private void OnOrganizationRemove(OrganizationBase obj)
        {
            // Removals of anything other than an Organization are ignored.
            if (obj is not Organization organization) return;
            // Remove returns true only if the organization was present, so only the sets it was in
            // raise events.
            if (ManagedOrganization.Remove(organization))
            {
                isChanged = true;
                OnStressNormal?.Invoke(organization);
            }
            if (OverflowOrganization.Remove(organization))
            {
                isChanged = true;
                OnStressRecover?.Invoke(organization);
            }
            if (CrashOrganization.Remove(organization))
            {
                isChanged = true;
                OnStressCrashRecover?.Invoke(organization);
            }
        }

        /// <summary>
        /// Managed clears overflow and crash. The event fires even if the organization was already
        /// managed.
        /// </summary>
        public void SetManaged(Organization organization)
        {
            isChanged = true;
            OverflowOrganization.Remove(organization);
            CrashOrganization.Remove(organization);
            ManagedOrganization.Add(organization);
            OnManaged?.Invoke(organization);
        }

        /// <summary>
        /// Only leaves the managed set; overflow and crash membership are untouched.
        /// </summary>
        public void SetStressNormal(Organization organization)
        {
            isChanged = true;
            ManagedOrganization.Remove(organization);
            OnStressNormal?.Invoke(organization);
        }

        /// <summary>
        /// Overflow and crash exclude each other: each of these setters removes the organization
        /// from the other set.
        /// </summary>
        public void SetStressOverflow(Organization organization)
        {
            isChanged = true;
            ManagedOrganization.Remove(organization);
            CrashOrganization.Remove(organization);

            OverflowOrganization.Add(organization);
            OnStressOverflow?.Invoke(organization);
        }

        public void SetStressRecover(Organization organization)
        {
            isChanged = true;
            OverflowOrganization.Remove(organization);
            OnStressRecover?.Invoke(organization);
        }


        public void SetStressCrash(Organization organization)
        {
            isChanged = true;

            ManagedOrganization.Remove(organization);
            OverflowOrganization.Remove(organization);
            CrashOrganization.Add(organization);

            OnStressCrash?.Invoke(organization);
        }

        /// <summary>
        /// Leaves only the crash set; the recover event fires even if the organization was not
        /// crashed.
        /// </summary>
        public void SetStressCrashRecover(Organization organization)
        {
            isChanged = true;
            CrashOrganization.Remove(organization);
            OnStressCrashRecover?.Invoke(organization);
        }

        /// <summary>
        /// Several Set calls between two updates, for example three in one frame, produce one
        /// OnChanged call.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (isChanged)
            {
                isChanged = false;
                OnChanged?.Invoke();
            }
        }
    }
}
