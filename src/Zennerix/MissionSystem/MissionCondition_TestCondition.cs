/*
 * Keeps a static list of running instances of this condition, shared across all mission graphs.
 * Each node adds itself on start and removes itself on end, so other code can reach the conditions
 * currently active. The node adds no checks of its own and shows no mission text.
 */
using FrameworkNs.EventNs;
using ProjectSchoolNs.TimeNs;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_TestCondition : ConditionNode
    {
        public static List<MissionCondition_TestCondition> Conditions = new List<MissionCondition_TestCondition>();
        public static void Register(MissionCondition_TestCondition item)
        {
            // The list is a plain List, so it keeps a duplicate entry if the same node starts
            // twice without ending.
            Conditions.Add(item);
        }
        public static void Unregister(MissionCondition_TestCondition item)
        {
            Conditions.Remove(item);
        }
        protected override string OnGetMissionText()
        {
            return "";
        }

        protected override void OnStart()
        {
            base.OnStart();
            Register(this);
        }

        protected override void OnEnd()
        {
            Unregister(this);
            base.OnEnd();
        }
    }
}
