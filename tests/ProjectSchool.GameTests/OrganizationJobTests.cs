using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    // Organizations' own jobs, played from the HUD as OrganizationPlayTests plays their building: a store's stock changed
    // from its inspector, the grade group, a class's grade, the people each slot offers.
    public class OrganizationJobTests
    {
        static CharacterModule Characters => Module<CharacterModule>.Instance;

        static void ClickLeft(Component target) => target.GetComponent<UIEventAgent>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

        /// <summary>The people that the slot's select box offers once its empty slot is clicked on the inspector's crew page.</summary>
        static CharacterEntity[] Offered(OrganizationInspector inspector, Zennerix.OrganizationSystem.JobSlot slot)
        {
            Play.ClickTab(inspector.transform, "Tabs/CrewTitle");
            Play.Frames(2);
            var slotUI = inspector.transform.Find("Pages/Crew/JobSlots").GetComponentsInChildren<UI_JobSlotSingleV2>().Single(s => s.CurrentJobSlot == slot);
            Play.Click(slotUI.transform, "Empty/Button");
            Play.Frames(2);
            return Object.FindObjectOfType<ProjectSchoolNs.UINs.CharacterNs.CharacterSelectBoxV2>().GetComponentsInChildren<CharacterCardV2>().Select(c => c.curCharacter).ToArray();
        }

        [Fact]
        public void AStoresFoodAndDrinkAreChangedFromItsInspectorAndAStudentBuysTheDrink() => GameProcess.Run(typeof(OrganizationJobTests), nameof(StoreStock));

        static void StoreStock()
        {
            Play.NewGame();
            OrganizationPlayTests.Building();
            var stderr = System.Console.Error;
            var log = new System.IO.StringWriter();
            System.Console.SetError(log);
            var store = OrganizationPlayTests.BuildRoom(4, 2, 3, 5, 5); // a counter for the food, one for the drink
            var module = store.modules.OfType<Zennerix.OrganizationSystem.SchoolStoreModule>().Single();
            // the stock panel that opens once built is finished as it is: the store's inspector opens on its info page
            Play.Click(Object.FindObjectOfType<SchoolStoreModuleSlotPanel>().transform, "Finish");
            Play.Frames(2);
            var inspector = ObjectInspectorPanel.Instance.organizationInspector;
            OrganizationPlayTests.Seat(inspector, store.JobSlotDict.Values.Single(), Characters.otherStaffRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateOtherStaff()));
            // the stock panel and the crew page share the HUD's one drag handler
            System.Console.SetError(stderr);
            GameProcess.AssertNoErrors(log.ToString());
            Play.ClickTab(inspector.transform, "Tabs/InfoTitle");
            Play.Frames(2);
            // a click on the food slot lists the food, a click on the drink slot the drink; the sandwich and the milk are picked
            foreach (var (index, pick) in new[] { (0, "Sandwich"), (1, "Milk") })
            {
                ClickLeft(inspector.GetComponentInChildren<SchoolStoreBar>().GetComponentsInChildren<UI_GameItemSlot>()[index].transform.Find("Select"));
                Play.Frames(2);
                var cards = Object.FindObjectOfType<GameItemSelectBox>().GetComponentsInChildren<GameItemCard>();
                cards.Single(c => c.GameItem.template.name == pick).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                Play.Frames(2);
                Assert.Equal(pick, module.slots[index].item.name);
            }
            Assert.Equal(new[] { "三明治", "牛奶" }, inspector.GetComponentInChildren<SchoolStoreBar>().GetComponentsInChildren<UI_GameItemSlot>().Select(s => s.itemName.text));
            // a student nearby is drawn to the counter and buys the milk
            var milk = module.slots[1].item;
            var student = Play.RecruitStudent();
            MissionTests.CloseTheMilestones();
            var time = Module<TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Normal)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed1");
                return student.BagItem.Any(i => i.template == milk);
            }, 20000));
        }

        [Fact]
        public void AGradeGroupIsUnlockedByResearchBuiltWithItsDirectorAndManagesTheClassesBuiltAfterIt() => GameProcess.Run(typeof(OrganizationJobTests), nameof(GradeGroup));

        static void GradeGroup()
        {
            Play.NewGame();
            OrganizationPlayTests.Building();
            var hud = UI_Main.Instance;
            // the grade group comes with the first research node (TechnologyClubDispatchTests researches it through the tree)
            Assert.DoesNotContain(7, OrganizationPlayTests.FacilityCells());
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2301);
            Play.Frames(2);
            Assert.Contains(7, OrganizationPlayTests.FacilityCells());

            // built and applied, its creation panel opens: its 主任 slot takes a teacher from the select box
            var director = OrganizationPlayTests.Teacher();
            var group = OrganizationPlayTests.BuildRoom(7, 2, 2);
            var create = Object.FindObjectOfType<ManagerOrganzationCreatePanel>();
            Assert.Same(create, hud.currentState);
            Play.Click(create.transform, "ManagerSlot/Empty/Button");
            Play.Frames(2);
            OrganizationPlayTests.Pick(director);
            Assert.True(group.TryGetJobSlot("主任", out var slot));
            Assert.Same(director, slot.GetMember());
            // its finish opens the panel of its management slot, whose finish opens the organization panel
            Play.Click(create.transform, "Finish");
            Play.Frames(2);
            Play.Click(Object.FindObjectOfType<ManagerOrganzationSlotPanel>().transform, "Finish");
            Play.Frames(2);
            Assert.True(hud.OrganizationPanel.isOpen);
            // the tree's root shows the principal's office by its name, the grade group under it
            var root = Module<OrganizationModule>.Instance.RootOrganization;
            var nodes = OrganizationPlayTests.GraphNodes();
            Assert.Equal("校长室", nodes[root]);
            Assert.Same(root, group.parent);

            // a classroom built now is the grade group's class, under its node in the tree
            hud.PopAllStates();
            MissionTests.CloseTheMilestones(); // the milestone reached meanwhile
            var cls = OrganizationPlayTests.BuildRoom(6, 5, 3);
            Assert.Same(group, cls.parent);
            hud.PopAllStates();
            Play.ClickTab(hud.MainButtonPanel.transform, "Organization");
            Play.Frames(2);
            Assert.True(hud.OrganizationGraph.TryGetGraphBlock(group, out var groupBlock));
            Assert.True(hud.OrganizationGraph.TryGetGraphBlock(cls, out var clsBlock));
            Assert.Same(groupBlock.ChildRoot, clsBlock.transform.parent);
        }

        [Fact]
        public void AClassGradeIsSetInItsInspectorAndItsStudentGraduatesAtTheYearsExam() => GameProcess.Run(typeof(OrganizationJobTests), nameof(ClassGrade));

        static void ClassGrade()
        {
            Play.NewGame();
            OrganizationPlayTests.Building();
            var cls = (Class)OrganizationPlayTests.BuildRoom(6, 2, 3);
            // a third-year student, admitted as the recruit page admits one
            var student = Characters.StudentRecruitSubModule.RecruitStudent(Characters.CharacterGeneratorConfig.GenerateStudentV2(null, 3, Module<StudentSourcesModule>.Instance.localStudentSource, false));
            MissionTests.CloseTheMilestones();

            // the class's info page: its grade box offers the three grades; the third picked and the change box confirmed
            var inspector = OrganizationPlayTests.ClickRoom(cls);
            Play.ClickTab(inspector.transform, "Tabs/InfoTitle");
            Play.Frames(2);
            var grades = inspector.GetComponentInChildren<TMPro.TMP_Dropdown>();
            Assert.Equal(3, grades.options.Count);
            // the second grade picked first, then the third while its change box is still open: the box confirms the third
            grades.OnPointerClick(new PointerEventData(EventSystem.current));
            grades.transform.Find("Dropdown List").GetComponentsInChildren<UnityEngine.UI.Toggle>()[1].isOn = true;
            Play.Frames(2);
            grades.OnPointerClick(new PointerEventData(EventSystem.current));
            grades.transform.Find("Dropdown List").GetComponentsInChildren<UnityEngine.UI.Toggle>()[2].isOn = true;
            Play.Frames(2);
            Object.FindObjectOfType<CommonMessageBoxGradeChange>().ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
            Play.Frames(2);
            Assert.Equal(3, cls.gridLevel);
            // the student put into the class from its crew page
            inspector = OrganizationPlayTests.ClickRoom(cls);
            Play.ClickTab(inspector.transform, "Tabs/CrewTitle");
            Play.Frames(2);
            Play.Click(inspector.transform.Find("Pages/Crew/JobSlots").GetComponentInChildren<MutiplyJobSlotUI>().transform, "Add");
            Play.Frames(2);
            OrganizationPlayTests.Pick(student);
            Assert.Same(cls, ((Student)student.Job).OwnerClass);

            // the year's exam: its boxes started and ended, its result panels closed; the student graduates
            UI_Main.Instance.PopAllStates();
            var time = Module<TimeModule>.Instance;
            var game = Module<ProjectSchoolNs.ExamNs.ExaminationMiniGameModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                Play.AnswerQuakeRating();
                if (!game.panel && time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                return game.panel;
            }, 100000), $"{time.GameDateTime}");
            Play.Box("学生们开始考试了").ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
            Assert.True(Play.Until(() => !game.isOnExam, 2000));
            Play.Box("考试结束").ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
            Assert.True(Play.Until(() => Object.FindObjectOfType<ExamPerformancePanel>(), 600));
            Play.Click(Object.FindObjectOfType<ExamPerformancePanel>().transform, "Close");
            Play.Frames(1);
            Play.Click(Object.FindObjectOfType<StudentSourceSummaryPanel>().transform, "Confirm");
            Assert.True(Play.Until(() => Module<ProjectSchoolNs.StatisticsNs.StatisticsModule>.Instance.graduatesCount == 1, 600));
            Assert.DoesNotContain(student, Characters.StudentSubModule.studentList);
        }

        [Fact]
        public void EachSlotOffersOnlyThePeopleItsOrganizationTakes() => GameProcess.Run(typeof(OrganizationJobTests), nameof(Slots));

        static void Slots()
        {
            Play.NewGame();
            OrganizationPlayTests.Building();
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            // four teachers and the principal, who is a teacher too, under their group's title row: a page of the select box
            var dean = OrganizationPlayTests.Teacher();
            var teachers = Enumerable.Range(0, 3).Select(_ => OrganizationPlayTests.Teacher()).Append(dean).Append(Module<PresidentModule>.Instance.President).ToHashSet();
            var clerk = Characters.otherStaffRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateOtherStaff());
            // the class's head teacher and the research room's researcher are teachers, the store's clerk other staff
            var cls = (Class)OrganizationPlayTests.BuildRoom(6, 2, 3);
            var lab = OrganizationPlayTests.BuildRoom(3, 6, 2);
            var store = OrganizationPlayTests.BuildRoom(4, 9, 2, 5);
            Assert.Equal(teachers, Offered(OrganizationPlayTests.ClickRoom(cls), cls.ClassDean).ToHashSet());
            // the box's cards tell them apart by their names
            Assert.Equal(teachers.Count, Object.FindObjectOfType<ProjectSchoolNs.UINs.CharacterNs.CharacterSelectBoxV2>().GetComponentsInChildren<CharacterCardV2>().Select(c => c.nameText.text).Distinct().Count());
            Assert.Equal(teachers, Offered(OrganizationPlayTests.ClickRoom(lab), lab.JobSlotDict.Values.Single()).ToHashSet());
            Assert.Equal(new[] { clerk, Module<AssistantModule>.Instance.Assistant }.ToHashSet(), Offered(OrganizationPlayTests.ClickRoom(store), store.JobSlotDict.Values.Single()).ToHashSet());
            // back on the class's crew page a teacher is seated as its dean: the pages of the rooms before log no error
            OrganizationPlayTests.Seat(OrganizationPlayTests.ClickRoom(cls), cls.ClassDean, dean);
            Play.Frames(2);
        }
    }
}
