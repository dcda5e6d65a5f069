/*
 * Registers an organization as a dormitory with the commuting submodule while it is started, and
 * removes it on end. Exposes an inspector toggle for whether students join automatically. The
 * toggle value defaults to true in OnInit and is saved and loaded through the PO. Switching it on
 * asks the commuting submodule to set its auto-allocate flag.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.AssetNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs.OrganizationalNs
{
    public class DormitoryWidget : OrganizationWidget<DormitoryWidget.PO>
    {
        [Serializable]
        public class PO : OrganizationWidgetPO
        {
            public bool autoCheckIn;
        }

        public bool autoCheckIn { get; private set; }
        /// <summary>
        /// The first MutiplyJobSlot found among the organization's job slots during OnInit.
        /// </summary>
        public MutiplyJobSlot jobSlot { get; private set; }


        protected override void OnInit()
        {
            base.OnInit();
            
            autoCheckIn = true;

            jobSlot = CollectionUtility.FirstTWithGC<MutiplyJobSlot>(organization.JobSlotDict.Values);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<CharacterModule>.Instance.commutingSubModule.dormitories.Add(this);
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<CharacterModule>.Instance.commutingSubModule.dormitories.Remove(this);
        }

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<SimpleToggleOrgWidgetUI>("SimpleToggleOrgWidgetUI", 0)
            {
                OnCreated = t =>
                {
                    // The toggle shows the current autoCheckIn value and writes changes back
                    // through SetAutoCheckIn.
                    t.SetData(FrameworkNs.Framework.I18nMgr.GetText("学生自动加入"), autoCheckIn, SetAutoCheckIn);
                }
            });
        }

        void SetAutoCheckIn(bool value)
        {
            autoCheckIn = value;
            // Turning the option off only clears the field; turning it on also sets the
            // submodule's auto-allocate flag.
            if (value)
                Module<CharacterModule>.Instance.commutingSubModule.SetAutoAllocateFlag();
        }        
        
        protected override void OnLoadPO(PO po)
        {
            // A null PO keeps the current value.
            if (po == null)
            {
                return;
            }
            autoCheckIn = po.autoCheckIn;
        }

        protected override void OnSavePO(out PO po)
        {
            po = new PO
            {
                autoCheckIn = autoCheckIn,
            };
        }
    }
}
