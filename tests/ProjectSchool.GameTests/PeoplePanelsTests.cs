using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    // The people's panels: the teacher and staff lists, training plans, tags and buffs, uniforms, the assistant, the clock.
    public class PeoplePanelsTests
    {
        static CharacterModule Characters => Module<CharacterModule>.Instance;

        /// <summary>The HUD's data button, then the overview's button of that list.</summary>
        static void OpenList(string button)
        {
            UI_Main.Instance.PopAllStates();
            Play.Click(Object.FindObjectOfType<SchoolInfoPanel>().transform, "Data");
            Play.Frames(2);
            Play.Click(UI_Main.Instance.dataPanel.transform, "Pages/概览/" + button);
            Play.Frames(2);
        }

        static CharacterEntity[] Listed(UIPanelBase panel) => panel.GetComponentsInChildren<CharacterCardV2>().Select(c => c.curCharacter).ToArray();

        [Fact]
        public void TheTeacherAndStaffListsOpenListFilterAndRecruit() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(StaffLists));

        static void StaffLists()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            // Data → overview → Teachers: the list opens empty; its recruit button opens the teacher market, where one is hired
            OpenList("Teachers");
            Assert.Same(hud.staffPanel, hud.currentState);
            var president = Assert.Single(Listed(hud.staffPanel));
            Play.Click(hud.staffPanel.transform, "Recruit");
            Play.Frames(2);
            var market = hud.currentState.transform.Find("TeacherRecruitPanel/Page0");
            Play.Click(market, "Confirm");
            Play.Frames(2);
            Play.Click(market.GetComponentsInChildren<StaffRecruitCard>().Single(c => c.isActiveAndEnabled).transform, "Content/Recruit");
            var teacher = Assert.Single(Characters.TeacherSubModule.staffList, c => c != president);
            // the list shows her under All and under her subject's tab, not under another's
            OpenList("Teachers");
            Assert.Equal(new[] { president, teacher }.ToHashSet(), Listed(hud.staffPanel).ToHashSet());
            var tabs = new[] { "Science", "Culture", "Sports", "Arts" };
            var own = tabs[(int)((Teacher)teacher.Job).CategoryType];
            Play.ClickTab(hud.staffPanel.transform, "Tabs/" + own);
            Play.Frames(2);
            Assert.Contains(teacher, Listed(hud.staffPanel));
            Play.ClickTab(hud.staffPanel.transform, "Tabs/" + tabs.First(t => t != own));
            Play.Frames(2);
            Assert.DoesNotContain(teacher, Listed(hud.staffPanel));

            // Data → overview → Staff: the security guard hired from its recruit button is listed under All and under the guards' tab
            OpenList("Staff");
            Assert.Same(hud.otherStaffPanel, hud.currentState);
            Assert.Empty(Listed(hud.otherStaffPanel));
            Play.Click(hud.otherStaffPanel.transform, "Recruit");
            Play.Frames(2);
            market = hud.currentState.transform.Find("OtherStaffRecruitPanel/Page0");
            Play.Click(market, "Confirm");
            Play.Frames(2);
            Play.Click(market.GetComponentsInChildren<StaffRecruitCard>().Single(c => c.isActiveAndEnabled).transform, "Content/Recruit");
            var guard = Assert.Single(Characters.OtherStaffSubModule.staffList);
            OpenList("Staff");
            Play.ClickTab(hud.otherStaffPanel.transform, "Tabs/Security");
            Play.Frames(2);
            Assert.Equal(new[] { guard }, Listed(hud.otherStaffPanel));
        }

        /// <summary>A room of the template with its desk, as the organization builder and the furniture tab put them.</summary>
        static Organization Room(long templateId, int at)
        {
            var organization = Play.BuildOrganization(templateId, at, 2, 2, 2);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(at, 0, 2), default, Vector3.one);
            Assert.True(Play.Until(() => organization.isEnable, 120));
            return organization;
        }

        [Fact]
        public void ATeacherIsSentToTrainingFromHerResearchRowAndTheRoundRaisesHerAbility() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(Training));

        static void Training()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            // the academic office holds the training places; the research room its researcher (OrganizationPlayTests builds and seats them)
            Room(2, 6);
            var room = Room(3, 2);
            var teacher = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(room.JobSlotDict.Values.First().SetupCharacter(teacher));
            Play.Frames(5);

            // the research panel's row of the teacher offers training at one of the two free places
            Play.ClickTab(hud.MainButtonPanel.transform, "Research");
            Play.Frames(5);
            var row = hud.technologyPanel.GetComponentsInChildren<ResearchTeacherUIElement>().Single(r => r.GenericData.CharacterEntity == teacher);
            row.GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            var item = Object.FindObjectOfType<CommonUIMenu>().GetComponentsInChildren<CommonUIMenuItem>().Single();
            Assert.Equal("去进修(0/2)", item.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            item.GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            // the start panel, on her research ability, starts one round
            var start = Assert.IsType<CultivationStartPanel>(hud.currentState);
            var staff = (Staff)teacher.Job;
            var ability = staff.GetAbilityValueFromType(StaffAbilityType.ResearchingAbility);
            Play.Click(start.transform, "Confirm");
            var cultivation = Module<CultivationModule>.Instance;
            Assert.True(cultivation.TryGetCultivationPlan(teacher.Id, out var plan));
            Assert.Equal(CultivationPlanState.cultivating, plan.State);
            Play.PressCancel();

            // the days run at the fastest speed: the plan progresses until the round ends and raises her ability
            var time = Module<TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(hud.uiMainPanel.transform, "TimeControl/Speed4");
                return !cultivation.IsCultivating(teacher);
            }, 40000));
            Assert.True(staff.GetAbilityValueFromType(StaffAbilityType.ResearchingAbility) >= ability + plan.Widget.growUp - 0.01f);
            Play.Box("进修完成");
        }

        [Fact]
        public void TheClockOpensTheTimetableWithTheClasssDay() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(Timetable));

        static void Timetable()
        {
            Play.NewGame();
            var cls = Play.BuildOrganization(6, 2, 2, 3, 3); // OrganizationPlayTests builds it from the facility tab
            // the HUD's clock opens the data panel on its timetable: a row for the classrooms, with the blocks of today's lessons
            Play.Click(Object.FindObjectOfType<ClockWidgetUI>().transform, "Button");
            Play.Frames(2);
            var hud = UI_Main.Instance;
            Assert.Same(hud.dataPanel, hud.currentState);
            var page = hud.dataPanel.transform.Find("Pages/时间表");
            Assert.True(page.gameObject.activeInHierarchy);
            var row = Assert.Single(page.GetComponentsInChildren<DataScheduleBlock>(), r => r.NameText.text == cls.GetOrganizationTemplateName());
            Assert.NotEmpty(row.RootRect.GetComponentsInChildren<ScheduleEventBlock>());
        }
    }
}
