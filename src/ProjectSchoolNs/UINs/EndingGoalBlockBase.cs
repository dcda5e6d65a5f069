/*
 * A shared base for ending goal blocks. It sets the title, activates the icon matching
 * runtime.index, and registers a tips factory on the TipsAgent that builds an EndingGoalTips for
 * this goal.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs;
using ProjectSchoolNs.EndingNS;
using Zennerix;

namespace ProjectSchoolNs.UINs
{
    public abstract class EndingGoalBlockBase : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        public GameObject[] icons;
        public TipsAgent tipsAgent;

        public virtual void SetData(EndingGoalRuntime runtime)
        {
            EndingGoal goal = runtime.goal;
            titleText.text = goal.titleI18n.GetText();
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].SetActive(i == runtime.index);
            }

            // The lambda captures goal and builds a new tips instance each time tips are
            // requested.
            tipsAgent.GetTips += () =>
            {
                var normalTips = ObjectTable.GetUIDataInstanceComponment<EndingGoalTips>("", UILayer.MiddleUI);
                normalTips.SetData(goal);
                return normalTips.gameObject;
            };
        }
    }
}
