using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Zennerix.CharacterSystem;
using Zennerix.Map.Object;

namespace ProjectSchool.GameTests
{
    // Organizations played as a player reaches them: built from the build panel's facility tab, inspected with a click on
    // their room, staffed from their inspector's crew page.
    public class OrganizationPlayTests
    {
        static CharacterModule Characters => Module<CharacterModule>.Instance;

        // a building of the plain style over the cells from (1, 1) to (12, 9), as the building builder puts it (BuildModeTests plays it)
        internal static void Building()
        {
            var map = Module<MapModule>.Instance;
            var building = map.BuildingSubModule.CreateBuilding(Utilities.NewUniqueLongId(), 1);
            var cells = new List<Vector3Int>();
            for (int x = 1; x < 13; x++)
                for (int z = 1; z < 10; z++)
                    cells.Add(new Vector3Int(x, 0, z));
            map.AddBuildingPoints(building, cells, BuildingSubModule.GetBuildingStyleById(1));
            Play.Frames(2);
        }

        internal static CharacterEntity Teacher() => Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2());

        /// <summary>The milestone panel that a stage reached meanwhile has opened is closed.</summary>
        internal static void CloseMilestones()
        {
            if (UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel panel)
                Play.Click(panel.transform, "Close");
        }

        /// <summary>The HUD's build button and the facility tab: the templates of its cells.</summary>
        internal static HashSet<long> FacilityCells()
        {
            var hud = UI_Main.Instance;
            hud.PopAllStates();
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/FacilityTitle");
            Play.Frames(2);
            return hud.BuildPanel.transform.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>().Select(w => w.GenericData.templeteOrganization.Id).ToHashSet();
        }

