using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Zennerix.SemesterSystem;

namespace ProjectSchool.GameTests
{
    public class TeachingTests
    {
        [Fact]
        public void AWeekOfLessonsGoesOnOnceTheCoursesFillAndShowsTheKnowledgeIcons() => GameProcess.Run(typeof(TeachingTests), nameof(Lessons));

        [Fact]
        public void TheExamPassesTheStudentsWithTheMajorsKnowledgeScoresByItsCurveAndSeatsEveryStudent() => GameProcess.Run(typeof(TeachingTests), nameof(Exam));

        [Fact]
        public void TheYearsStagesEndWithTheirPanelCountingReputationThenMoneyByTheGoalsProgressAndCloseByApply() => GameProcess.Run(typeof(TeachingTests), nameof(YearStages));

        [Fact]
        public void TheSpeechsResultNamesItsLevelAndEffectAndRaisesTheReputation() => GameProcess.Run(typeof(TeachingTests), nameof(SpeechResult));

        static CharacterModule Characters => Module<CharacterModule>.Instance;
        static TimeModule Time => Module<TimeModule>.Instance;

        // a classroom built from its template (as OrganizationBuilder does) with its desk and students in the class
        internal static Class BuildClass(int x, int students)
        {
            var cls = (Class)Play.BuildOrganization(6, x, 2, 3, 3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(x + 1, 0, 3), default, Vector3.one);
            for (int i = 0; i < students; i++)
                Assert.True(cls.ClassMember.SetupCharacter(Play.RecruitStudent()));
            return cls;
        }

        // a class of two students with its dean, whose plan the player fills from the course panel's culture and science cards
        static Class PlannedClass()
        {
            var cls = BuildClass(2, 2);
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            Assert.True(cls.ClassDean.SetupCharacter(Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2())));
            var hud = UI_Main.Instance;
            hud.MainButtonPanel.transform.Find("Course").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            var cards = hud.CoursePanel.transform.Find("Pages/Schedule/Content/BaseCourses/Cells");
            for (int i = 0; i < 4; i++)
            {
                Play.Click(cards.GetChild(0), "");
                Play.Click(cards.GetChild(1), "");
            }
            hud.PopAllStates();
            return cls;
        }

