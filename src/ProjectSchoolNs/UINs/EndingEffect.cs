/*
 * Shows an ending goal's title and the icon matching its index. Clicking marks the school as
 * ended, notifies EndingModule that the goal is completed, and opens the configured ending
 * mission.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.EndingNS;

namespace ProjectSchoolNs.UINs
{
    public class EndingEffect : MonoBehaviour
    {
        public Button button;
        public TextMeshProUGUI titleText;
        public GameObject[] icons;
        public void SetData(EndingGoalRuntime goal)
        {
            titleText.text = goal.goal.titleI18n.GetText();
            for (int i = 0; i < icons.Length; i++)
            {
                // Only the icon whose position equals goal.index is active; an index outside the
                // array leaves every icon hidden.
                icons[i].SetActive(i == goal.index);
            }
            button.onClick.AddListener(()=>{
                Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.ended = true;
                Module<EndingModule>.Instance.NotifyEndingGlalCompleted(goal);
                Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.OpenGraphMission(Module<EndingModule>.Instance.config.endingMissionID);
            });
        }
    }
}
