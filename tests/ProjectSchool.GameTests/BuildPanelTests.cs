using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class BuildPanelTests
    {
        [Fact]
        public void TheBuildPanelClosesByItsCloseButton() => GameProcess.Run(typeof(BuildPanelTests), nameof(CloseTheBuildPanel));

        [Fact]
        public void ADesksInspectorOpensOnAClickAndSellsIt() => GameProcess.Run(typeof(BuildPanelTests), nameof(InspectAndSellADesk));

        [Fact]
        public void ARoomsFloorIsChosenFromItsEditTab() => GameProcess.Run(typeof(BuildPanelTests), nameof(ChooseARoomsFloor));

        [Fact]
        public void APieceOnTheCounterCellIsRefused() => GameProcess.Run(typeof(BuildPanelTests), nameof(RefuseAPieceOnTheCounter));

        [Fact]
        public void AStoreWithoutItsFurnitureIsNotApplied() => GameProcess.Run(typeof(BuildPanelTests), nameof(ApplyAStoreWithoutFurniture));

        [Fact]
        public void ANewClassIsAppliedWithItsGradeChosenThenTheMissionWindowShowsTheStagesGoalsAgain() => GameProcess.Run(typeof(BuildPanelTests), nameof(ApplyAClassOfTheSecondGrade));

        static readonly Vector3Int Ground = new Vector3Int(5, 0, 5);

        static string[] Tips() => UIManager.Instance.StaticUIRoot.CenterTipsHandler.GetComponentsInChildren<CenterTipsSlot>().Select(c => c.Content).ToArray();

        /// <summary>A building, then a room of that organization dragged out on its ground floor from the facility tab, of the cells from <paramref name="from"/> to <see cref="Ground"/>.</summary>
        static UI_BuildMode_OrganizationModePanel DragRoom(long templateId, Vector3Int from)
        {
            BuildModeTests.BuildBuilding();
            BuildModeTests.Tap(Key.PageDown);
            var panel = BuildModeTests.OpenBuildTab("FacilityTitle");
            panel.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == templateId).GetComponent<Button>().onClick.Invoke();
            BuildModeTests.Drag(from, Ground);
            var mode = UI_Main.Instance.UITopSSM.OrganizationModePanel;
            Assert.True(mode.isEditing);
            return mode;
        }

        static void ClickApply(UI_BuildMode_OrganizationModePanel mode)
        {
            mode.transform.Find("Apply").GetComponent<FrameworkNs.UINs.SButton>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
        }

        static void ChooseARoomsFloor()
        {
            Play.NewGame();
            var mode = DragRoom(2, Ground - new Vector3Int(1, 0, 1));
            ChooseFloor(mode.currentFacility);
        }

        /// <summary>The first floor chosen for the edited room from its edit tab's ground page.</summary>
        static void ChooseFloor(MapFacility facility)
        {
            var panel = UI_Main.Instance.BuildPanel.transform;
            Play.ClickTab(panel, "Tabs/BuildingEditTitle");
            Play.ClickTab(panel, "Tabs/BuildingEditTab/Tabs/GroundTitle");
            Play.Frames(2);
            panel.Find("Tabs/BuildingEditTab/Pages/GroundPage").GetComponentsInChildren<GroundUIWidget>()
                .Single(w => w.GenericData.ID == 1).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, facility.overwrideGroundID);
            Assert.Equal(1, facility.Room.GetGroundID);
        }

        static void RefuseAPieceOnTheCounter()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            var school = Module<SchoolModule>.Instance;
            var cell = new Vector3Int(10, 0, 10);
            var counter = Play.BuildFurniture(3301, cell);
            Assert.Equal(3301, counter.furniture.Id);

            // a water dispenser on the counter's cell is refused with the game's tip and costs nothing
            var panel = UI_Main.Instance.BuildPanel.transform;
            Play.FurnitureCell(panel.Find("Tabs/FurnitureBuildPanel"), 3302).GetComponent<Button>().onClick.Invoke();
            var money = school.money;
            Play.PointAt(cell);
            Play.LeftClick();
            Play.Frames(30);
            Assert.Equal(counter.InstanceId, map.GetBlock(cell).MainFurniture);
            Assert.Equal(money, school.money);
            Assert.Contains(Tips(), t => t.Contains(Framework.I18nMgr.GetText("放置区域存在障碍物")));
        }

        static void ApplyAStoreWithoutFurniture()
        {
            Play.NewGame();
            var mode = DragRoom(4, Ground);
            Assert.Single(mode.currentFacility.Room.Occupy);

            // applied without its desk, the store stays in editing and the tip says what it lacks
            ClickApply(mode);
            Assert.True(mode.isEditing);
            var lacks = mode.currentFacility.NecessaryProblemList.OfType<ProjectSchoolNs.WorldNs.FacilityNs.FurnitureNeeded>().Where(p => !p.IsTrue).Select(p => p.GetMessage()).ToArray();
            Assert.NotEmpty(lacks);
            Assert.Contains(Tips(), t => t.Contains(Framework.I18nMgr.GetText("设施无法完成建造：")) && lacks.All(l => l.Length > 0 && t.Contains(l)));
        }

        static void ApplyAClassOfTheSecondGrade()
        {
            Play.NewGame();
            // a student in the second grade, as the year's exam raises one (EconomyTests.Graduation plays that exam)
            var student = Play.RecruitStudent();
            Module<CharacterModule>.Instance.StudentSubModule.StudentUpgrade(new List<ProjectSchoolNs.ExamNs.StudentExamResult> { new(student, 0) });
            Assert.Equal(2, ((Student)student.Job).Level);

            // a classroom of four cells, its floor chosen and then its desk placed from the furniture title, applied:
            // the grade's box asks, and the second grade is chosen
            var mode = DragRoom(6, Ground - new Vector3Int(1, 0, 1));
            var cls = Assert.IsType<Class>(mode.curOrganization);
            ChooseFloor(mode.currentFacility);
            var panel = UI_Main.Instance.BuildPanel.transform;
            Assert.True(panel.Find("Tabs/FurnitureTitle").gameObject.activeSelf);
            Play.ClickTab(panel, "Tabs/FurnitureTitle");
            Play.Frames(2);
            Play.FurnitureCell(panel.Find("Tabs/FurnitureBuildPanel"), 2).GetComponent<Button>().onClick.Invoke();
            Play.PointAtFloor(Ground);
            Play.LeftClick();
            Assert.True(Play.Until(() => cls.isEnable, 120));
            ClickApply(mode);
            Play.Box(Framework.I18nMgr.GetText("选择年级")).ButtonRoot.GetComponentsInChildren<CommonButton>()[1].GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            Assert.False(mode.isEditing);
            Assert.Equal(2, cls.gridLevel);

            // the cancel key stops the tool, closes the build panel, then the room's inspector: the mission window, hidden
            // since the building tool opened the new building's inspector, shows again; the first stage, opened the next day,
            // lists its goals in it (a class of the second grade is not the first grade's), and the info toggle hides and
            // shows it
            var window = MissionSystem.MissionWindow.Instance;
            var group = window.GetComponent<CanvasGroup>();
            bool Shown() => window.gameObject.activeInHierarchy && group.alpha == 1 && group.blocksRaycasts;
            for (int i = 0; i < 3; i++)
                Play.PressCancel();
            Assert.False(ObjectInspectorPanel.Instance.isOpen);
            Assert.True(Play.Until(Shown, 60));
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return Module<ProjectSchoolNs.SemesterNs.SemesterModule>.Instance.currentStage != null;
            }, 100000));
            Assert.True(Shown());
            Assert.Equal(new[] { "建造1个1年级教室(0/1)", "学生数量达到2人(1/2)" },
                window.MissionRoot.GetComponentsInChildren<MissionSystem.StageUIBlock>().Single().ConditionLinker.Values.Select(r => r.conditionname.text));
            var toggle = UI_Main.Instance.UIRightSSM.InfoWindow.transform.Find("Toggle").GetComponent<Toggle>();
            toggle.isOn = false;
            Assert.True(Play.Until(() => window.gameObject.activeInHierarchy && group.alpha == 0 && !group.blocksRaycasts, 60));
            toggle.isOn = true;
            Assert.True(Play.Until(Shown, 60));
        }

        static void CloseTheBuildPanel()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Assert.True(hud.BuildPanel.isOpen);
            Play.Click(hud.BuildPanel.transform, "Close");
            Play.Frames(2);
            Assert.False(hud.BuildPanel.isOpen);
            Assert.False(hud.BuildPanel.gameObject.activeSelf);
        }

        static void InspectAndSellADesk()
        {
            Play.NewGame();
            var cell = new Vector3Int(10, 0, 10);
            var desk = Play.BuildFurniture(2, cell);
            Assert.Equal(2, desk.furniture.Id);

            // a click on the desk opens its inspector; the inspector's sell tool asks, and the answer sells it
            Play.PointAt(cell);
            Play.LeftClick();
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = Assert.IsType<FurnitureInspecter>(ObjectInspectorPanel.Instance.CurrentInspector);
            Assert.True(inspector.gameObject.activeInHierarchy);
            Assert.Equal(desk.furniture.GetFurnitureName(), inspector.FurnitureNameTex.text);
            var money = Module<SchoolModule>.Instance.money;
            Play.Click(inspector.transform, "Tools/Sell");
            var box = Play.Box(Framework.I18nMgr.GetText("家具将被拆除"));
            box.ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            Assert.True(desk.IsDestroy);
            Assert.Equal(money + desk.furniture.GetSellPrice(), Module<SchoolModule>.Instance.money);
        }
    }
}
