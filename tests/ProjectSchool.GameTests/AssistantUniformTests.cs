using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Xunit;
using Zennerix.OrganizationSystem;

namespace ProjectSchool.GameTests
{
    // The principal's assistant on her schedule; a class's own uniform.
    public class AssistantUniformTests
    {
        [Fact]
        public void TheAssistantComesToSchoolOnHerSchedule() => GameProcess.Run(typeof(AssistantUniformTests), nameof(Assistant));

        static void Assistant()
        {
            Play.NewGame();
            // the assistant is her own preset staff member, not the principal; before her day she is away
            var assistant = Module<AssistantModule>.Instance.Assistant;
            Assert.NotNull(assistant);
            Assert.NotSame(Module<PresidentModule>.Instance.President, assistant);
            Assert.IsType<OtherStaff>(assistant.Job);
            Assert.Equal("李静", assistant.Name);
            Assert.False(assistant.IsAttendance);

            // the clock run at the HUD's fastest speed into her working hours (from 08:01): she has signed in and stands at her place by the gate
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple) Play.Click(timeControl, "Speed4");
                return time.DayTime >= 8 * 60 + 30;
            }, 2000));
            Assert.True(assistant.IsAttendance);
            Assert.True(assistant.IsVisible);
            Assert.True(Vector3.Distance(new Vector3(14, 0, -12), assistant.Position) < 1);
        }

        [Fact]
        public void AClassChoosesItsUniformInItsInspectorAndItsStudentKeepsItUnderTheSchoolsUniform() => GameProcess.Run(typeof(AssistantUniformTests), nameof(ClassUniform));

        static void ClassUniform()
        {
            Play.NewGame();
            Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke(); // the user agreement's question (SaveLoadTests)
            // a classroom with its desk and a student in its class (OrganizationPlayTests and CourseTests play them)
            var cls = (Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            var student = Play.RecruitStudent();
            Assert.True(cls.ClassMember.SetupCharacter(student));
            long Suit() => student.CharacterInfo.Appearance.Suit;

            // a click on the classroom opens its inspector; the info page's uniform button opens the class's uniform panel
            UI_Main.Instance.PopAllStates();
            Play.Frames(2);
            Play.PointAtFloor(cls.MapFacility.Room.Occupy[0]);
            Play.LeftClick();
            var inspector = ObjectInspectorPanel.Instance.organizationInspector.transform;
            Play.ClickTab(inspector, "Tabs/InfoTitle");
            Play.Frames(2);
            Play.Click(inspector.GetComponentInChildren<UniformWidgetUI>().transform, "Button");
            Play.Frames(2);
            var panel = Assert.IsType<UniformWidgetPanel>(UI_Main.Instance.currentState);

            // a suit of his sex other than the school's is picked and confirmed: he wears it
            var school = Module<SchoolModule>.Instance;
            var female = student.CharacterInfo.Sex == Sex.female;
            var list = female ? panel.femaleUniformList : panel.maleUniformList;
            var schoolSuit = female ? school.femaleSuitID : school.maleSuitID;
            Assert.Equal(schoolSuit, list.blocks.Single(b => b.Value.toggle.isOn).Key.Id); // it opens on the school's
            var chosen = list.data.First(g => g.Id != schoolSuit);
            list.blocks[chosen].toggle.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
            Play.Click(panel.transform, "Confirm");
            Play.Frames(2);
            Assert.NotSame(panel, UI_Main.Instance.currentState);
            Assert.Equal(chosen.Id, Suit());
            // a newcomer of his sex seated in the class afterwards wears it too
            Zennerix.CharacterSystem.CharacterEntity newcomer;
            do newcomer = Play.RecruitStudent(); while (newcomer.CharacterInfo.Sex != student.CharacterInfo.Sex);
            Assert.True(cls.ClassMember.SetupCharacter(newcomer));
            Assert.Equal(chosen.Id, newcomer.CharacterInfo.Appearance.Suit);

            // the school's settings confirmed (PeoplePanelsTests.Uniform): the school's uniform leaves him in his class's
            Play.Click(UI_Main.Instance.transform, "MainUIPanel/SchoolInfoPanel/Data");
            Play.Click(UI_Main.Instance.dataPanel.transform.Find("Pages/概览"), "ModifySchoolInfo");
            var settings = UI_Main.Instance.schoolConfigPanel;
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == settings, 120));
            settings.shcoolNameInputField.text = "星光学园";
            Play.Click(settings.transform, "Confirm");
            Assert.True(Play.Until(() => !settings.sceneSchool.activeSelf, 120));
            Assert.Equal(chosen.Id, Suit());
            // saved and loaded, both still wear it
            Play.SaveAndLoad();
            Assert.All(new[] { student, newcomer }, c => Assert.Equal(chosen.Id, Module<CharacterModule>.Instance.GetCharacterEntity(c.Id).CharacterInfo.Appearance.Suit));
        }
    }
}