        /// <summary>The HUD's build button and the facility tab's cell of the template: the room dragged out from one cell
        /// to the other, the other furniture from the furniture tab put down by its first wall and its desk after them (the
        /// room opens with its desk, its counters all in place), then the mode panel's apply.</summary>
        internal static Organization BuildRoom(long templateId, int x, int width, params long[] furniture)
        {
            CloseMilestones();
            var hud = UI_Main.Instance;
            Assert.Contains(templateId, FacilityCells());
            var cell = hud.BuildPanel.transform.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == templateId);
            cell.GetComponent<Button>().onClick.Invoke();
            Play.PointAt(new Vector3Int(x, 0, 2));
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Play.PointAt(new Vector3Int(x + width - 1, 0, 4));
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            var organization = hud.UITopSSM.OrganizationModePanel.curOrganization;
            Assert.Equal(templateId, organization.TemplateId);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/FurnitureTitle");
            Play.Frames(2);
            var room = organization.MapFacility.Room.Occupy;
            var tab = hud.BuildPanel.transform.Find("Tabs/FurnitureBuildPanel");
            foreach (var (id, at) in furniture.Append(2).Zip(new[] { room[1], room[2], room[3] }))
            {
                // the tab shows first the furniture that the room needs, the rest on its "all" tab
                if (!Play.FurnitureCell(tab, id))
                {
                    Play.ClickTab(tab, "Tabs/All");
                    Play.Frames(2);
                }
                Play.FurnitureCell(tab, id).GetComponent<Button>().onClick.Invoke();
                Play.PointAtFloor(at);
                Play.LeftClick();
            }
            Assert.True(Play.Until(() => organization.isEnable, 120));
            Assert.Equal(furniture.Length + 1, organization.MapFacility.Room.FurnitureInstances.Count);
            hud.UITopSSM.OrganizationModePanel.transform.Find("Apply").GetComponent<SButton>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            return organization;
        }

        /// <summary>A click on a free cell of the room opens the organization's inspector.</summary>
        internal static OrganizationInspector ClickRoom(Organization organization)
        {
            CloseMilestones();
            UI_Main.Instance.PopAllStates();
            Play.Frames(2);
            Play.PointAtFloor(organization.MapFacility.Room.Occupy[0]);
            Play.LeftClick();
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = ObjectInspectorPanel.Instance.organizationInspector;
            Assert.Same(organization, Module<MapModule>.Instance.MapSelecterSubModule.selectTarget);
            return inspector;
        }

        /// <summary>The player clicks the character's card in the select box that lists it (an earlier slot's box may still be open).</summary>
        internal static void Pick(CharacterEntity character)
        {
            var card = Object.FindObjectsOfType<ProjectSchoolNs.UINs.CharacterNs.CharacterSelectBoxV2>().SelectMany(b => b.GetComponentsInChildren<CharacterCardV2>())
                .Single(c => c.curCharacter == character);
            card.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Play.Frames(2);
        }

        /// <summary>On the inspector's crew page the player clicks the empty slot and picks the character in the select box.</summary>
        internal static void Seat(OrganizationInspector inspector, Zennerix.OrganizationSystem.JobSlot slot, CharacterEntity character)
        {
            Play.ClickTab(inspector.transform, "Tabs/CrewTitle");
            Play.Frames(2);
            var slotUI = inspector.transform.Find("Pages/Crew/JobSlots").GetComponentsInChildren<UI_JobSlotSingleV2>().Single(s => s.CurrentJobSlot == slot);
            Play.Click(slotUI.transform, "Empty/Button");
            Play.Frames(2);
            Pick(character);
            Assert.Same(character, slot.GetMember());
        }

        [Fact]
        public void AClassroomIsBuiltFromTheFacilityTabItsTeacherSeatedAndStudentsPutIntoItFromTheirCards() => GameProcess.Run(typeof(OrganizationPlayTests), nameof(Classroom));

        static void Classroom()
        {
            Play.NewGame();
            Building();
            // the classroom, unlocked at the start, has its cell in the facility tab with every other unlocked room
            Assert.Equal(Module<OrganizationModule>.Instance.UnlockOrganizationIds.ToHashSet(), FacilityCells());
            var cls = (Class)BuildRoom(6, 2, 3);
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            var teacher = Teacher();

            // a click on the room opens the class's inspector, where the teacher takes the head teacher's slot
            var inspector = ClickRoom(cls);
            Seat(inspector, cls.ClassDean, teacher);

            // the HUD's data button, the overview's students button: the student panel lists the two students' cards;
            // a card's assign button offers the class, and a click on it puts the student into it
            UI_Main.Instance.PopAllStates();
            Play.Click(Object.FindObjectOfType<SchoolInfoPanel>().transform, "Data");
            Play.Frames(2);
            Play.Click(UI_Main.Instance.dataPanel.transform, "Pages/概览/Students");
            Play.Frames(2);
            var panel = UI_Main.Instance.studentPanel;
            Assert.Same(panel, UI_Main.Instance.currentState);
            foreach (var student in students)
            {
                var card = panel.GetComponentsInChildren<CharacterCardV2>().Single(c => c.curCharacter == student);
                Play.Click(card.transform, "Assign");
                Play.Frames(2);
                var item = Object.FindObjectOfType<CommonUIMenu>().GetComponentsInChildren<CommonUIMenuItem>()
                    .Single(i => i.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text.StartsWith(cls.GetName()));
                item.GetComponent<Button>().onClick.Invoke();
                Play.Frames(2);
                Assert.Same(cls, ((Student)student.Job).OwnerClass);
            }
            Assert.Equal(2, cls.ClassMember.MemberCount);

            // the class's crew page lists them in its students' slot
            inspector = ClickRoom(cls);
            Play.ClickTab(inspector.transform, "Tabs/CrewTitle");
            Play.Frames(2);
            var members = inspector.transform.Find("Pages/Crew/JobSlots").GetComponentInChildren<MutiplyJobSlotUI>();
            Assert.Equal(students.ToHashSet(), members.GetComponentsInChildren<CharacterCardV2>().Select(c => c.curCharacter).ToHashSet());
        }

        [Fact]
        public void AStoreIsBuiltItsStockChosenItsClerkSeatedAndAStudentBuysFromIt() => GameProcess.Run(typeof(OrganizationPlayTests), nameof(Store));

        static void Store()
        {
            Play.NewGame();
            Building();
            var clerk = Characters.otherStaffRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateOtherStaff());
            // the store with the desk and the counter it needs; once applied, the panel of its stock opens: bread in its
            // food slot, its drink slot empty
            var store = BuildRoom(4, 2, 2, 5);
            var module = store.modules.OfType<Zennerix.OrganizationSystem.SchoolStoreModule>().Single();
            var panel = Object.FindObjectOfType<SchoolStoreModuleSlotPanel>();
            Assert.Same(panel, UI_Main.Instance.currentState);
            var slots = panel.GetComponentsInChildren<UI_GameItemSlot>();
            Assert.Equal(new[] { "面包", "空" }, slots.Select(s => s.itemName.text));
            // a click on the food slot lists the food the store may sell; the sandwich is picked in place of the bread
            slots[0].transform.Find("Select").GetComponent<UIEventAgent>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Play.Frames(2);
            var cards = Object.FindObjectOfType<GameItemSelectBox>().GetComponentsInChildren<GameItemCard>();
            Assert.Equal(new[] { "Bread", "Sandwich" }, cards.Select(c => c.GameItem.template.name).OrderBy(n => n));
            cards.Single(c => c.GameItem.template.name == "Sandwich").OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Play.Frames(2);
            var sandwich = module.slots[0].item;
            Assert.Equal("Sandwich", sandwich.name);
            Assert.Null(Object.FindObjectOfType<GameItemSelectBox>());
            // the panel's finish button selects the store: its inspector shows the stock, and the clerk is seated
            Play.Click(panel.transform, "Finish");
            Play.Frames(2);
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = ObjectInspectorPanel.Instance.organizationInspector;
            Seat(inspector, store.JobSlotDict.Values.Single(), clerk);
            Play.ClickTab(inspector.transform, "Tabs/InfoTitle");
            Play.Frames(2);
            Assert.Equal(new[] { "三明治", "空" }, inspector.GetComponentInChildren<SchoolStoreBar>().GetComponentsInChildren<UI_GameItemSlot>().Select(s => s.itemName.text));
            // a student nearby is drawn to the counter and buys a sandwich; the sale's price goes to the school
            var student = Play.RecruitStudent();
            MissionTests.CloseTheMilestones(); // the first student reaches the school level's challenge
            var sales = 0;
            Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.onMoneyChange += (count, type) => { if (type == ProjectSchoolNs.SchoolNs.MoneyUseType.Sales) sales += count; };
            var time = Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != ProjectSchoolNs.TimeNs.SimulationSpeedType.Normal)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed1");
                return student.BagItem.Any(i => i.template == sandwich);
            }, 20000));
            Assert.True(sales > 0);
        }

        [Fact]
        public void ClubsAreUnlockedBuiltGivenACourtAndMembersFromTheirCrewPage() => GameProcess.Run(typeof(OrganizationPlayTests), nameof(Clubs));

        static void Clubs()
        {
            Play.NewGame();
            Building();
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            // the clubs come with the second research stage (TechnologyClubDispatchTests researches through the tree)
            Assert.DoesNotContain(8, FacilityCells());
            Assert.DoesNotContain(9, FacilityCells());
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2302);
            Assert.Contains(8, FacilityCells());
            Assert.Contains(9, FacilityCells());

            // the music club's room, then the basketball club's: once applied, the box of its courts opens, the club having
            // none yet, and the player closes it
            var music = BuildRoom(9, 7, 2);
            Object.FindObjectOfType<ProjectSchoolNs.UINs.ChooseFurnitureMessageBox>().GetComponent<CommonMessageBox>().ButtonRoot.GetComponentsInChildren<Button>().Last().onClick.Invoke();
            var room = BuildRoom(8, 2, 3);
            Assert.True(Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance.TryGetClub(1, out var club));
            var box = Object.FindObjectOfType<ProjectSchoolNs.UINs.ChooseFurnitureMessageBox>();
            Assert.True(box.empty.activeSelf);
            box.GetComponent<CommonMessageBox>().ButtonRoot.GetComponentsInChildren<Button>().Last().onClick.Invoke();
            Play.Frames(2);

            // a basketball court bought from the furniture tab and put down in the club's room is the club's court
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/FurnitureTitle");
            Play.Frames(2);
            Play.FurnitureCell(hud.BuildPanel.transform.Find("Tabs/FurnitureBuildPanel"), 4).GetComponent<Button>().onClick.Invoke();
            Play.PointAtFloor(room.MapFacility.Room.Occupy[2]);
            Play.LeftClick();
            var court = Assert.Single(club.ClubWidget.Courts);
            Assert.Contains(court.CurrentFurniture, room.MapFacility.Room.FurnitureInstances);

            // a click on the room opens the club's inspector: the coach takes his slot on the crew page, and the members'
            // slot's button opens the select box, where the two students are picked
            var coach = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2(null, ProjectSchoolNs.CourseNs.CategoryType.sports)); // a sports teacher, as the club's subject asks
            var inspector = ClickRoom(room);
            Seat(inspector, club.ClubWidget.coachJobSlot, coach);
            var members = inspector.transform.Find("Pages/Crew/JobSlots").GetComponentInChildren<MutiplyJobSlotUI>();
            foreach (var student in students)
            {
                Play.Click(members.transform, "Add");
                Play.Frames(2);
                Pick(student);
            }
            Assert.Equal(students.ToHashSet(), club.ClubWidget.memberJobslot.GetMembers().ToHashSet());
            Assert.Equal(2, club.ClubWidget.MemberDict.Count);
            Assert.Equal(students.ToHashSet(), members.GetComponentsInChildren<CharacterCardV2>().Select(c => c.curCharacter).ToHashSet());
            // its info page shows the club
            Play.ClickTab(inspector.transform, "Tabs/InfoTitle");
            Play.Frames(2);
            Assert.NotNull(inspector.GetComponentInChildren<ProjectSchoolNs.UINs.ClubNs.ClubWidgetUIV2>());

            // the music club's room opens its inspector, which shows the music club
            Assert.True(Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance.TryGetClub(2, out var musicClub));
            Assert.Same(music, musicClub.ClubWidget.organization);
            inspector = ClickRoom(music);
            Play.ClickTab(inspector.transform, "Tabs/InfoTitle");
            Play.Frames(2);
            Assert.Same(musicClub.ClubWidget, inspector.GetComponentInChildren<ProjectSchoolNs.UINs.ClubNs.ClubWidgetUIV2>().ClubWidget);
        }

        [Fact]
        public void ThePrincipalsOfficeRefusesARoomBeyondItsCapacityUntilResearchRaisesIt() => GameProcess.Run(typeof(OrganizationPlayTests), nameof(ManagementCapacity));

        static void ManagementCapacity()
        {
            Play.NewGame();
            Building();
            var hud = UI_Main.Instance;
            var root = Module<OrganizationModule>.Instance.RootOrganization;
            // a research room and a classroom, then their staff: the principal's office, which manages them, has no
            // capacity left
            var lab = BuildRoom(3, 2, 2);
            var cls = (Class)BuildRoom(6, 5, 2);
            Seat(ClickRoom(lab), lab.JobSlotDict.Values.Single(), Teacher());
            Seat(ClickRoom(cls), cls.ClassDean, Teacher());
            Play.Click(hud.uiMainPanel.transform, "TimeControl/Speed1"); // the office's load is counted as the clock runs
            Assert.True(Play.Until(() => root.BearStress.abilitySurplus < 0, 120));
            // the club room's cell is refused with the tip that tells why
            FacilityCells();
            hud.BuildPanel.transform.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == 4816940632415765407).GetComponent<Button>().onClick.Invoke();
            Assert.NotEqual(GlobalToolsModule.BuilderType.OrganizationBuilder, GlobalToolsModule.instance.currentBuilderType);
            Assert.Contains(UIManager.Instance.StaticUIRoot.CenterTipsHandler.GetComponentsInChildren<CenterTipsSlot>(), t => t.Content.StartsWith("校长室无管理容量"));

            // the research room's bar tells that no research is set and opens the research tree; the first node chosen
            // there, the bar shows it, and once researched over the days it adds to the office's capacity
            var inspector = ClickRoom(lab);
            var bar = inspector.GetComponentInChildren<Zennerix.OrganizationSystem.ResearchModuleBar>();
            Assert.True(bar.EmptyBlock.activeSelf);
            Play.Click(bar.transform, "Empty/Select");
            Play.Frames(5);
            Assert.Same(hud.technologyPanel, hud.currentState);
            var stage = hud.technologyPanel.transform.Find("StageGraph/Content");
            Play.Click(Enumerable.Range(0, stage.childCount).Select(stage.GetChild).First(b => b.GetComponent<TechnologyElementUI>().GetDataObject() is Zennerix.School.Subject.TechnologyNode n && n.Id == 2301), "Research");
            bar = ClickRoom(lab).GetComponentInChildren<Zennerix.OrganizationSystem.ResearchModuleBar>();
            Assert.True(bar.ResearchingBlock.activeSelf);
            Assert.Equal(Module<TechnologyModule>.Instance.GetTechnologyItemInfo(2301).Data.GetName(), bar.TechnologyName.text);
            UI_Main.Instance.PopAllStates();
            var technology = Module<TechnologyModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                Play.ApproveARaise();
                Play.RunFastStep();
                return technology.CheckIsResearched(2301);
            }, 40000));
            Play.Click(Object.FindObjectOfType<TechnologyUnlockMessageBox>().transform, "Close");
            Assert.True(Play.Until(() => root.BearStress.abilitySurplus >= 0, 120));
            // now the club room is built
            Assert.Equal(4816940632415765407, BuildRoom(4816940632415765407, 8, 2).TemplateId);
        }

        [Fact]
        public void TheOrganizationPanelShowsTheSchoolsTreeAndAClassIsRenamedAndGivenAnIcon() => GameProcess.Run(typeof(OrganizationPlayTests), nameof(OrganizationTree));

        internal static Dictionary<Organization, string> GraphNodes() => UI_Main.Instance.OrganizationPanel.GetComponentsInChildren<Zennerix.OrganizationSystem.OrganizationNodeUIBase>()
            .ToDictionary(n => n.organization, n => n.nameText.text);

        static void OrganizationTree()
        {
            Play.NewGame();
            Building();
            var cls = (Class)BuildRoom(6, 2, 3);
            var lab = BuildRoom(3, 6, 2);
            var hud = UI_Main.Instance;
            var root = Module<OrganizationModule>.Instance.RootOrganization;

            // the HUD's organization button opens the panel with the school's tree: the principal's office, the two rooms under it
            UI_Main.Instance.PopAllStates();
            Play.ClickTab(hud.MainButtonPanel.transform, "Organization");
            Play.Frames(2);
            Assert.True(hud.OrganizationPanel.isOpen);
            var nodes = GraphNodes();
            Assert.Equal(new[] { root, cls, lab }.ToHashSet(), nodes.Keys.ToHashSet());
            Assert.Equal(cls.GetName(), nodes[cls]);
            Assert.True(hud.OrganizationGraph.TryGetGraphBlock(root, out var rootBlock));
            Assert.True(hud.OrganizationGraph.TryGetGraphBlock(cls, out var clsBlock));
            Assert.Same(rootBlock.ChildRoot, clsBlock.transform.parent);

            // the class's inspector: its name's button opens the name's field, and its apply renames the class
            var inspector = ClickRoom(cls);
            Play.Click(inspector.transform, "Base/Common/Rename");
            var field = inspector.transform.Find("Base/Rename/Input").GetComponent<TMPro.TMP_InputField>();
            Assert.True(field.gameObject.activeInHierarchy);
            field.text = "Sunflower";
            Play.Click(inspector.transform, "Base/Rename/Apply");
            Play.Frames(2);
            Assert.Equal("Sunflower", cls.GetName());
            Assert.StartsWith("Sunflower", inspector.transform.Find("Base/Common/Name").GetComponent<TMPro.TextMeshProUGUI>().text);
            // its icon's button opens the icon panel: the class has the class icon from its creation; the default icon (its
            // grade's) picked and applied takes its place
            Assert.Equal("Class", cls.CustomSetIconName);
            Play.Click(inspector.transform, "Base/IconSelect");
            Play.Frames(2);
            var icons = Object.FindObjectOfType<IconSelectPanel>();
            var choices = icons.GetComponentsInChildren<SimpleSelectUI>();
            Assert.Equal(2, choices.Length);
            choices[0].GetComponent<Toggle>().isOn = true;
            Play.Click(icons.transform, "Apply");
            Play.Frames(2);
            Assert.Null(cls.CustomSetIconName);
            Assert.Same(ProjectSchoolNs.AssetNs.SpriteTable.GetStudentGradeSprite(cls.gridLevel), cls.GetIcon(false));

            // the inspector's organization button opens the panel on the class, its node under the new name
            Play.Click(inspector.transform, "Base/Organization");
            Play.Frames(2);
            Assert.True(hud.OrganizationPanel.isOpen);
            Assert.Equal("Sunflower", GraphNodes()[cls]);
        }
    }
}
