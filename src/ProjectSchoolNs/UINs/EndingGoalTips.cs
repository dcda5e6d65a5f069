/*
 * Builds tooltip content for a goal: title, description and one EndingGoalApproachBlock for each
 * approach. The container is cleared first, so repeated SetData calls do not stack old approach
 * blocks.
 */
using FrameworkNs;
using UnityEngine;
using TMPro;
using ProjectSchoolNs.EndingNS;
using Zennerix;

namespace ProjectSchoolNs.UINs
{
    public class EndingGoalTips : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI descriptionText;
        public Transform approachContainer;

        public void SetData(EndingGoal goal)
        {
            titleText.text = goal.titleI18n.GetText();
            descriptionText.text = goal.descriptionI18n.GetText();
            Helpers.DestroyAllChild(approachContainer);
            foreach (var approach in goal.approaches)
            {
                ObjectTable.GetUIDataInstanceComponment<EndingGoalApproachBlock>("", UILayer.MiddleUI, approachContainer)
                .SetData(approach);
            }
        }
    }
}
