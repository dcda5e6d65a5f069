using FrameworkNs;
using FrameworkNs.UINs;
using MissionSystem;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class MissionTests
    {
        [Fact]
        public void TheTutorialsFirstMissionOpensInTheMissionWindowAndCompletes() => GameProcess.Run(typeof(MissionTests), nameof(TutorialMission));

        static void TutorialMission()
        {
            Play.NewGame();
            var missions = Module<MissionModule>.Instance;
            Assert.True(missions.IsActiveMissionById(1001));
            var block = MissionWindow.Instance.MissionRoot.GetComponentInChildren<MissionUIBlock>();
            Assert.Equal("教程：排课", block.missionTitle.text);
            Assert.Single(block.ConditionLinker);

            // The mission asks for the course panel: the HUD's Course button opens it.
            UI_Main.Instance.MainButtonPanel.transform.Find("Course").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Assert.True(Play.Until(() => missions.IsCompletedMission(1001), 300));
            Assert.False(missions.IsOpenedOrActivedMissionById(1001));
            Assert.True(Play.Until(() => MissionWindow.Instance.MissionRoot.childCount == 0, 600));
        }
    }
}
