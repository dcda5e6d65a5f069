/*
 * Adds a configured amount to the dispatch team's hp, fails the task when that leaves it failed,
 * and continues through goOn only while the task has not failed.
 */
using System;
using static FrameworkNs.Framework;
using Zennerix.Common;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using XNode;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    [NodeWidth(400)]
    public class ModifyDispatchHPNode : MissionActionNode, I_EffectNode
    {
        public float value;

        /// <summary>
        /// Set outside serialization; when true the hp change is skipped, but the node still
        /// continues on a task that has not failed.
        /// </summary>
        [NonSerialized]
        public bool isInRandomBranch;

        public MissionActionLink goOn;

        public float GetDelta()
        {
            // A connected input port overrides the serialized value.
            return GetInputValue<float>("value", value);
        }

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            DispatchTask task = DispatchTask.GetTask(CurrentMission);
            if (!isInRandomBranch)
            {
                task.hp += GetDelta();
                if (task.failed)
                {
                    task.Fail();
                }
            }
            if (!task.failed)
            {
                Activate("goOn");
            }
        }

        public string GetText()
        {
            // The delta is truncated to an int before AddOrMinus formats it, so -5.7 shows as -5.
            return I18nMgr.GetFormartText("精力增减", "（精力{0}）", TextUtil.AddOrMinus((int)GetDelta()));
        }
    }
}
