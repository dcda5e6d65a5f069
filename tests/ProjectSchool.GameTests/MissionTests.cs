using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AchievementNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.ChallengeNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EndingNS;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ChallengeNs;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class MissionTests
    {
        [Fact]
        public void TheTutorialsFirstMissionOpensInTheMissionWindowUnlocksAnAchievementAndCompletes() => GameProcess.Run(typeof(MissionTests), nameof(TutorialMission));

        [Fact]
        public void AChallengeCompletesAndPays() => GameProcess.Run(typeof(MissionTests), nameof(ChallengeCompletes));

        [Fact]
        public void TheEndingGoalIsChosenItsProgressMovesAndTheReportShowsTheSchool() => GameProcess.Run(typeof(MissionTests), nameof(EndingGoalAndReport));

        [Fact]
        public void TheMilestonePanelCollectsAChallengesRewardAndPlaysAFinishedEndingStage() => GameProcess.Run(typeof(MissionTests), nameof(MilestoneRewardAndEndingStage));

        [Fact]
        public void TheDirectorRemindsOfAStudentWithoutAClassAnEmptySlotAndAnUnseatedResearch() => GameProcess.Run(typeof(MissionTests), nameof(DirectorEvents));

        [Fact]
        public void TheReputationFallsAndRisesWithTheStudentsNeedsSwappingItsTalkAndTakingBackItsLowestRanksEvent() => GameProcess.Run(typeof(MissionTests), nameof(Reputation));

        [Fact]
        public void AnEventCircleAppearsAtABenchPlaysItsDialogueAndEnds() => GameProcess.Run(typeof(MissionTests), nameof(EventCircleAtABench));

        static MissionUIBlock TutorialBlock() => System.Linq.Enumerable.FirstOrDefault(MissionWindow.Instance.MissionRoot.GetComponentsInChildren<MissionUIBlock>(), b => b.current.MissionId == 1001);

        static void TutorialMission()
        {
            Play.NewGame();
            var missions = Module<MissionModule>.Instance;
            Assert.True(missions.IsActiveMissionById(1001));
            var block = TutorialBlock();
            Assert.Equal("教程：排课", block.missionTitle.text);
            Assert.Single(block.ConditionLinker);
            // The mission's start reports the game mode started: the achievement on that statistic unlocks.
            Assert.True(Play.Until(() => Module<AchievementModule>.Instance.IsAchieved(4001), 10));

            // The mission asks for the course panel: the HUD's Course button opens it.
            UI_Main.Instance.MainButtonPanel.transform.Find("Course").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            // Done, the mission plays its cutscene: the camera is taken, then given back when it ends, and the mission completes.
            Assert.True(Play.Until(() => Module<CutsceneModule>.Instance.IsInCutScene, 300));
            Assert.False(Module<CameraModule>.Instance.MainControl.AllowDrag);
            Play.Click(UI_Main.Instance.uiMainPanel.transform.Find("TimeControl"), "Speed1"); // the cutscene plays on the game's clock
            Assert.True(Play.Until(() => missions.IsCompletedMission(1001), 300));
            Assert.False(Module<CutsceneModule>.Instance.IsInCutScene);
            Assert.True(Module<CameraModule>.Instance.MainControl.AllowDrag);
            Assert.False(missions.IsOpenedOrActivedMissionById(1001));
            Assert.True(Play.Until(() => TutorialBlock() == null, 600));
        }
    
        static void ChallengeCompletes()
        {
            Play.NewGame();
            var challenges = Module<ChallengeModule>.Instance;
            Assert.True(challenges.TryGetChallengeInfo(2001, out var challenge));
            Assert.False(challenge.IsCompleted);

            // The challenge's mission asks for the build panel: the HUD's Build button opens it.
            UI_Main.Instance.MainButtonPanel.transform.Find("Build").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Assert.True(Play.Until(() => challenge.IsCompleted, 300));
            Assert.NotNull(UIManager.Instance.DynamicUIRoot.ChallengeMessageRoot.GetComponentInChildren<ChallengeCompleteBox>());

            var gold = Module<SchoolModule>.Instance.CurrencyPacket.Gold;
            challenges.ReceiveRewards(2001);
            Assert.Equal(gold + 200, Module<SchoolModule>.Instance.CurrencyPacket.Gold);

            // The school level's challenge: one student recruited completes it.
            Assert.True(challenges.TryGetChallengeInfo(2002, out var level));
            var characters = Module<CharacterModule>.Instance;
            characters.StudentRecruitSubModule.RecruitStudent(characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false));
            Assert.True(level.IsCompleted);
        }
    
        static void EndingGoalAndReport()
        {
            Play.NewGame();
            // The school is named on the data panel's school page: its edit button opens the school's settings.
            Play.Click(UI_Main.Instance.transform, "MainUIPanel/SchoolInfoPanel/Data");
            Play.Click(UI_Main.Instance.dataPanel.transform.Find("Pages/概览"), "ModifySchoolInfo");
            var settings = UI_Main.Instance.schoolConfigPanel;
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == settings, 120));
            settings.shcoolNameInputField.text = "星光学园";
            Play.Click(settings.transform, "Confirm");
            Assert.Equal("星光学园", Module<SchoolModule>.Instance.SchoolName);
            Assert.True(Play.Until(() => !settings.sceneSchool.activeSelf, 120));
            // the settings' preview students leave with the panel, the assistant stays
            var assistant = Module<AssistantModule>.Instance.Assistant;
            Assert.Contains(assistant, Module<CharacterModule>.Instance.CharacterEntities.Values);

            // After the tutorial's mission, the ending mission asks for the school's goal.
            UI_Main.Instance.MainButtonPanel.transform.Find("Course").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Click(UI_Main.Instance.uiMainPanel.transform.Find("TimeControl"), "Speed1"); // the tutorial's cutscene plays on the game's clock
            Assert.True(Play.Until(() => UI_Main.Instance.currentState is EndingGoalSelectPanel, 900));
            var select = (EndingGoalSelectPanel)UI_Main.Instance.currentState;
            Assert.Equal("美丽校园", select.goalBlocks[1].titleText.text);
            // the chosen index is stored before the close link closes the mission
            object chosen = null;
            Module<MissionModule>.Instance.OnMissionClose += m => { if (m.Id == 1003) chosen = ((Zennerix.MissionSystem.MissionGrph)m).porperty.GetPorpertyValue("结局目标"); };
            select.goalBlocks[0].toggle.isOn = true;
            var ending = Module<EndingModule>.Instance;
            var goal = ending.goals[0];
            Assert.Same(goal, ending.currentTrace);
            Assert.True(Play.Until(() => Module<MissionModule>.Instance.IsCompletedMission(1003), 60));
            Assert.Equal(0, chosen);
            Assert.Equal("桃李满园：阶段1", goal.missionBlock.missionTitle.text);

            // A student recruited moves the goal's task on.
            RecruitAStudent();
            Assert.Equal(1, goal.stages[0].tasks[0].progress);

            // Two students finish the first stage and four the second: the milestones play each stage's end, then show
            // the ending, whose button opens the ending's mission with the report of this school.
            RecruitAStudent();
            Assert.True(Play.Until(() => goal.progress == 1, 300));
            RecruitAStudent();
            RecruitAStudent();
            Assert.True(Play.Until(() => goal.finished, 300));
            var panel = Assert.IsType<MileStonePanel>(UI_Main.Instance.currentState);
            Assert.True(panel.endingEffect.gameObject.activeSelf);
            Assert.Equal("桃李满园", panel.endingEffect.titleText.text);
            Play.Click(panel.endingEffect.transform, "Ending");
            Assert.True(Module<SchoolModule>.Instance.ended);
            Assert.True(Play.Until(() => Object.FindObjectOfType<EndingReportPanel>() != null, 10));
            var texts = Object.FindObjectOfType<EndingReportPanel>().textsToReplace;
            Assert.Equal("星光学园，校长张明", texts[0].text);
            Assert.Equal($"第{Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.Year}年第{Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.YearDay}天，0个班级，{Module<ProjectSchoolNs.StatisticsNs.StatisticsModule>.Instance.hireStaffCount}名教职工，购买0块土地", texts[1].text);
        }

        /// <summary>A reached ending stage opens the milestones, which stop the clock: the player closes them.</summary>
        public static void CloseTheMilestones()
        {
            Assert.True(Play.Until(() => UI_Main.Instance.currentState is MileStonePanel, 30));
            Play.Click(((MileStonePanel)UI_Main.Instance.currentState).transform, "Close");
        }

        static void RecruitAStudent()
        {
            var characters = Module<CharacterModule>.Instance;
            characters.StudentRecruitSubModule.RecruitStudent(characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false));
        }

        static void MilestoneRewardAndEndingStage()
        {
            Play.NewGame();
            // One student recruited completes the school level's challenge; the HUD's level button opens the milestones.
            RecruitAStudent();
            Assert.True(Module<ChallengeModule>.Instance.TryGetChallengeInfo(2002, out var challenge));
            Assert.True(challenge.IsCompleted);
            Play.Click(UI_Main.Instance.transform, "MainUIPanel/SchoolInfoPanel/Level");
            Play.Frames(2);
            var panel = Assert.IsType<MileStonePanel>(UI_Main.Instance.currentState);
            Assert.True(Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.IsTimeLock);
            var element = System.Linq.Enumerable.Single(panel.DynamicChallengeRoot.GetComponentsInChildren<ChallengeElementUI>(), e => e.Info == challenge);

            // Its receive button pays the reward, and the exp bar runs to the new score.
            var gold = Module<SchoolModule>.Instance.CurrencyPacket.Gold;
            Play.Click(element.transform, "Receive");
            Assert.Equal(gold + 100, Module<SchoolModule>.Instance.CurrencyPacket.Gold);
            Assert.False(challenge.IsCompleted);
            Assert.True(Play.Until(() => panel.SchoolExpText_All.text == "10", 300));
            Play.Click(panel.transform, "Close");
            Play.Frames(1);
            Assert.False(panel);
            Assert.False(Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.IsTimeLock);

            // The second student finishes the first ending goal's first stage: the milestones open on the ending page,
            // the stage's finish plays and the goal moves on to its second stage.
            var goal = Module<EndingModule>.Instance.goals[0];
            RecruitAStudent();
            Assert.True(Play.Until(() => UI_Main.Instance.currentState is MileStonePanel, 30));
            panel = (MileStonePanel)UI_Main.Instance.currentState;
            Assert.True(panel.endingPage.gameObject.activeInHierarchy);
            Assert.True(Play.Until(() => goal.progress == 1, 300));
            Assert.True(Play.Until(() => panel.endingPage.goalBlocks[0].totalProgressText.text == "1/2", 300));
        }

        static void DirectorEvents()
        {
            Play.NewGame();
            var opened = new System.Collections.Generic.List<long>();
            Module<MissionModule>.Instance.OnMissionOpen += m => opened.Add(m.Id);
            bool RunUntilOpened(long id) => Play.Until(() =>
            {
                Play.RunFastStep();
                return opened.Contains(id);
            }, 20000);
            // a student comes to school and is put in no class: the HUD's reminders show its badge
            Play.RecruitStudent();
            var noClass = Object.FindObjectOfType<StudentNoClassReminder>();
            Assert.True(Play.Until(() => noClass.ShowReminder, 60));
            // a research room (TechnologyClubDispatchTests.Research plays its building) with nobody at its desk: its slot's badge shows
            var room = Play.BuildOrganization(3, 2, 2, 2, 2);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(2, 0, 2), default, Vector3.one);
            Assert.True(Play.Until(() => room.isEnable, 120));
            var emptySlot = Object.FindObjectOfType<JobSlotNoMemberReminder>();
            Assert.True(Play.Until(() => emptySlot.ShowReminder, 60));
            // the clock runs at the fastest speed: after their delay the director opens each badge's mission
            Assert.True(RunUntilOpened(4203), string.Join(",", opened));
            Assert.True(RunUntilOpened(4204), string.Join(",", opened));
            // its research is started from the tree, still with nobody seated: after the delay, its mission
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Research");
            Play.Frames(5);
            var stage = hud.technologyPanel.transform.Find("StageGraph/Content");
            Play.Click(Enumerable.Range(0, stage.childCount).Select(stage.GetChild).First(b => b.GetComponent<TechnologyElementUI>().GetDataObject() is Zennerix.School.Subject.TechnologyNode n && n.Id == 2301), "Research");
            Play.PressCancel();
            Assert.True(RunUntilOpened(4205), string.Join(",", opened));
        }

        // Sixteen students in a school with nothing to eat or drink: the reputation, the school's average satisfaction, falls a rank at
        // a time as they grow hungry and thirsty, and rises a rank whenever a need passes; each rank's talk block takes the
        // last one's place. At the lowest rank its director event is queued, and taken back when the rank rises before its
        // delay: the event's tip (4207) comes only once the rank has stayed lowest for the whole delay.
        static void Reputation()
        {
            Play.NewGame();
            for (int i = 0; i < 16; i++) Play.RecruitStudent();
            CloseTheMilestones();
            var influence = Module<ProjectSchoolNs.InfluenceNs.InfluenceModule>.Instance;
            var config = influence.Config;
            var blocks = new[] { config.talkByInfluenceVeryBad, config.talkByInfluenceBad, config.talkByInfluenceNormal, config.talkByInfluenceGood, config.talkByInfluenceVeryGood };
            TalkModule.TalkBlock Talk() => Assert.Single(Module<TalkModule>.Instance.TalkPool, t => blocks.Contains(t.Block)).Block;
            Assert.Same(config.talkByInfluenceNormal, Talk());
            var opened = new System.Collections.Generic.List<long>();
            Module<MissionModule>.Instance.OnMissionOpen += m => opened.Add(m.Id);
            var time = Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance;
            var rank = influence.InfluenceRank;
            float fell = 0;
            int risesBeforeTheDelay = 0;
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                if (influence.InfluenceRank != rank)
                {
                    Assert.Same(blocks[(int)influence.InfluenceRank], Talk());
                    if (influence.InfluenceRank == LevelRank.verylow) fell = time.totalTime;
                    else if (rank == LevelRank.verylow && time.totalTime - fell < config.directorEventBad.Delay) risesBeforeTheDelay++;
                    rank = influence.InfluenceRank;
                }
                return opened.Contains(4207);
            }, 40000), $"{time.GameDateTime} {rank}");
            Assert.Equal(LevelRank.verylow, influence.InfluenceRank);
            Assert.True(time.totalTime - fell >= config.directorEventBad.Delay, $"{time.totalTime} {fell}");
            Assert.True(risesBeforeTheDelay > 0);
        }

        static void EventCircleAtABench()
        {
            Play.NewGame();
            // Two students come to school: the circle's actors are found among them.
            var characters = Module<CharacterModule>.Instance;
            var students = new[] { 0, 1 }.Select(_ => characters.StudentRecruitSubModule.RecruitStudent(characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false))).ToArray();
            CloseTheMilestones();
            var circles = Module<EventCircleModule>.Instance;
            EventCircle.EventCircleInstanceV2 played = null, stopped = null;
            circles.OnEventCirclePlay += c => played = c;
            circles.OnEventCircleStop += c => stopped = c;
            // A bench, unlocked when the school opens, is bought from the build panel and put down in the school; while the
            // clock runs, its tick brings the greeting circle of the event circles' list.
            Assert.Equal(2401, Play.BuildFurniture(2401, new Vector3Int(6, 0, 6)).furniture.Id);
            Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.SetSimulationSpeed(ProjectSchoolNs.TimeNs.SimulationSpeedType.Quadruple);
            // They come in at the school gate and walk from there.
            Assert.True(Play.Until(() => students.All(s => s.IsVisible), 60));
            Assert.All(students, s => Assert.Equal(Module<MapModule>.Instance.MaplandSubModule.GetGatePosition(0), s.Position));
            Assert.True(Play.Until(() => played != null, 1200));
            Assert.Equal(3001, played.Id);
            Assert.True(Module<MissionModule>.Instance.IsOpenedOrActivedMissionById(1006));
            // It plays once the two students have walked to their places at the bench: each actor holds one of them.
            Assert.All(played.Actors, a => Assert.Contains(Assert.Single(a.agentCharacterList.Keys), students));
            Assert.All(played.Actors, a => Assert.True(Vector3.Distance(a.agentList[0].Character.Position, a.actorPoint.position) < 0.5f));
            Assert.All(students, s => Assert.Same(played, s.currentEventCircle));
            // A click on its balloon selects it: the inspector shows the greeting's own page, with its two students, and not the
            // character inspector beside it.
            played.balloon.button.onClick.Invoke();
            Play.Frames(2);
            var inspector = ObjectInspectorPanel.Instance.eventCircleInspecter;
            Assert.True(inspector.gameObject.activeInHierarchy);
            Assert.False(ObjectInspectorPanel.Instance.characterInspecter.gameObject.activeInHierarchy);
            Assert.Equal("问候", inspector.transform.Find("TopInfo/Name").GetComponent<TMPro.TMP_Text>().text);
            Assert.True(students.ToHashSet<object>().SetEquals(inspector.GetComponentsInChildren<CharacterCardV2>().Select(c => c.GetDataObject())));
            // Its mission says the greeting, then the circle ends, lets the students go and is gone.
            Assert.Contains(Object.FindObjectsOfType<CommonSoftMessageBoxV2>(), box => box.InfoMessage.text.EndsWith("问候：</color>早上好！今天也一起加油吧！"));
            Assert.True(Play.Until(() => stopped == played, 600));
            Assert.True(Module<MissionModule>.Instance.IsCompletedMission(1006));
            Assert.All(students, s => Assert.Null(s.currentEventCircle));
            Play.Frames(1);
            Assert.False(played);
            Assert.All(students, s => Assert.DoesNotContain(s.characterBehaviourGroup, b => b.Id == 2402));
        }
    }
}
