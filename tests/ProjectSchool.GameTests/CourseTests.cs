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

        static CharacterModule Characters => Module<CharacterModule>.Instance;

        // a classroom built from its template (as OrganizationBuilder does) with its desk, and two students in the class
        static Class BuildClassWithStudents()
        {
            var organizations = Module<OrganizationModule>.Instance;
            var map = Module<MapModule>.Instance;
            Assert.True(organizations.TryGetOrganizationTemplete(6, out Organization template));
            var facilityTemplate = template.BuildFacility.facility;
            var room = map.CreateNewRoomFromFacility(facilityTemplate);
            var cells = new List<Vector3Int>();
            for (int x = 2; x < 5; x++)
                for (int z = 2; z < 5; z++)
                    cells.Add(new Vector3Int(x, 0, z));
            map.AddRoomPoints(room, cells);
            var cls = (Class)organizations.CreateOrganizationFromTemplate(template, map.FacilitySubModule.CreateNewFacility(room, facilityTemplate));
            cls.SetNewInstanceNumber();
            cls.SetParent(organizations.RootOrganization);
            map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            for (int i = 0; i < 2; i++)
            {
                var student = Characters.StudentRecruitSubModule.RecruitStudent(Characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false));
                Assert.True(cls.ClassMember.SetupCharacter(student));
            }
            Play.Frames(10);
            return cls;
        }

        static void Courses()
        {
            Play.NewGame();
            var cls = BuildClassWithStudents();
            var lessons = Module<LessonModule>.Instance;
            var literature = lessons.GetCourse(1101);

            // the bottom panel's course button opens the course panel on its schedule page, the class's tab selected
            var hud = UI_Main.Instance;
            hud.MainButtonPanel.transform.Find("Course").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            Assert.Same(hud.CoursePanel, hud.currentState);
            var page = hud.CoursePanel.transform.Find("Pages/Schedule");
            Assert.True(page.gameObject.activeInHierarchy);
            Assert.Same(cls, page.GetComponent<ClassScheduleUI>().ClassLessonPlanUI.CurClass);

            // the culture card goes into the class's next free lesson: today's first lesson
            var plan = lessons.GetClassLessonPlanFromClass(cls);
            var firstLesson = plan.GetLessonSlotsByDay(Module<TimeModule>.Instance.Day)[1];
            Assert.False(firstLesson.BasicLayer.IsSet);
            Play.Click(page, "Content/BaseCourses/Cells/LessonBigCell(Clone)");
            Assert.True(firstLesson.BasicLayer.IsSet);
            Assert.Equal(CategoryType.culture, firstLesson.BasicLayer.CategoryType);

            // at the lesson's end bell the literature lesson, taught in the classroom, ends normally and counts as studied
            var taught = new List<Lesson>();
            lessons.OnEndLesson += lesson => taught.Add(lesson);
            Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Quadruple);
            Assert.True(Play.Until(() => taught.Exists(l => l.Course == literature && l.IsNormalEnd), 6000));
            Assert.Equal(1, lessons.StudyLessonCountDict[literature.Id]);
        }

        // the confirm button of the message box with that title
        static void Confirm(string title)
        {
            var box = System.Array.Find(Object.FindObjectsOfType<CommonMessageBox>(), b => b.Title.text == title);
            System.Console.Error.WriteLine(string.Join(",", System.Array.ConvertAll(Object.FindObjectsOfType<CommonMessageBox>(), b => b.Title.text + ":" + b.ButtonRoot.GetComponentsInChildren<Button>().Length)));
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

            // at the semester's exam point the exam mini-game opens its panel with a copy of each student at a desk
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple && !game.panel)
                {
                    Play.Click(timeControl, "Speed4");
                }
                return game.panel;
            }, 100000), $"{time.GameDateTime}");
            Assert.True(game.panel.gameObject.activeSelf);
            Assert.Equal(2, game.ShowStudents.Count);

            // the player starts it; balloons rise over the students for the exam's seconds, then the whistle box
            Confirm("学生们开始考试了");
            game.OnExamEnd += () => System.Console.Error.WriteLine("DBG examend");
            exams.OnFinishExam += r => System.Console.Error.WriteLine("DBG finish");
            Assert.True(game.isOnExam);
            Assert.True(Play.Until(() => !game.isOnExam, 2000));
            Confirm("考试结束");

            // the students got their scores, the result panel shows them and its close lets the clock go on
            Play.Frames(600);
            System.Console.Error.WriteLine($"DBG scene={(bool)game.SceneGo} panel={game.panel.isOpen} bg={Object.FindObjectOfType<BackGroundManager>().BG.enabled} t={Object.FindObjectOfType<BackGroundManager>().BG.normalizedTime} mode={Object.FindObjectOfType<BackGroundManager>().BG.timeMode} ts={Time.timeScale} udt={Time.unscaledDeltaTime} n={Object.FindObjectsOfType<ExamPerformancePanel>(true).Length} m={Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.GetType()}");
            Assert.True(Play.Until(() => Object.FindObjectOfType<ExamPerformancePanel>(), 600));
            Assert.Equal(2, exams.SchoolExamResult.TotalCount);
            Assert.All(cls.GetAllStudents(), s => Assert.Contains(exams.SchoolExamResult.MajorResult.Values, m => m.PassedResults.Exists(r => r.character == s) || m.FailResults.Exists(r => r.character == s)));
            Play.Click(Object.FindObjectOfType<ExamPerformancePanel>().transform, "Close");
            Assert.True(Play.Until(() => time.TimePoint.Month == 2 && time.IsGameDayStart, 40000), $"{time.GameDateTime}");
            Assert.Equal(1, exams.ExamCount);
            Assert.False(time.IsTimeLock);
        }
    }
}
