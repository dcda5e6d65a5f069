/*
 * Represents one pickable topic under a theme, carrying an unlock flag and a condition. Picking it
 * consumes the required bag item when the condition checks for one, then activates OnPick.
 */
using System.Linq;
using Zennerix.GameItemSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;
using Node = XNode.Node;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    [Node.NodeWidth(300)]
    [Node.DisallowMultipleNodes(1)]
    public class SpeechTopicNode: MissionActionNode
    {
        public SpeechThemeType theme;
        public SpeechOption topic;
        public bool           unlocked = true;
        public GlobalCondition condition;
        public MissionActionLink OnPick;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // Only a CheckGameItem condition has a side effect: the first bag item whose template
            // Id equals ItemId is removed. Any other condition, including null, falls to default
            // and goes straight to OnPick.
            switch (condition)
            {
                case CheckGameItem cgi:
                    var bagItem =
                    FrameworkNs.Module<ProjectSchoolNs.SchoolBagModule>.Instance.SchoolgameItem
                        .FirstOrDefault(item => item.template.Id == cgi.ItemId);
                    FrameworkNs.Module<SchoolBagModule>.Instance.RemoveItem(bagItem);
                    break;
                default:
                    break;
            }

            Activate(nameof(OnPick));
        }
    }
}
