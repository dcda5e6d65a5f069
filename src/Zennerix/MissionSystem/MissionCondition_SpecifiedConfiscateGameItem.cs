/*
 * Counts confiscations of one game item template and completes once `Time` matching items have
 * been confiscated. `OnStart` sets the target and subscribes to the school bag's confiscate event,
 * and both `OnEnd` and `OnReleaseNode` remove that handler.
 */
using Zennerix.GameItemSystem;
using System.Collections.Generic;
using ProjectSchoolNs;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [NodeWidth(500)]
    public class MissionCondition_SpecifiedConfiscateGameItem : ConditionNode
    {
        public ProjectSchoolNs.GameItemNs.GameItem type;
        /// <summary>
        /// Copied into `TargetValue` in `OnStart`; the default of 1 means a single matching
        /// confiscation completes the node.
        /// </summary>
        public int Time = 1;
        public bool focusTarget;
        /// <summary>
        /// The mission text already includes current and target counts, so separate progress text
        /// is hidden.
        /// </summary>
        public override bool ShowProgressText => false;


        protected override string OnGetMissionText()
        {
            return Framework.I18nMgr.GetFormartText("没收指定物品X次", "没收{0}({1}/{2})次", new object[] { type.GetName(), CurrentValue, TargetValue });
        }

        protected override void OnTrace()
        {
            // Reads the value connected to the `focusTarget` input port; when nothing is
            // connected, tracing does nothing.
            var target = GetInputValue("focusTarget", (I_Selecteable)null);
            if (target != null)
            {
                target.Focus(0.1f);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            TargetValue = Time;
            Module<SchoolBagModule>.Instance.OnConfiscateItems += IncrementAndCheck;
        }

        private void IncrementAndCheck(IReadOnlyList<GameItemInstance> obj)
        {
            // Each matching item counts separately, so a batch holding three matching items
            // increments three times.
            foreach (var i in obj)
            {
                if (i.template.Id == type.Id)
                {
                    IncrementAndCheck();
                }
            }
        }

        protected override void OnReleaseNode()
        {
            // The handler is removed both here and in `OnEnd`, so whichever runs first detaches
            // it.
            Module<SchoolBagModule>.Instance.OnConfiscateItems -= IncrementAndCheck;
            base.OnReleaseNode();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<SchoolBagModule>.Instance.OnConfiscateItems -= IncrementAndCheck;
        }
    }
}
