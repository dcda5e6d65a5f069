using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.ReminderNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class CharacterClockTests
    {
        [Fact]
        public void TheStudentSourcesInspectorShowsItsDescriptionAndRecruitingSpeed() => GameProcess.Run(typeof(CharacterClockTests), nameof(SourceInspector));

        [Fact]
        public void AStudentLeftHungryAndThirstyDropsOutAndIsSentHome() => GameProcess.Run(typeof(CharacterClockTests), nameof(DropOut));

        [Fact]
        public void ARoomsInspectorShowsItsEnvironmentAndItsCleanlinessTipWhenHovered() => GameProcess.Run(typeof(CharacterClockTests), nameof(Environment));

        [Fact]
        public void TheThirdPersonViewOpensOnThePrincipalAndClosesFromItsPanel() => GameProcess.Run(typeof(CharacterClockTests), nameof(ThirdPerson));

        [Fact]
        public void TheDataPanelsStudentAndTeacherCountsTipTheirSatisfactionBands() => GameProcess.Run(typeof(CharacterClockTests), nameof(SatisfactionTips));

        static Transform TimeControl => UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");

        // The student source's inspector (a click on the source) shows its description and, once the player knocks at its door,
        // the recruiting speed of the students' satisfaction band.
        static void SourceInspector()
        {
            Play.NewGame();
            var source = Module<StudentSourcesModule>.Instance.localStudentSource;
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject((OutsideStudentSource)source.owner); // a click on the source
            var inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<StudentSourceInspector>().transform;
            Assert.Equal(source.config.descriptionI18n.GetText(), inspector.Find("DescriptionNameTMP").GetComponent<TextMeshProUGUI>().text);
            Assert.NotEmpty(source.config.descriptionI18n.GetText());
            Play.Click(inspector, "KnockDoor");
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm"); // the subscribe panel
            Play.Frames(1);
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm"); // the confirm panel: the first batch comes
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == UI_Main.Instance.recruitPanel));
            Play.PressCancel();
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject((OutsideStudentSource)source.owner);
            inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<StudentSourceInspector>().transform;
            Play.Frames(2);
            var speed = Module<SchoolModule>.Instance.curStudentSatisfactionLevel;
            Assert.Equal(speed.studentRecruitSpeedText.GetText(), inspector.Find("SpeedText").GetComponent<TextMeshProUGUI>().text);
            Assert.NotEmpty(speed.studentRecruitSpeedText.GetText());
        }

        // A hard personnel requirement chosen in the new game's settings: a student alone at school, with nothing to eat or drink,
        // grows unhappy until he drops out; the drop-out's box and reminder show, the reminder opens the drop-out list with him,
        // and he walks home through the gate, then leaves the roster.
        static void DropOut()
        {
            var menu = Play.StartToMainMenu();
            Play.Click(menu, "MainMenu/NewGame");
            var loaded = false;
            GameLoadingManager.Instance.OnLoadingStateChanged += (sender, args) => loaded = !args.IsLoading;
            Play.Click(menu, "ModeMenu/Mode1");
            var settings = Object.FindObjectOfType<CreateGameSettingPanel>().transform;
            Play.Click(settings, "FirstPage/PersonnelRequirementDifficultySelect/Right");
            Assert.Equal(Framework.I18nMgr.GetText("严格"), settings.Find("FirstPage/PersonnelRequirementDifficultySelect/Text").GetComponent<TextMeshProUGUI>().text);
            Play.Click(settings, "SecondRoot/Confirm");
            Assert.True(Play.Until(() => loaded));

            var student = Play.RecruitStudent(); // as the recruit page admits him (CharacterTests.Recruit)
            var students = Module<CharacterModule>.Instance.StudentSubModule;
            var time = Module<TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple) Play.Click(TimeControl, "Speed4");
                return students.DropOutStudentViewList.Contains(student);
            }, 30000), $"{time.GameDateTime} {student.CharacterInfo.Satisfaction} " + string.Join(",", new[] { CharacterCustomPropertyType.HungerProperty, CharacterCustomPropertyType.ThirstyProperty, CharacterCustomPropertyType.RecreationProperty }
                .Select(t => student.GetCharacterCustomProperty<CommonCharacterConfigProperty_Float>(t, false).Value)));
            // from here on: whether he has walked a way from where he dropped out, on his way home
            var start = student.Position;
            var walked = false;
            bool Watch() { walked |= student.currentBehaviour?.Graph.Id == 3304 && Vector3.Distance(student.Position, start) > 1f; return true; }
            // the drop-out's box names him
            Assert.True(Play.Until(() => Watch() && Object.FindObjectsOfType<CommonSoftMessageBoxV2>().Any(b => b.InfoMessage.text.Contains(Framework.I18nMgr.GetText("学生退学")) && b.InfoMessage.text.Contains(student.Name)), 120));
            var reminder = Object.FindObjectOfType<DropOutStudentReminder>();
            Assert.True(Play.Until(() => Watch() && reminder.isActiveAndEnabled && reminder.ShowReminder, 120));
            reminder.GetComponent<Button>().onClick.Invoke();
            var list = Object.FindObjectOfType<DropOutStudentPanel>();
            Assert.True(Play.Until(() => Watch() && list.GetComponentsInChildren<TMP_Text>().Any(t => t.text == student.Name), 60));
            // he walks out (the go-home behaviour, added under its name) and, once home, leaves the roster and his class
            Assert.True(Play.Until(() => Watch() && !Module<CharacterModule>.Instance.CharacterEntities.ContainsKey(student.Id), 3000), $"{student.Position} {student.currentBehaviour?.Graph.Id}");
            Assert.True(walked, $"{start} {student.Position}");
            Assert.DoesNotContain(student, students.studentList);
        }

        // A click on a classroom opens its inspector: the info page shows the room's light, temperature, noise, cleanliness and
        // beauty; the mouse held over the cleanliness cell shows its tip, the band of the room's cleanliness with its value; the
        // page's score rows show what the room's size and furniture add.
        static void Environment()
        {
            Play.NewGame();
            // a classroom with its desk, as CourseTests sets it up
            var room = Play.BuildOrganization(6, 2, 2, 3, 3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            UI_Main.Instance.PopAllStates();
            Play.Frames(2);
            Play.PointAtFloor(room.MapFacility.Room.Occupy[0]);
            Play.LeftClick();
            var inspector = ObjectInspectorPanel.Instance.organizationInspector.transform;
            Play.ClickTab(inspector, "Tabs/InfoTitle");
            Play.Frames(2);
            var clean = (RectTransform)inspector.Find("Pages/Info/Environment/Clean");
            Assert.True(clean.gameObject.activeInHierarchy, $"{ObjectInspectorPanel.Instance.isOpen} {Module<MapModule>.Instance.MapSelecterSubModule.selectTarget} {inspector.gameObject.activeInHierarchy} {inspector.Find("Pages/Info").gameObject.activeSelf} {clean.parent.gameObject.activeSelf} {clean.gameObject.activeSelf}");
            var cleanliness = room.MapFacility.Cleanliness;
            Assert.Equal((cleanliness * 100f).ToString("0"), clean.Find("Counter").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(room.MapFacility.Temperature.ToString("0") + "<size=14>℃</size>", inspector.Find("Pages/Info/Environment/Temperatrue/Counter").GetComponent<TextMeshProUGUI>().text);

            // the tip the tips handler shows while the cursor rests on the cell (the element's I_Tipsable)
            I_Tipsable cell = clean.GetComponent<UIOrganizationEnvironmentBlock>();
            Assert.True(cell.Tipsable);
            var tip = cell.GetTipsData().GetComponent<UIOrganizationEnvironmentTips>();
            Assert.Equal(Framework.I18nMgr.GetText("清洁"), tip.titleText.text);
            Assert.Equal(CommonMiscTable.GetCleanConfig(cleanliness).GetText() + "(" + (cleanliness * 100).ToString("0") + ")", tip.statusText.text);
            Assert.NotEmpty(CommonMiscTable.GetCleanConfig(cleanliness).GetText());

            // the page's score rows: what the room's conditions, leader posts and furniture add to its score
            var score = inspector.Find("Pages/Info/Score");
            Assert.True(score.gameObject.activeInHierarchy);
            var rows = score.GetComponentsInChildren<EnvironmentLevelPointUIElement>().Select(r => r.transform.Find("Name").GetComponent<TMP_Text>().text + r.transform.Find("Score").GetComponent<TMP_Text>().text).ToList();
            // the 3×3 classroom's size is in its suitable band (+5); its leader post is empty (0); the desk is furniture of no extra points
            Assert.Equal(new[] { Framework.I18nMgr.GetText("适宜") + "+5", Framework.I18nMgr.GetText("评分项目缺少职员", "缺少职员") + "0", Framework.I18nMgr.GetText("专属家具加分") + "0" }, rows);
        }

        // The HUD's third-person button puts the player in the principal's shoes: the view follows him from the school's gate and
        // its panel shows his needs; the panel's escape button gives the usual view back.
        static void ThirdPerson()
        {
            Play.NewGame();
            var mode = Module<ThirdPersonMode>.Instance;
            var log = new System.IO.StringWriter();
            var stderr = System.Console.Error;
            System.Console.SetError(log);
            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/ThirdPerson");
            Play.Frames(10);
            System.Console.SetError(stderr);
            GameProcess.AssertNoErrors(log.ToString());
            Assert.True(mode.isEnable);
            var panel = UI_Main.Instance.ThirdPersonPanel;
            Assert.True(panel.gameObject.activeInHierarchy);
            Assert.Same(Module<PresidentModule>.Instance.President, mode.Controller.controlCharacter);
            Assert.True(mode.thirdPersonRoot.gameObject.activeSelf);

            Play.Click(panel.transform, "Esc");
            Play.Frames(2);
            Assert.False(mode.isEnable);
            Assert.False(panel.gameObject.activeInHierarchy);
            Assert.False(mode.thirdPersonRoot.gameObject.activeSelf);
        }

        // The data panel's overview: the students' count, hovered, tips the students' satisfaction with its band's title and the
        // modifiers behind it; the teachers' count tips the staff's satisfaction.
        static void SatisfactionTips()
        {
            Play.NewGame();
            Play.RecruitStudent(); // as the recruit page admits him (CharacterTests.Recruit)
            Play.Click(Object.FindObjectOfType<SchoolInfoPanel>().transform, "Data");
            var page = UI_Main.Instance.dataPanel.transform.Find("Pages/概览");
            Play.Frames(2);
            var satisfaction = Module<CharacterModule>.Instance.SatisfactionSubModule;
            // the tips the tips handler shows while the cursor rests on each count (its I_Tipsable)
            I_Tipsable students = page.Find("StudentCount").GetComponent<StudentSatisfactionTips>();
            Assert.True(students.Tipsable);
            var studentTip = students.GetTipsData().GetComponent<SatisfactionPanelTips_Student>();
            Play.Click(TimeControl, "Speed1");
            Assert.True(Play.Until(() => studentTip.StudentSatisfactionText.text != "", 300)); // refreshed each game minute
            Assert.Equal(satisfaction.StudentSatisfactionText, studentTip.StudentSatisfactionText.text);
            Assert.Equal(Zennerix.ResourcesLoader.schoolLoopConfig.SatisfactionLevel[1].GetTitle(), studentTip.StudentSatisfactionText.text);
            // the teachers' count, the cursor entering it: its tip refreshes and shows the staff's band
            var teachers = page.Find("TeacherCount");
            UnityEngine.EventSystems.ExecuteEvents.Execute(teachers.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
            var teacherTip = teachers.GetComponentInChildren<SatisfactionPanelTips_Staff>();
            Assert.Equal(satisfaction.TeacherSatisfactionText, teacherTip.TeacherSatisfactionText.text);
            Assert.NotEmpty(teacherTip.TeacherSatisfactionText.text);
        }
    }
}
