using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class WonderTests
    {
        [Fact]
        public void TheClockTowerIsUnlockedBuiltStageByStageFinishedAndPlaysItsActivity() => GameProcess.Run(typeof(WonderTests), nameof(BuildTheClockTower));

        static void BuildTheClockTower()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            var school = Module<SchoolModule>.Instance;
            var wonders = Module<MapModule>.Instance.wonderSubModule;
            var student = Play.RecruitStudent();
            // the expert research (researched as TechnologyClubDispatchTests plays it) unlocks the clock tower
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2303);
            Play.Frames(2);

            // the facility tab's wonder tab offers it; a click on it and one on the ground put it down from its blueprint
            var panel = BuildModeTests.OpenBuildTab("FacilityTitle");
            Play.ClickTab(panel, "Tabs/FacilityTab/Tabs/Wonder");
            Play.Frames(2);
            Play.PointAt(new Vector3Int(5, 0, 5));
            var money = school.money;
            panel.Find("Tabs/FacilityTab/Pages/FacilityPage").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == 10).GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            Play.LeftClick();
            Play.LeftClick();
            var wonder = wonders.orgDict.Values.Single();
            Assert.Equal(4, wonder.organization.MapFacility.Room.Occupy.Count);
            Assert.Equal(money - 500, school.money);

            // each stage is asked for, paid and built while the clock runs at the fastest speed
            var time = Module<TimeModule>.Instance;
            for (int stage = 0; stage < 2; stage++)
            {
                var box = Play.Box(stage == 0 ? "建设奇观" : "建造完成");
                money = school.money;
                box.ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
                Assert.True(wonder.isBuilding);
                Assert.Equal(money - 1000, school.money);
                Assert.True(Play.Until(() =>
                {
                    if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                        Play.Click(hud.uiMainPanel.transform, "TimeControl/Speed4");
                    return wonder.stage > stage;
                }, 20000));
            }
            Assert.True(wonder.isWaitingForCompletelyFinished);

            // the build panel closed; a click on the tower opens its inspector, whose button finishes it; the finished one offers its activity
            Play.Click(panel, "Close");
            Play.Frames(2);
            Play.PointAt(wonder.organization.MapFacility.Room.Occupy[0]);
            Play.LeftClick();
            Assert.Same(wonder.organization, ObjectInspectorPanel.Instance.lastTarget);
            Assert.False(ObjectInspectorPanel.Instance.unfinishedWonderInspector.startBuildingButton.gameObject.activeSelf);
            Play.Click(ObjectInspectorPanel.Instance.unfinishedWonderInspector.transform, "Complete");
            Play.Frames(2);
            Assert.True(wonder.isCompletelyFinished);
            var bar = ObjectInspectorPanel.Instance.organizationInspector.GetComponentInChildren<WonderBar>();
            Assert.Equal("钟楼音乐会", bar.activityName.text);
            Assert.Equal("全体学生文科学识+5", bar.activityDesc.text);

            // once its cooldown has run, its activity is paid for and played: every student gains its knowledge
            Assert.True(Play.Until(() => bar.ActivityButton.interactable, 3000));
            float Knowledge() => ((Student)student.Job).Knowledge.Values.Sum(k => k.KnowledgeValue);
            var knowledge = Knowledge();
            bar.ActivityButton.onClick.Invoke();
            var ask = Play.Box("钟楼音乐会");
            money = school.money;
            ask.ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
            Assert.Equal(money - 500, school.money);
            Assert.Equal("钟声响彻校园，学生们度过了愉快的一天。", Play.Box("钟楼音乐会结束了").InfoMessage.text);
            Assert.Equal(knowledge + 5, Knowledge(), 3);
        }
    }
}
