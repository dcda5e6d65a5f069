using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    public class FirstYearTests
    {
        [Fact]
        public void ASchoolRunAsTheTutorialTeachesGetsThroughItsFirstYear() => GameProcess.Run(typeof(FirstYearTests), nameof(FirstYear));

        static CharacterModule Characters => Module<CharacterModule>.Instance;
        static TimeModule Time => Module<TimeModule>.Instance;

        // A school built as the tutorial teaches (a building, a classroom with its desk and dean, a food counter and a toilet;
        // OrganizationPlayTests and BuildPanelTests play those builders) joins the town; the clock runs at the HUD's fastest
        // speed through the year while the player admits the applicants as they come, assigns them, plans the class's courses
        // and answers every box and panel: the school reaches the second year with more money than it began with, its fees
        // paying for its dean and rooms.
        static void FirstYear()
        {
            Play.NewGame();
            var school = Module<SchoolModule>.Instance;
            OrganizationPlayTests.Building();
            var classes = new List<Class> { NewClass(2) };
            Play.BuildFurniture(3301, new Vector3Int(10, 0, 12));
            Play.BuildFurniture(3303, new Vector3Int(12, 0, 12));

            // the town joined from its inspector
            var town = Module<StudentSourcesModule>.Instance.localStudentSource;
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapSelecterSubModule.SetSelectObject((OutsideStudentSource)town.owner);
            Play.Click(ObjectInspectorPanel.Instance.GetComponentInChildren<StudentSourceInspector>().transform, "KnockDoor");
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm");
            Play.Frames(1);
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm");
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == UI_Main.Instance.recruitPanel));
            UI_Main.Instance.PopAllStates();
            var money = school.money;
            Time.OnGameDayEnd += day => System.Console.WriteLine($"{Time.GameDateTime}: ￥{school.money}, {Characters.StudentSubModule.studentList.Count} students");

            bool planned = false;
            bool over = false;
            long last = 0;
            int frames = 0, stopped = 0;
            var ok = Play.Until(() =>
            {
                if (Time.GameDateTime.Year > 1 || over) return true;
                // a panel or box that stops the clock is answered, the others now and then
                if (++frames % (Time.GameDateTime.Ticks == last ? 10 : 600) == 0) Answer(ref over);
                // a cutscene that holds the clock is skipped: the cancel key held
                stopped = Time.GameDateTime.Ticks == last ? stopped + 1 : 0;
                if (stopped > 600 && Module<ProjectSchoolNs.CutsceneModule>.Instance.IsInCutScene)
                {
                    UnityEngine.InputSystem.Keyboard.current.Press(UnityEngine.InputSystem.Key.Escape);
                    Play.Frames(120);
                    UnityEngine.InputSystem.Keyboard.current.Release(UnityEngine.InputSystem.Key.Escape);
                    stopped = 0;
                }
                last = Time.GameDateTime.Ticks;
                if (town.GetRecruitableStudents().Any() && !Time.IsTimeLock && !Time.IsRest && UI_Main.Instance.currentState == null)
                {
                    Admit(classes);
                    if (!planned)
                    {
                        planned = true;
                        Plan();
                    }
                }
                if (Time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                return false;
            }, 2000000);
            Assert.True(ok && !over, $"{Time.GameDateTime}");
            Assert.True(school.money > money, $"￥{money} → ￥{school.money}");
        }

        // the HUD's data button, the overview's students button, the student panel's recruit button: the recruit page admits
        // all; back on the student panel each new student's card assigns the student to the class of the student's grade, while
        // there is one (the class moves up a grade at each month's exam)
        static void Admit(List<Class> classes)
        {
            var hud = UI_Main.Instance;
            OpenStudents();
            Play.Click(hud.studentPanel.transform, "Recruit");
            Play.Frames(2);
            Play.Click(hud.studentRecruitPanel.transform, "AutoSelect");
            Play.Frames(2);
            hud.PopAllStates();
            foreach (var student in Characters.StudentSubModule.studentList.Where(s => ((Student)s.Job).OwnerClass == null).ToArray())
            {
                var cls = classes.FirstOrDefault(c => c.gridLevel == ((Student)student.Job).Level);
                if (cls == null) continue;
                OpenStudents();
                var card = hud.studentPanel.GetComponentsInChildren<CharacterCardV2>().Single(c => c.curCharacter == student);
                Play.Click(card.transform, "Assign");
                Play.Frames(2);
                Object.FindObjectsOfType<CommonUIMenu>().SelectMany(m => m.GetComponentsInChildren<CommonUIMenuItem>())
                    .First(i => i.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text.StartsWith(cls.GetName())).GetComponent<Button>().onClick.Invoke();
                Play.Frames(2);
                hud.PopAllStates();
            }
        }

        static void OpenStudents()
        {
            var hud = UI_Main.Instance;
            hud.PopAllStates();
            Play.Click(Object.FindObjectOfType<SchoolInfoPanel>().transform, "Data");
            Play.Frames(2);
            Play.Click(hud.dataPanel.transform, "Pages/概览/Students");
            Play.Frames(2);
        }

        // a classroom with its desk built from the facility tab in the building, a new teacher seated as its dean from its inspector
        static Class NewClass(int x)
        {
            UI_Main.Instance.PopAllStates();
            var cls = (Class)OrganizationPlayTests.BuildRoom(6, x, Mathf.Min(3, 13 - x));
            var inspector = OrganizationPlayTests.ClickRoom(cls);
            OrganizationPlayTests.Seat(inspector, cls.ClassDean, OrganizationPlayTests.Teacher());
            UI_Main.Instance.PopAllStates();
            return cls;
        }

        static void Plan()
        {
            var hud = UI_Main.Instance;
            hud.MainButtonPanel.transform.Find("Course").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            var cards = hud.CoursePanel.transform.Find("Pages/Schedule/Content/BaseCourses/Cells");
            for (int i = 0; i < 3; i++)
            {
                Play.Click(cards.GetChild(0), "");
                Play.Click(cards.GetChild(1), "");
            }
            hud.PopAllStates();
        }

        // the panels and boxes that stop the clock, answered as they show
        static void Answer(ref bool over)
        {
            var hud = UI_Main.Instance;
            if (hud.currentState is EndingGoalSelectPanel goals)
                goals.goalBlocks[0].toggle.isOn = true;
            if (hud.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones)
                Play.Click(milestones.transform, "Close");
            Play.EndTheStage();
            if (Object.FindObjectOfType<CatRenamePanel>() is { } rename && rename.isActiveAndEnabled) rename.applyBTN.button.onClick.Invoke();
            if (Object.FindObjectOfType<GraduationPhotoPanel>() is { } photo && photo.gameObject.activeSelf)
            {
                Play.Click(photo.transform, "Select/TakePicture");
                Play.Frames(2);
                Play.Click(photo.transform, "Mask/Finish");
            }
            if (Object.FindObjectOfType<ExamPerformancePanel>() is { } result) Play.Click(result.transform, "Close");
            foreach (var box in Object.FindObjectsOfType<CommonMessageBox>().Where(b => !(b is CommonSoftMessageBoxV2)))
            {
                if (box.Title.text == "废校 游戏结束") { over = true; return; }
                var buttons = box.ButtonRoot.GetComponentsInChildren<Button>();
                (buttons.Length > 0 ? buttons[0] : box.CloseButton).onClick.Invoke();
            }
        }
    }
}
