using System.Linq;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class CourseTests
    {
        [Fact]
        public void AClassGetsALessonPlanThroughTheCoursePanelAndItIsTaught() => GameProcess.Run(typeof(CourseTests), nameof(Courses));

        [Fact]
        public void AClassSitsTheExamThroughItsPanelAndTheClockGoesOn() => GameProcess.Run(typeof(CourseTests), nameof(Exam));

        [Fact]
        public void AutoPlanFromTheSchedulePageFillsTheClassLessonPlan() => GameProcess.Run(typeof(CourseTests), nameof(AutoPlan));

        [Fact]
        public void TheClassInspectorsScheduleBarEditsTheClassInTheCoursePanel() => GameProcess.Run(typeof(CourseTests), nameof(ScheduleBar));

        [Fact]
        public void TheHudsExamReminderShowsOnceTheSchoolHasStudents() => GameProcess.Run(typeof(CourseTests), nameof(ExamReminder));

        [Fact]
        public void ATeachingPipelineIsPlannedOnItsTabFromAStudentSourceToAFirstYearClass() => GameProcess.Run(typeof(CourseTests), nameof(Pipeline));

        static CharacterModule Characters => Module<CharacterModule>.Instance;

        // a classroom built from its template (as OrganizationBuilder does) with its desk, and two students in the class
        static Class BuildClassWithStudents()
        {
            var cls = (Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            for (int i = 0; i < 2; i++)
            {
                var student = Characters.StudentRecruitSubModule.RecruitStudent(Characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false));
                Assert.True(cls.ClassMember.SetupCharacter(student));
            }
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            Play.Frames(10);
            return cls;
        }

        static void Courses()
        {
            Play.NewGame();
            var cls = BuildClassWithStudents();
            // a teacher is the class's dean, who teaches its lessons
            var dean = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(cls.ClassDean.SetupCharacter(dean));
            var lessons = Module<LessonModule>.Instance;

            // the bottom panel's course button opens the course panel on its schedule page, the class's tab selected
            var page = OpenCoursePanel().Find("Pages/Schedule");
            Assert.True(page.gameObject.activeInHierarchy);
            Assert.Same(cls, page.GetComponent<ClassScheduleUI>().ClassLessonPlanUI.CurClass);

            // the culture card goes into the class's next free lesson, today's first, and the science card twice into the next two
            var slots = lessons.GetClassLessonPlanFromClass(cls).GetLessonSlotsByDay(Module<TimeModule>.Instance.Day);
            var cards = page.Find("Content/BaseCourses/Cells");
            Play.Click(cards.GetChild(0), "");
            Play.Click(cards.GetChild(1), "");
            Play.Click(cards.GetChild(1), "");
            Assert.Equal(new[] { 1101L, 1201, 1201 }, new[] { slots[1], slots[2], slots[3] }.Select(s => s.BasicLayer.GetCourse().Id));
            Assert.False(slots[4].BasicLayer.IsSet);
            UI_Main.Instance.PopAllStates();

            // at each lesson's end bell the lesson, taught in the classroom, ends normally and counts as studied; its
            // students learn what the course gives
            var taught = new List<Lesson>();
            lessons.OnEndLesson += lesson => { if (lesson.Course.courseType == CourseType.BaseCourse) taught.Add(lesson); };
            var time = Module<TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                // the tutorial's next mission asks for the school's goal: the player picks the first, whose first stage the
                // two students reach, and closes the milestones
                if (UI_Main.Instance.currentState is EndingGoalSelectPanel goals)
                    goals.goalBlocks[0].toggle.isOn = true;
                if (UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones)
                    Play.Click(milestones.transform, "Close");
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                return taught.Count == 3;
            }, 20000), $"{time.GameDateTime}");
            Assert.Equal(new[] { 1, 2, 3 }, taught.Select(l => l.Index));
            Assert.All(taught, l => Assert.True(l.IsNormalEnd));
            Assert.Equal(1, lessons.StudyLessonCountDict[1101]);
            Assert.Equal(2, lessons.StudyLessonCountDict[1201]);
            Assert.All(cls.GetAllStudents(), s => Assert.All(new[] { 1101L, 1201 }, id => Assert.True(((Student)s.CharacterInfo.Job).Knowledge[id].KnowledgeValue > 0)));
        }

        // the bottom panel's course button opens the course panel
        static Transform OpenCoursePanel()
        {
            var hud = UI_Main.Instance;
            hud.MainButtonPanel.transform.Find("Course").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            Assert.Same(hud.CoursePanel, hud.currentState);
            return hud.CoursePanel.transform;
        }

        static void AutoPlan()
        {
            Play.NewGame();
            var cls = BuildClassWithStudents();
            var lessons = Module<LessonModule>.Instance;
            var page = OpenCoursePanel().Find("Pages/Schedule");
            // auto-plan stays locked until the second research stage is researched
            Assert.False(page.Find("Content/AutoPlan").GetComponent<Button>().interactable);
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2302);
            UI_Main.Instance.PopAllStates();
            page = OpenCoursePanel().Find("Pages/Schedule");
            Assert.True(page.Find("Content/AutoPlan").GetComponent<Button>().interactable);

            // its button, once confirmed, sets as many of the class's lessons as the students' major has course points (a science and a culture lesson)
            var plan = lessons.GetClassLessonPlanFromClass(cls);
            Assert.DoesNotContain(plan.LessonSlots, s => s.SlotType == ClassLessonSlotMask.Normal && s.BasicLayer.IsSet);
            Play.Click(page, "Content/AutoPlan");
            Play.Frames(1);
            Confirm("自动排课");
            var planned = plan.LessonSlots.Where(s => s.SlotType == ClassLessonSlotMask.Normal && s.BasicLayer.IsSet).Select(s => s.BasicLayer.CategoryType).ToList();
            Assert.Equal(2, planned.Count);
            Assert.Contains(CategoryType.science, planned);
            Assert.Contains(CategoryType.culture, planned);
        }

        static void ScheduleBar()
        {
            Play.NewGame();
            var cls = BuildClassWithStudents();
            // a click on the classroom opens its inspector, with the class's schedule bar for today
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(cls);
            Play.Frames(2);
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var bar = ObjectInspectorPanel.Instance.GetComponentInChildren<SchduleBar>();
            Assert.Same(cls, bar.curClass);

            // its edit button opens the course panel on the schedule page with that class
            Play.Click(bar.transform, "Edit");
            Play.Frames(2);
            Assert.Same(UI_Main.Instance.CoursePanel, UI_Main.Instance.currentState);
            var page = UI_Main.Instance.CoursePanel.transform.Find("Pages/Schedule");
            Assert.True(page.gameObject.activeInHierarchy);
            Assert.Same(cls, page.GetComponent<ClassScheduleUI>().ClassLessonPlanUI.CurClass);
        }

        static void ExamReminder()
        {
            Play.NewGame();
            // a school without students shows no exam reminder
            var reminder = UI_Main.Instance.MainUIPanel.transform.Find("ExamTips");
            Assert.False(reminder.gameObject.activeSelf);

            // with a class of two students it shows, from the next five minutes' preview, how many of them would pass the coming exam
            BuildClassWithStudents();
            Assert.True(reminder.gameObject.activeSelf);
            Play.Click(UI_Main.Instance.uiMainPanel.transform.Find("TimeControl"), "Speed1");
            Assert.True(Play.Until(() => reminder.Find("Total").GetComponent<TMPro.TextMeshProUGUI>().text == "/2", 3000));
            var passing = Module<ExaminationModule>.Instance.PerformanceSchoolExamResult.PassedCount;
            Assert.Equal($"{passing}", reminder.Find("Progress").GetComponent<TMPro.TextMeshProUGUI>().text);

            // its tip counts the days left to the exam day
            var time = reminder.Find("Tips/TimeRemaining").GetComponent<TMPro.TextMeshProUGUI>().text;
            Assert.StartsWith($"{4 - Module<TimeModule>.Instance.Day}", time);
        }

        // the town's student source is joined through its inspector; its first applicants wait on the recruit page
        static StudentSourceInstance JoinTheTown()
        {
            var town = Module<StudentSourcesModule>.Instance.localStudentSource;
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject((OutsideStudentSource)town.owner);
            Play.Click(ObjectInspectorPanel.Instance.GetComponentInChildren<StudentSourceInspector>().transform, "KnockDoor");
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm");
            Play.Frames(1);
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm");
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == UI_Main.Instance.recruitPanel));
            return town;
        }

        static void Pipeline()
        {
            Play.NewGame();
            var cls = BuildClassWithStudents();
            var pipelines = Module<TeachingPipelineModule>.Instance;
            var town = JoinTheTown();
            var applicants = town.GetRecruitableStudents().ToList();
            Assert.NotEmpty(applicants);
            UI_Main.Instance.PopAllStates();

            // the pipeline tab shows once the second research stage unlocks it
            var panel = OpenCoursePanel();
            Assert.False(panel.Find("Tabs/Pipeline").gameObject.activeSelf);
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2302);
            Assert.True(panel.Find("Tabs/Pipeline").gameObject.activeSelf);
            panel.Find("Tabs/Pipeline").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            var page = panel.Find("Pages/Pipeline");
            Assert.True(page.gameObject.activeInHierarchy);
            Assert.True(page.Find("Empty").gameObject.activeSelf);

            // a new plan takes the town's student source, picked in its box
            Play.Click(page, "Empty/Create");
            Play.Frames(1);
            var candidate = System.Array.Find(Object.FindObjectsOfType<StudentSourceCandidateBlock>(), b => b.nameText.text == town.config.siteNameI18n.GetText());
            candidate.toggle.isOn = true;
            Confirm("选择生源点");
            var pipeline = Assert.Single(pipelines.pipelines);
            Assert.Same(town, pipeline.studentSource);
            Assert.False(page.Find("Empty").gameObject.activeSelf);
            Assert.NotNull(page.Find("Tabs").GetComponentInChildren<TeachingPipelineTab>());
            Assert.Equal(town.config.siteNameI18n.GetText(), page.Find("Main/Source/Has/Name").GetComponent<TMPro.TextMeshProUGUI>().text);

            // the first grade's add button picks the class, which the plan then fills with the source's applicants
            Play.Click(page, "Main/Classes/Grade1/Empty/Add");
            Play.Frames(1);
            var classBlock = Object.FindObjectOfType<TeachingPipelineClassCandidateBlock>();
            Assert.Same(cls, classBlock.curClass);
            classBlock.toggle.isOn = true;
            Confirm("选择班级");
            Assert.Same(cls, Assert.Single(pipeline.classes[0]));
            Assert.True(page.Find("Main/Classes/Grade1/List").gameObject.activeSelf);
            Assert.Same(cls, page.Find("Main/Classes/Grade1/List/Classes").GetComponentInChildren<ClassElementUI>().data);
            Assert.Empty(town.GetRecruitableStudents());
            Assert.Equal(2 + applicants.Count, cls.ClassMember.MemberCount);
            Assert.All(applicants, a => Assert.Contains(Characters.GetCharacterEntity(a.Character.Id), cls.ClassMember.GetMembers()));
            Assert.False(pipeline.IsError(out _, out _));

            // a second first-year class joins the plan through the grade's list button; the plan's delete button then lets both go
            var second = (Class)Play.BuildOrganization(6, 6, 2, 3, 3);
            Play.Frames(10);
            Play.Click(page, "Main/Classes/Grade1/List/Add");
            Play.Frames(1);
            System.Array.Find(Object.FindObjectsOfType<TeachingPipelineClassCandidateBlock>(), b => b.curClass == second).toggle.isOn = true;
            Confirm("选择班级");
            Assert.Equal(2, pipeline.classes[0].Count);
            page.Find("Tabs").GetComponentInChildren<TeachingPipelineTab>().deleteButton.onClick.Invoke();
            Confirm("删除计划");
            Assert.Empty(pipelines.pipelines);
            Assert.Empty(pipeline.classes[0]);
            Assert.Empty(pipelines.classDict);

            // one class in two plans: a plan takes the class and gives up the town to a second plan that takes it too; the second plan's delete button on the class leaves the first plan's link
            void PlanFromTheTownWithTheClass(string create)
            {
                Play.Click(page, create);
                Play.Frames(1);
                System.Array.Find(Object.FindObjectsOfType<StudentSourceCandidateBlock>(), b => b.nameText.text == town.config.siteNameI18n.GetText()).toggle.isOn = true;
                Confirm("选择生源点");
                Play.Click(page, "Main/Classes/Grade1/Empty/Add");
                Play.Frames(1);
                System.Array.Find(Object.FindObjectsOfType<TeachingPipelineClassCandidateBlock>(), b => b.curClass == cls).toggle.isOn = true;
                Confirm("选择班级");
            }
            PlanFromTheTownWithTheClass("Empty/Create");
            var first = Assert.Single(pipelines.pipelines);
            Play.Click(page, "Main/Source/Remove");
            PlanFromTheTownWithTheClass("Tabs/Create");
            var other = Assert.Single(pipelines.pipelines, p => p != first);
            Assert.Equal(new[] { first, other }, pipelines.classDict[cls]);
            Play.Click(page.Find("Main/Classes/Grade1/List/Classes").GetComponentInChildren<ClassElementUI>().transform, "Delete");
            Assert.Empty(other.classes[0]);
            Assert.Same(cls, Assert.Single(first.classes[0]));
            Assert.Same(first, Assert.Single(pipelines.classDict[cls]));
        }

        // the confirm button of the message box with that title
        static void Confirm(string title)
        {
            var box = Play.Box(title);
            box.ButtonRoot.GetComponentsInChildren<Button>()[0].onClick.Invoke();
        }

        static void Exam()
        {
            Play.NewGame();
            var cls = BuildClassWithStudents();
            var time = Module<TimeModule>.Instance;
            var exams = Module<ExaminationModule>.Instance;
            var game = Module<ExaminationMiniGameModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            // a teaching pipeline holds the class in its first grade
            var pipeline = Module<TeachingPipelineModule>.Instance.AddPipeline(Module<StudentSourcesModule>.Instance.localStudentSource);
            pipeline.AddClass(cls);
            // the students' source is the town, which the school has joined
            JoinTheTown();
            UI_Main.Instance.PopAllStates();
            // the clock run with the HUD's fastest speed (the game sets it back to normal at each day's start)
            bool Run(System.Func<bool> done) => Play.Until(() =>
            {
                if (done())
                {
                    return true;
                }
                Play.AnswerQuakeRating();
                if (UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones)
                {
                    Play.Click(milestones.transform, "Close");
                }
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                {
                    Play.Click(timeControl, "Speed4");
                }
                return false;
            }, 100000);

            // at the semester's exam point the exam mini-game opens its panel with a copy of each student at a desk
            Assert.True(Run(() => game.panel), $"{time.GameDateTime}");
            Assert.True(game.panel.gameObject.activeSelf);
            Assert.Equal(cls.ClassMember.MemberCount, game.ShowStudents.Count);

            // the player starts it; balloons rise over the students for the exam's seconds and each one clicked scores,
            // then the whistle's box ends it
            Confirm("学生们开始考试了");
            Assert.True(game.isOnExam);
            var clicked = new HashSet<ExamMiniGameBalloon>();
            Assert.True(Play.Until(() =>
            {
                foreach (var balloon in Object.FindObjectsOfType<ExamMiniGameBalloon>())
                    if (clicked.Add(balloon))
                        balloon.OnPointerClick(new PointerEventData(EventSystem.current));
                return !game.isOnExam;
            }, 2000));
            Assert.True(clicked.Count > 0);
            Assert.Equal(clicked.Count, game.Score);
            Assert.Equal($"{game.Score}", game.panel.transform.Find("Score").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal("0", game.panel.transform.Find("Time").GetComponent<TMPro.TextMeshProUGUI>().text);
            Confirm("考试结束");

            // the class's students got their scores and the result panel shows them
            Assert.True(Play.Until(() => Object.FindObjectOfType<ExamPerformancePanel>(), 600));
            var result = Object.FindObjectOfType<ExamPerformancePanel>().transform.Find("Main/Result");
            Assert.StartsWith($"{exams.SchoolExamResult.PassedCount}<size=24>/{cls.ClassMember.MemberCount}", result.Find("PassCount").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal("上一次：无", result.Find("PassHistoryCount").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.False(game.panel.gameObject.activeSelf);
            Assert.Equal(cls.ClassMember.MemberCount, exams.SchoolExamResult.TotalCount);
            Assert.All(cls.GetAllStudents(), s => Assert.Same(s, cls.examinationResult.PassedResults.Concat(cls.examinationResult.FailResults).Single(r => r.character == s).character));

            // closing it and the student sources' summary ends the exam mission, and the clock goes on into next month's first school day
            Play.Click(Object.FindObjectOfType<ExamPerformancePanel>().transform, "Close");
            Play.Frames(1);
            var summary = Object.FindObjectOfType<StudentSourceSummaryPanel>().transform;
            var block = Assert.Single(summary.GetComponentsInChildren<StudentSourceSummaryBlock>());
            Assert.Equal("城镇", block.nameText.text);
            Assert.Equal("稳定", block.examResultText.text);
            Play.Click(summary, "Confirm");
            Assert.True(Run(() => time.TimePoint.Month == 2 && time.IsGameDayStart), $"{time.GameDateTime}");
            Assert.Equal(1, exams.ExamCount);
            Assert.Single(exams.ExamResultRecords);
            Assert.False(time.IsTimeLock);
            // the exam moved the class up a grade, and the pipeline with it
            Assert.Equal(2, cls.gridLevel);
            Assert.Same(cls, Assert.Single(pipeline.classes[1]));
            Assert.Empty(pipeline.classes[0]);
        }
    }
}
