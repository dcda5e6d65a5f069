/*
 * Tracks how many items of one template are currently in the school bag and compares that number
 * with needCount. Pickups are not summed. Instead, OnStart and every bag-change event recount the
 * whole bag, and the OnCheckCondition override copies that count into CurrentValue. Items leaving
 * the bag therefore lower the progress again.
 */
using System;
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth( 500 )]
    public class MissionCondition_PickupGameItem: ConditionNode
    {
        /// <summary>
        /// Result of the last recount of bag items whose template Id equals ItemType.Id.
        /// </summary>
        private int count = 0;
        
        public GameItem ItemType;

        public int needCount;

        

        public bool focusTarget;
        
        public override bool ShowProgressText
        {
            get
            {
                return true;
            }
        }
        private int Index;

        protected override string OnGetMissionText()
        {
            string ItemName = ItemType.GetName();
            return Framework.I18nMgr.GetFormartText("拾取X个物品", "拾取{0}个{1}", TargetValue, ItemName);
        }

        protected override void OnTrace()
        {
            // Reads the value connected to the node's "focusTarget" input port, not the bool field
            // of the same name. When the port yields null, nothing is focused.
            var target = this.GetInputValue<I_Selecteable>("focusTarget");
            if (target != null)
            {
                target.Focus(0.1f);
            }
    
        }
        
        protected override void OnStart() {
            
            base.OnStart();
            this.TargetValue = needCount;
            // Removing the handler before adding it keeps it subscribed only once, even if OnStart
            // runs again without OnEnd.
            Module<ProjectSchoolNs.SchoolBagModule>.Instance.onBagItemChanged -= OnPickup;
            Module<ProjectSchoolNs.SchoolBagModule>.Instance.onBagItemChanged += OnPickup;
            count = 0;
            // Each matching instance counts separately. Example: three instances of the template
            // and two other items give count 3.
            foreach (GameItemInstance item in Module<ProjectSchoolNs.SchoolBagModule>.Instance.SchoolgameItem) {
                if (item.template.Id == ItemType.Id) {
                    count++;
                }
            }
            CheckCondition();
        }

        private void OnPickup()
        {
            count = 0;
            foreach (GameItemInstance item in Module<ProjectSchoolNs.SchoolBagModule>.Instance.SchoolgameItem) {
                if (item.template.Id == ItemType.Id) {
                    count++;
                }
            }
            CheckCondition();
        }
        
        protected override void OnEnd() {
            Module<ProjectSchoolNs.SchoolBagModule>.Instance.onBagItemChanged -= OnPickup;
            base.OnEnd();
        }

        protected override void OnReleaseNode()
        {
            Module<ProjectSchoolNs.SchoolBagModule>.Instance.onBagItemChanged -= OnPickup;
            base.OnReleaseNode();
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            this.CurrentValue = count;
        }
    }
}