        // the clock at the HUD's fastest speed; the player picks the first school goal and closes the milestones when they show
        static bool Run(System.Func<bool> done, int maxFrames = 150000) => Play.Until(() =>
        {
            if (done())
                return true;
            Play.AnswerQuakeRating();
            if (UI_Main.Instance.currentState is EndingGoalSelectPanel goals)
                goals.goalBlocks[0].toggle.isOn = true;
            if (UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones)
                Play.Click(milestones.transform, "Close");
            if (Time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
            return false;
        }, maxFrames);

        static void Confirm(string title) => Play.Box(title).ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();

        static Student Job(Zennerix.CharacterSystem.CharacterEntity character) => (Student)character.CharacterInfo.Job;

        static void Lessons()
        {
            Play.NewGame();
            var cls = PlannedClass();
            var plan = Module<LessonModule>.Instance.GetClassLessonPlanFromClass(cls);

            // the lessons fill both first courses; the week's plan then previews the second, open-ended one, and every
            // lesson and preview of the following days goes on with no error logged (nor a missing knowledge icon)
            var log = new System.IO.StringWriter();
            var console = System.Console.Error;
            System.Console.SetError(log);
            bool Full() => cls.GetAllStudents().All(s => new[] { 1101L, 1201 }.All(id => Job(s).Knowledge.TryGetValue(id, out var p) && p.Progress >= 1));
            var filled = Run(Full);
            var day = Time.Day;
            var week = Run(() => Time.Day == day + 3);
            System.Console.SetError(console);
            Assert.True(filled && week, $"{Time.GameDateTime}");
            Assert.Equal("", log.ToString());
            Assert.Contains(plan.LessonSlots, s => s.ActiveLayer.PreviewCourse?.Id == 1102);
            Assert.Contains(plan.LessonSlots, s => s.ActiveLayer.PreviewCourse?.Id == 1202);
        }

        static void Exam()
        {
            Play.NewGame();
            var cls = PlannedClass();
            // a second classroom with one student and no lessons
            var other = BuildClass(6, 1);
            var game = Module<ExaminationMiniGameModule>.Instance;
            var exams = Module<ExaminationModule>.Instance;

            // the exam's mini-game seats each of the three students who sit it
            Assert.True(Run(() => game.panel), $"{Time.GameDateTime}");
            Assert.Equal(3, game.ShowStudents.Count);
            Confirm("学生们开始考试了");
            Assert.True(Play.Until(() =>
            {
                foreach (var balloon in Object.FindObjectsOfType<ExamMiniGameBalloon>())
                    balloon.OnPointerClick(new PointerEventData(EventSystem.current));
                return !game.isOnExam;
            }, 2000));
            Confirm("考试结束");
            Assert.True(Play.Until(() => Object.FindObjectOfType<ExamPerformancePanel>(), 600));

            // the major asks for culture and science: the taught students have them and pass with all of it, the other
            // has none and fails; each adds the school's score by its result's factor and the major's curve (1 at
            // difficulty 1), so 100 for each one passed with all of it and 0 for the failed one
            Assert.All(cls.GetAllStudents(), s => Assert.True(Job(s).ExaminationResult.IsPass && Job(s).ExaminationResult.IsPerfect));
            var failed = Job(other.GetAllStudents().Single()).ExaminationResult;
            Assert.False(failed.IsPass);
            Assert.Equal(0, failed.SchoolScore);
            Assert.All(cls.GetAllStudents(), s => Assert.Equal(100, Job(s).ExaminationResult.SchoolScore));
            Assert.Equal(200, exams.SchoolExamResult.SchoolScore);
            Assert.Equal(2, exams.SchoolExamResult.PassedCount);
            Assert.Equal(3, exams.SchoolExamResult.TotalCount);
        }

        static void YearStages()
        {
            Play.NewGame();
            // a classroom of the first grade with two students meets the first stage's goals; the second stage asks for two
            // teachers and four students, and the school has two students
            BuildClass(2, 2);
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            // each month of the year has its stage: the first ends on the year's fifth day, the second opens with the next
            // month and ends on its fifth day; each stage's panel counts its reputation, then its money, by its goals'
            // progress (the milestones past 40% and 90% of each goal), marks the school by its goals' mean progress, and
            // Apply closes it and adds both: the goals met give the highest mark, 10 and 500, the second stage less;
            // each stage opens with its block in the mission window (shown or not), and the block leaves it as the stage ends
            StageReward met = null;
            // the week's exam, the student sources' summary and a stray cat's box hold the clock
            bool Held()
            {
                if (Time.IsTimeLock)
                {
                    Play.DeclineStrayCat();
                    Play.TakeTheExam();
                    Play.EndTheStage();
                }
                return false;
            }
            string[] Blocks() => MissionSystem.MissionWindow.Instance.MissionRoot.GetComponentsInChildren<MissionSystem.StageUIBlock>(true).Select(b => b.missionTitle.text).ToArray();
            foreach (var stage in new[] { "第一阶段", "第二阶段" })
            {
                Assert.True(Run(() => Blocks().Contains(stage) || Held()), $"{Time.GameDateTime}");
                Assert.Equal(new[] { stage }, Blocks());
                Assert.True(Run(() => Object.FindObjectOfType<StageEndPanel>() || Held()),
                    $"{Time.GameDateTime} {UI_Main.Instance.currentState} " + string.Join(",", Object.FindObjectsOfType<CommonMessageBox>().Select(b => b.Title.text)));
                var panel = Object.FindObjectOfType<StageEndPanel>();
                Assert.Equal(stage, panel.stageName.text);
                var reward = panel.reward;
                var reputation = Module<RPModule>.Instance.RP;
                Assert.True(Play.Until(() => panel.state == StageEndPanel.StageEndPanelstate.money, 300));
                Assert.Equal($"{reward.reputation}", panel.reputationCounter.text);
                Assert.Equal($"{reputation + reward.reputation}", panel.reputationFullCounter.text);
                Assert.Equal(reputation + reward.reputation, panel.reputationCurrentSlider.value);
                Assert.True(Play.Until(() => panel.applybtn.gameObject.activeSelf, 300));
                Assert.Equal($"{reward.money}", panel.moneyCounter.text);
                if (met == null)
                    Assert.Equal((LevelRank.veryhigh, 10, 500), (reward.level, reward.reputation, reward.money));
                else
                    Assert.True(reward.level < met.level && reward.reputation < met.reputation && reward.money < met.money, $"{reward.level} {reward.reputation} {reward.money}");
                met ??= reward;
                var money = Module<SchoolModule>.Instance.money;
                Play.Click(panel.transform, "Apply");
                Play.Frames(2);
                Assert.False(Object.FindObjectOfType<StageEndPanel>());
                Assert.Equal(money + reward.money, Module<SchoolModule>.Instance.money);
                Assert.Equal(reputation + reward.reputation, Module<RPModule>.Instance.RP);
                Assert.Empty(Blocks());
            }
            Assert.Equal(2, Time.Month + 1);
        }

        static void SpeechResult()
        {
            Play.NewGame();
            // the speech desk, bought from the build panel and put down; its assembly asks in the afternoon
            Play.BuildFurniture(3, new Vector3Int(6, 0, 6));
            var reputation = Module<RPModule>.Instance.RP;
            Assert.True(Run(() => Object.FindObjectsOfType<CommonMessageBox>().Any(b => b.Title.text == "集会")), $"{Time.GameDateTime}");
            var box = Object.FindObjectsOfType<CommonMessageBox>().Single(b => b.Title.text == "集会");
            box.ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.GetComponentInChildren<TMP_Text>().text == "演讲").onClick.Invoke();
            var top = Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI);
            Assert.True(Play.Until(() => top.Find("SpeechPanel(Clone)/Themes/SpeechThemeBlock(Clone)") is { gameObject.activeInHierarchy: true }));
            Play.Click(top, "SpeechPanel(Clone)/Themes/SpeechThemeBlock(Clone)");
            Assert.True(Play.Until(() => top.Find("SpeechPanel(Clone)/Topics/SpeechWordBlockV2(Clone)") != null));
            Play.Click(top, "SpeechPanel(Clone)/Topics/SpeechWordBlockV2(Clone)");

            // the result: at 30/100 the atmosphere's level is the second, 平静, whose chance of a good effect is 一般
            Assert.True(Play.Until(() => top.Find("SpeechEnd(Clone)") != null));
            var end = top.Find("SpeechEnd(Clone)");
            Assert.Equal("30/100", end.Find("Atmosphere/Value").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("平静", end.Find("Level").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("因为本次演讲平静,听众获得正面效果的概率：一般", end.Find("Describe").GetComponent<TextMeshProUGUI>().text);

            // closing it ends the assembly, which raises the school's reputation
            var completed = false;
            Module<SpeechModule>.Instance.OnSpeechCompleted += () => completed = true;
            Play.Click(top, "SpeechEnd(Clone)/Close");
            Assert.True(Play.Until(() => completed && Module<RPModule>.Instance.RP > reputation, 600));
            Assert.Equal(reputation + 2, Module<RPModule>.Instance.RP);
        }
    }
}
