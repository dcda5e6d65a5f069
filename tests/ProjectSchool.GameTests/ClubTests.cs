using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Zennerix.School.Subject;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class ClubTests
    {
        static CharacterModule Characters => Module<CharacterModule>.Instance;

        // a room of the template dragged out with the organization builder, its desk placed
        static Organization BuildRoom(long templateId, int at, int width)
        {
            var organization = Play.BuildOrganization(templateId, at, 2, width, 3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(at, 0, 2), default, Vector3.one);
            return organization;
        }

        // research unlocks the clubs; a class of two students, and the basketball club's room with its court, its coach and the two students
        static ClubBase ClubWithMembers()
        {
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2302);
            var cls = (Class)BuildRoom(6, 2, 3);
            var students = new List<Zennerix.CharacterSystem.CharacterEntity>();
            for (int i = 0; i < 2; i++)
            {
                var student = Characters.StudentRecruitSubModule.RecruitStudent(Characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false));
                Assert.True(cls.ClassMember.SetupCharacter(student));
                students.Add(student);
            }
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            var room = BuildRoom(8, 6, 3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(4, new Vector3Int(7, 0, 3), default, Vector3.one);
            Assert.True(Play.Until(() => room.isEnable, 120));
            Assert.True(Module<ClubModule>.Instance.TryGetClub(1, out var club));
            var coach = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(club.ClubWidget.coachJobSlot.SetupCharacter(coach));
            foreach (var student in students)
                Assert.True(club.ClubWidget.memberJobslot.SetupCharacter(student));
            Play.Frames(5);
            return club;
        }

        [Fact]
        public void TheTrainingPlanPutsAMemberOnTheCourtAndTheDaysTrainHim() => GameProcess.Run(typeof(ClubTests), nameof(Training));

        static void Training()
        {
            Play.NewGame();
            var club = ClubWithMembers();
            Assert.Single(club.ClubWidget.Courts);
            var room = club.ClubWidget.organization;
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(room);
            Play.Frames(2);
            var clubUI = ObjectInspectorPanel.Instance.GetComponentInChildren<ProjectSchoolNs.UINs.ClubNs.ClubWidgetUIV2>();
            Play.Click(clubUI.transform, "TrainPlan");
            Play.Frames(2);
            var panel = (ClubTrainPlanPanel)UI_Main.Instance.ClubCharacterPlanPanel;
            Assert.NotNull(panel);
            // the members' list: a click on a member puts him on the court's free position
            var cell = panel.transform.Find("Members/Content").GetComponentsInChildren<ProjectSchoolNs.UINs.ListViewNs.IListViewCell>().First(c => c.IsVisible);
            var member = ((Zennerix.CharacterSystem.CharacterEntity)cell.Data).Job as Student;
            Assert.False(member.clubMember.HasStrategyPos);
            Play.Click(((Component)cell).transform, "");
            Assert.Same(club.ClubWidget.Courts[0], member.clubMember.StrategyCourt);
            Play.Click(panel.transform, "Apply");
            Play.Frames(2);
            Assert.True(panel == null);
            // the days run: at the club hour the court trains its member
            var power = member.clubMember.ability.power;
            var other = club.ClubWidget.MemberDict.Values.Single(m => m != member.clubMember);
            var otherPower = other.ability.power;
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(timeControl, "Speed4");
                return member.clubMember.ability.power > power;
            }, 40000));
            Assert.True(Module<ClubModule>.Instance.isClubLesson);
            // the member left off the court's single position is not trained
            Assert.Equal(otherPower, other.ability.power);
            // the course panel opened in the club hour puts the schedule's flag at today's club column, not past the lessons
            Play.Click(timeControl, "Pause");
            UI_Main.Instance.MainButtonPanel.transform.Find("Course").GetComponent<FrameworkNs.UINs.TabTitle>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            Play.Frames(2);
            var plan = UI_Main.Instance.CoursePanel.transform.Find("Pages/Schedule").GetComponent<ClassScheduleUI>().ClassLessonPlanUI;
            var flag = plan.transform.Find("TransitionFlag");
            var columns = plan.GetLessonSlotBlocksByDay(time.Day);
            Assert.True(flag.gameObject.activeSelf);
            Assert.True(flag.position.x < columns[5].transform.position.x);
        }
    
        [Fact]
        public void TheMileStonePanelShowsTheClubsLevelsAndTheirRewards() => GameProcess.Run(typeof(ClubTests), nameof(MileStones));

        static void MileStones()
        {
            Play.NewGame();
            var club = ClubWithMembers();
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(club.ClubWidget.organization);
            Play.Frames(2);
            var clubUI = ObjectInspectorPanel.Instance.GetComponentInChildren<ProjectSchoolNs.UINs.ClubNs.ClubWidgetUIV2>();
            Play.Click(clubUI.transform, "MileStone");
            Play.Frames(2);
            var panel = Object.FindObjectOfType<ClubMileStonePanel>();
            Assert.Same(panel, UI_Main.Instance.currentState);
            // the club's levels: the first reached, the next one locked behind the first spot's title, and the club's match button
            var levels = panel.transform.Find("Detail/Content/Levels");
            Assert.Equal(2, levels.childCount);
            Assert.True(levels.GetChild(0).Find("Content").gameObject.activeSelf);
            // the first level's reward: the court that the research unlocked with the club
            Assert.Equal("篮球场", levels.GetChild(0).Find("Content/Rewards").GetComponentInChildren<EffectBar>().transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.True(levels.GetChild(1).Find("Lock").gameObject.activeSelf);
            Assert.Contains("市赛区", levels.GetChild(1).Find("Lock/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal(club.ClubConfig.GetMatchName(), panel.transform.Find("Match/Name").GetComponent<TMPro.TextMeshProUGUI>().text);
            // the first spot's standings: the rival school above the club, new to the matches
            var schools = panel.transform.Find("Detail/Content/Matches/Content").GetComponentsInChildren<Zennerix.DispatchSystem.ClubSchoolUIElement>();
            Assert.Equal(2, schools.Length);
            Assert.Equal("对手学校", schools[0].nameText.text);
            Assert.True(schools[1].school.isPlayer);
        }
    

        [Fact]
        public void TheClubPlaysAMatchWithItsResult() => GameProcess.Run(typeof(ClubTests), nameof(Match));

        static void Match()
        {
            Play.NewGame();
            var club = ClubWithMembers();
            // a research room whose researcher is sent out; the first node of the tree unlocks dispatch
            var lab = BuildRoom(3, 10, 2);
            Assert.True(Play.Until(() => lab.isEnable, 120));
            var staff = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(lab.JobSlotDict.Values.First().SetupCharacter(staff));
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2301);
            Play.Frames(2);
            // the milestone panel's match button opens the dispatch map, where the stadium's block is still unexplored
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(club.ClubWidget.organization);
            Play.Frames(2);
            Play.Click(ObjectInspectorPanel.Instance.GetComponentInChildren<ProjectSchoolNs.UINs.ClubNs.ClubWidgetUIV2>().transform, "MileStone");
            Play.Frames(2);
            Play.Click(Object.FindObjectOfType<ClubMileStonePanel>().transform, "Match");
            Play.Frames(2);
            var hud = UI_Main.Instance;
            Assert.Same(hud.dispatchPanel, hud.currentState);
            var zone = (Zennerix.DispatchSystem.DispatchMapZone)hud.dispatchPanel.maps[0].Targets.Single(t => t.name == "StadiumZone");
            Assert.False(zone.uncovered);
            // the researcher explores the block: sent, the days run, the event is dealt with and the team comes back
            zone.building.isOn = true;
            Play.Frames(2);
            Play.Click(zone.dispatchInspector.transform, "CharacterSlot/Panel");
            Play.Frames(2);
            OrganizationTests.PickInSelectBox(staff);
            Play.Click(zone.dispatchInspector.transform, "Dispatch");
            var task = Module<ProjectSchoolNs.DispatchNs.DispatchModule>.Instance.taskDic[zone];
            Play.PressCancel();
            var time = Module<TimeModule>.Instance;
            var timeControl = hud.uiMainPanel.transform.Find("TimeControl");
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(timeControl, "Speed4");
                // the school's milestones reached meanwhile are closed
                if (hud.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones)
                    Play.Click(milestones.transform, "Close");
                return task.state == ProjectSchoolNs.DispatchNs.DispatchTaskState.WaitForDispose;
            }, 20000), task.state + " " + hud.currentState);
            zone.dispatcherIcon.CurrentBtn.onClick.Invoke();
            Assert.True(Play.Until(() => task.state == ProjectSchoolNs.DispatchNs.DispatchTaskState.End, 200));
            Object.FindObjectOfType<CommonRewardPanel>().ApplyBtn.onClick.Invoke();
            Play.Frames(2);
            Assert.True(zone.uncovered);
            Play.PressCancel();
            // now the match button selects the stadium on the map: its inspector lists the club, whose button opens the match box
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(club.ClubWidget.organization);
            Play.Frames(2);
            Play.Click(ObjectInspectorPanel.Instance.GetComponentInChildren<ProjectSchoolNs.UINs.ClubNs.ClubWidgetUIV2>().transform, "MileStone");
            Play.Frames(2);
            Play.Click(Object.FindObjectOfType<ClubMileStonePanel>().transform, "Match");
            Play.Frames(2);
            var inspector = Object.FindObjectOfType<Zennerix.DispatchSystem.ClubMatchInspector>();
            Play.Click(inspector.transform, "Clubs/ClubMatchDispatchButton(Clone)");
            Play.Frames(2);
            var box = Object.FindObjectOfType<ClubMatchDispatchMessageBox>();
            var school = Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance;
            var money = school.money - Module<ClubModule>.Instance.MatchFee;
            var confirm = box.GetComponent<CommonMessageBox>().ButtonRoot.GetComponentInChildren<UnityEngine.UI.Button>();
            Assert.True(confirm.interactable);
            confirm.onClick.Invoke();
            Play.Frames(2);
            // the plan panel: a member put on the court, then the match starts
            var plan = Object.FindObjectOfType<ProjectSchoolNs.UINs.ClubNs.ClubMatchPlanPanel>();
            Assert.Same(plan, UI_Main.Instance.UITopSSM.currentState);
            var cell = plan.transform.Find("Members/Content").GetComponentsInChildren<ProjectSchoolNs.UINs.ListViewNs.IListViewCell>().First(c => c.IsVisible);
            Play.Click(((Component)cell).transform, "");
            Play.Click(plan.transform, "Apply");
            Play.Frames(2);
            // the game is played in real time until one side leads, then its panel closes
            Assert.NotNull(Object.FindObjectOfType<ProjectSchoolNs.UINs.ClubNs.BasketballMatchPanel>());
            Assert.True(Play.Until(() => Object.FindObjectOfType<ProjectSchoolNs.UINs.ClubNs.BasketballMatchPanel>() == null, 6000));
            // once the black screen has passed, the result panel shows the score; a win or a loss, the spot's reward for it is paid
            Assert.True(Play.Until(() => Object.FindObjectOfType<Zennerix.DispatchSystem.ClubMatchRewardPanel>() != null, 600));
            var result = Object.FindObjectOfType<Zennerix.DispatchSystem.ClubMatchRewardPanel>();
            Assert.Same(result, UI_Main.Instance.currentState);
            var scores = new[] { "Score/Player", "Score/Enemy" }.Select(p => int.Parse(result.transform.Find(p).GetComponent<TMPro.TextMeshProUGUI>().text)).ToArray();
            Assert.NotEqual(scores[0], scores[1]);
            Assert.Equal(scores[0] > scores[1] ? 500 : 100, school.money - money);
            Play.Frames(60);
            money = school.money;
            result.ApplyBtn.onClick.Invoke();
            Play.Frames(2);
            Assert.True(result == null);
            // a win over the spot's first school takes its place and raises the club a level, whose reward is paid
            var won = scores[0] > scores[1];
            Assert.Equal(won ? 0 : 1, club.player.rank);
            Assert.Equal(won ? 1 : 0, club.Level);
            Assert.Equal(won ? 1000 : 0, school.money - money);
        }
    }
}
