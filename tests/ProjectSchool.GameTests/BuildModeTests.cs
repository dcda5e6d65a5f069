/*
 * Drives the running game through its HUD, build panel, inspectors and simulated mouse and
 * keyboard to check ground, building, hole, room, furniture, shop, plot and blueprint features,
 * asserting map state and school money after each step. Each [Fact] hands a static scenario method
 * to GameProcess.Run; the two two-step facts give both runs one data folder, so the second run
 * sees only what the first left in it. Scenarios follow a common order: OpenBuildTab, then a
 * builder cell, then pointer input at map cells, then Apply. They share the fixed cells Ground and
 * Above. BuildBuilding is a step in several scenarios and leaves the view on the upper floor, so
 * callers press Page Down before working on the ground floor.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Zennerix;
using Zennerix.Map.Object;
using Object = UnityEngine.Object;

namespace ProjectSchool.GameTests
{
    public class BuildModeTests
    {
        [Fact]
        public void GroundBuildingsRoomsAndHollowsAreBuilt() => GameProcess.Run(typeof(BuildModeTests), nameof(BuildAndRemove));

        [Fact]
        public void FurnitureIsPlacedMovedAndSold() => GameProcess.Run(typeof(BuildModeTests), nameof(PlaceMoveAndSellFurniture));

        [Fact]
        public void TheShopSellsAnItem() => GameProcess.Run(typeof(BuildModeTests), nameof(BuyFromTheShop));

        /// <summary>
        /// BuyAndSave buys and then writes a save named "shop" into the folder; LoadTheShop
        /// continues from the main menu and reads the stock back from it, so the two runs must keep
        /// this order.
        /// </summary>
        [Fact]
        public void TheShopKeepsItsStockOverASaveAndLoad()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(BuildModeTests), nameof(BuyAndSave), data);
            GameProcess.Run(typeof(BuildModeTests), nameof(LoadTheShop), data);
        }

        [Fact]
        public void AFinishedBuildingIsInspectedRaisedAndTakenDown() => GameProcess.Run(typeof(BuildModeTests), nameof(RaiseAndTakeDown));

        [Fact]
        public void FurnitureOnAnOccupiedCellIsRefusedAndARoomUnderItsMinimumAreaIsFlagged() => GameProcess.Run(typeof(BuildModeTests), nameof(RefusedAndFlagged));

        [Fact]
        public void APlotForSaleIsClickedInspectedAndBought() => GameProcess.Run(typeof(BuildModeTests), nameof(BuyAPlot));

        /// <summary>
        /// SaveBlueprint never saves the game, and LoadBlueprint starts a new game yet expects
        /// "bp.two" in PlayerBlueprintDict, so the blueprint has to persist in the shared data
        /// folder apart from any save.
        /// </summary>
        [Fact]
        public void ABlueprintIsPlacedAgainAfterARestart()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(BuildModeTests), nameof(SaveBlueprint), data);
            GameProcess.Run(typeof(BuildModeTests), nameof(LoadBlueprint), data);
        }

        /// <summary>
        /// Ground and Above share x and z and differ only in y, so Above is the cell straight over
        /// Ground on floor 1; the drags below use offsets from them as corners of 4×4 and 2×2
        /// footprints.
        /// </summary>
        static readonly Vector3Int Ground = new Vector3Int(5, 0, 5);
        static readonly Vector3Int Above = new Vector3Int(5, 1, 5);

        /// <summary>The HUD's build button, then a tab of the build panel.</summary>
        internal static Transform OpenBuildTab(string title)
        {
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            // Fails the scenario at once if the Build button did not open the panel. Callers then
            // find their pages under the returned transform, with paths that begin at Tabs/.
            Assert.True(hud.BuildPanel.isOpen);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/" + title);
            Play.Frames(2);
            return hud.BuildPanel.transform;
        }

        /// <summary>
        /// Invokes the Button of the first T under page directly, with no pointer event. The page
        /// must hold at least one T that carries a Button, or the index or the null GetComponent
        /// result throws. Taking the first cell is why PlaceMoveAndSellFurniture gets the chair.
        /// </summary>
        static void ClickCell<T>(Transform page) where T : Component => page.GetComponentsInChildren<T>()[0].GetComponent<Button>().onClick.Invoke();


        /// <summary>
        /// Press and release are two frames apart, with two more frames after, so the game sees the
        /// button down and then up in separate updates. In these scenarios a right click leaves a
        /// tool or switches a builder between its add and remove modes.
        /// </summary>
        static void RightClick()
        {
            Mouse.current.rightButton.Press();
            Play.Frames(2);
            Mouse.current.rightButton.Release();
            Play.Frames(2);
        }

        /// <summary>
        /// Left button pressed over from, held while the pointer moves to to, and released there.
        /// The builders take from and to as opposite corners: (8,0,8) to (9,0,9) also covers
        /// (9,0,8), as BuildAndRemove asserts.
        /// </summary>
        internal static void Drag(Vector3Int from, Vector3Int to)
        {
            Play.PointAt(from);
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Play.PointAt(to);
            Mouse.current.leftButton.Release();
            Play.Frames(2);
        }

        static void BuildAndRemove()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            var school = Module<SchoolModule>.Instance;

            // The first ground cell is chosen, and a click at (3,0,3) lays ground id 1 there.
            // Money is read just before the click, so the drop counted is exactly ground 1's buy
            // price.
            var panel = OpenBuildTab("GroundTitle");
            ClickCell<GroundUIWidget>(panel.Find("Tabs/GroundTab"));
            Assert.Equal(GlobalToolsModule.BuilderType.GroundBuilder, GlobalToolsModule.instance.currentBuilderType);
            var money = school.money;
            Play.PointAt(new Vector3Int(3, 0, 3));
            Play.LeftClick();
            Assert.Equal(1, map.GetGroundID(new Vector3Int(3, 0, 3)));
            Assert.Equal(money - map.MapGroundDisplaySubModule.GetGround(1).GetBuyPrice, school.money);

            // a building site dragged out with the building tool, then dragged away in its remove mode
            Play.ClickTab(panel, "Tabs/StructureTitle");
            Play.ClickTab(panel, "Tabs/StructureTab/Tabs/BuildingTitle");
            Play.Frames(2);
            ClickCell<BuildingStyleUIWidget>(panel.Find("Tabs/StructureTab/Pages/StructurePage"));
            Assert.Equal(GlobalToolsModule.BuilderType.BuildingBuilder, GlobalToolsModule.instance.currentBuilderType);
            var from = new Vector3Int(8, 0, 8);
            var to = new Vector3Int(9, 0, 9);
            money = school.money;
            Drag(from, to);
            // Single throws if the drag made no site or more than one. The 2×2 drag costs one
            // style price here, and RaiseAndTakeDown expects eight prices for 32 cells; both agree
            // with one price per four cells.
            var site = map.BuildingSubModule.buildingSites.Single();
            Assert.False(site.isEmpty);
            Assert.Same(site, map.GetArea(new Vector3Int(9, 0, 8)));
            Assert.Equal(money - site.style.GetBuyPrice, school.money);
            // The right click switches to remove mode. The same drag empties the site but keeps
            // the same object in buildingSites: it is asserted empty by reference while the map
            // cell loses its area.
            RightClick();
            Drag(from, to);
            Assert.True(site.isEmpty);
            Assert.Null(map.GetArea(new Vector3Int(9, 0, 8)));
            // back in the add mode, a drag cancelled with the right button, then a click where it stopped: that one cell is added, not
            // the cancelled drag; the remove mode takes it away again
            RightClick();
            Play.PointAt(from);
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Play.PointAt(to);
            // This right click arrives while the left button is still down, which cancels the
            // drag, so the release after it adds nothing. The next left click, with the pointer
            // still at to, adds that one cell to the same site.
            RightClick();
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            Play.LeftClick();
            Assert.Null(map.GetArea(from));
            Assert.Same(site, map.GetArea(to));
            RightClick();
            Play.LeftClick();
            Assert.True(site.isEmpty);
            Play.Click(UI_Main.Instance.UITopSSM.BuildingEditePad.transform, "Apply");
            Play.Frames(2);
            // leaving the building mode brings back the HUD's status panel (clock, time buttons), its top state
            Assert.True(UI_Main.Instance.uiMainPanel.gameObject.activeInHierarchy);

            // BuildBuilding leaves the view on floor 1 and may have closed the build panel, so the
            // tab is opened again. The hole work below happens at Above, on that floor.
            var building = BuildBuilding();

            OpenBuildTab("StructureTitle");
            Play.ClickTab(panel, "Tabs/StructureTab/Tabs/HollowTitle");
            Play.Frames(2);
            // the remove button before any hole was cut, then the panel's add mode: a click cuts a hole at the first style's
            // price, in the remove mode a click fills it again for its sell price, then the add mode is taken again
            Play.Click(panel, "Tabs/StructureTab/Pages/HollowPage/Remove");
            // The Remove button still selects the hollow digger. The mode is then set through the
            // hollow panel's toggles, so with Add on, the first click cuts a hole rather than
            // filling one.
            Assert.Equal(GlobalToolsModule.BuilderType.HollowDigger, GlobalToolsModule.instance.currentBuilderType);
            var hollowPanel = UI_Main.Instance.UITopSSM.HollowBuildPanel.transform;
            Play.PointAt(Above);
            hollowPanel.Find("Modes/Add").GetComponent<Toggle>().isOn = true;
            money = school.money;
            Play.LeftClick();
            // IsManualHole tells a hole the player cut. Cutting costs the first hollow style's buy
            // price and filling returns its sell price, so the two money checks use different
            // amounts.
            Assert.True(building.IsManualHole(Above));
            Assert.Equal(money - StructureStyleTable.instance.hollowStyles[0].GetBuyPrice, school.money);
            hollowPanel.Find("Modes/Remove").GetComponent<Toggle>().isOn = true;
            money = school.money;
            Play.LeftClick();
            Assert.False(building.IsManualHole(Above));
            Assert.Equal(money + StructureStyleTable.instance.hollowStyles[0].GetSellPrice(), school.money);
            hollowPanel.Find("Modes/Add").GetComponent<Toggle>().isOn = true;
            // The page's Add button selects the digger again and opens the hollow panel.
            // CurrentFloor is still 1, so the click at Above lands on the upper floor and charges
            // the full buy price again.
            Play.Click(panel, "Tabs/StructureTab/Pages/HollowPage/Add");
            Assert.Equal(GlobalToolsModule.BuilderType.HollowDigger, GlobalToolsModule.instance.currentBuilderType);
            Assert.True(UI_Main.Instance.UITopSSM.HollowBuildPanel.isOpen);
            Assert.Equal(1, map.FloorViewSubModule.CurrentFloor);
            money = school.money;
            Play.PointAt(Above);
            Play.LeftClick();
            Assert.True(building.IsManualHole(Above));
            Assert.Equal(money - StructureStyleTable.instance.hollowStyles[0].GetBuyPrice, school.money);
            Play.Click(UI_Main.Instance.UITopSSM.HollowBuildPanel.transform, "Apply");
            Play.Frames(2);

            // an office's room dragged out in the building from the facility tab gets its walls; the room page picks another wall
            Tap(Key.PageDown);
            Play.ClickTab(panel, "Tabs/FacilityTitle");
            Play.Frames(2);
            // Single requires exactly one facility widget whose template organization has id 2;
            // none or several throws.
            panel.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == 2).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(GlobalToolsModule.BuilderType.OrganizationBuilder, GlobalToolsModule.instance.currentBuilderType);
            // From (4,0,4) to (5,0,5) is a 2×2 room, 4 cells, each mapped back to the room. Wall
            // parts are asserted right after the drag.
            Drag(Ground - new Vector3Int(1, 0, 1), Ground);
            var facility = UI_Main.Instance.UITopSSM.OrganizationModePanel.currentFacility;
            var room = facility.Room;
            Assert.Equal(4, room.Occupy.Count);
            Assert.All(room.Occupy, p => Assert.Same(room, map.GetArea(p)));
            Assert.NotEmpty(room.wallbound.Parts);
            Play.ClickTab(panel, "Tabs/BuildingEditTitle");
            Play.ClickTab(panel, "Tabs/BuildingEditTab/Tabs/WallTitle");
            Play.Frames(2);
            // The wall widget with ID 1 acts on the facility still current in the organization
            // mode panel, which records 1 as its overwrideWallID.
            panel.Find("Tabs/BuildingEditTab/Pages/WallPage").GetComponentsInChildren<WallUIWidget>()
                .Single(w => w.GenericData.ID == 1).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, facility.overwrideWallID);
        }

        /// <summary>A finished building of two floors, four cells by four around <see cref="Ground"/>: the ground floor's site dragged out
        /// with the building tool, the upper floor's from the building's inspector (a click on it, Edit, Page Up), each applied and
        /// built over time at the clock's fastest speed.</summary>
        internal static Building BuildBuilding()
        {
            var map = Module<MapModule>.Instance;
            var panel = OpenBuildTab("StructureTitle");
            Play.ClickTab(panel, "Tabs/StructureTab/Tabs/BuildingTitle");
            Play.Frames(2);
            ClickCell<BuildingStyleUIWidget>(panel.Find("Tabs/StructureTab/Pages/StructurePage"));
            // From (3,0,3) to (6,0,6) is the 4×4 footprint around Ground, 16 cells. The upper
            // floor adds another 16, giving the 32 checked at the end.
            Drag(Ground - new Vector3Int(2, 0, 2), Ground + new Vector3Int(1, 0, 1));
            Play.Click(UI_Main.Instance.UITopSSM.BuildingEditePad.transform, "Apply");
            // Apply only starts the site. BuildUntil runs the clock until the map holds a building
            // at Ground, so construction takes game time rather than a single frame.
            BuildUntil(() => map.GetBuilding(Ground) != null);
            var building = map.GetBuilding(Ground);
            Assert.Equal(16, building.occupyCount);

            var inspector = EditBuilding(Ground);
            Assert.Equal(building.BuildingName, inspector.transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text);
            // Page Up moves the view to floor 1, so the same footprint one level up extends the
            // building being edited. The wait ends only when the map returns that same building at
            // Above, not a new one.
            Tap(Key.PageUp);
            Drag(Above - new Vector3Int(2, 0, 2), Above + new Vector3Int(1, 0, 1));
            Play.Click(UI_Main.Instance.UITopSSM.BuildingEditePad.transform, "Apply");
            BuildUntil(() => map.GetBuilding(Above) == building);
            Assert.Equal(32, building.occupyCount);
            return building;
        }

        /// <summary>The clock runs at its fastest speed until the building site is done; then the player pauses it and reads the
        /// messages that came meanwhile (a message box, when it shows, closes the build panel).</summary>
        static void BuildUntil(System.Func<bool> built)
        {
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Play.Click(timeControl, "Speed4");
            // The limit given to Play.Until is 5000, far above the 120 used for UI waits, because
            // the site needs game time even at the fastest speed.
            Assert.True(Play.Until(built, 5000));
            Play.Click(timeControl, "Pause");
            // Messages may arrive in any of the next 120 frames, so each frame looks for a message
            // box and closes it. The loop always runs all 120 frames, whether or not a box shows.
            for (int i = 0; i < 120; i++)
            {
                Play.Frames(1);
                var box = Object.FindObjectOfType<CommonMessageBox>();
                if (box != null) box.CloseButton.onClick.Invoke();
            }
        }

        /// <summary>A click on the building at the cell opens its inspector; its Edit button starts the building tool on it.</summary>
        static BuildingInspector EditBuilding(Vector3Int cell)
        {
            // The click goes to whatever is at the cell. The assertions fail unless it opens a
            // BuildingInspector for the building the map holds there.
            Play.PointAt(cell);
            Play.LeftClick();
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = Assert.IsType<BuildingInspector>(ObjectInspectorPanel.Instance.CurrentInspector);
            Assert.True(inspector.gameObject.activeInHierarchy);
            Assert.Same(Module<MapModule>.Instance.GetBuilding(cell), inspector.building);
            // Edit puts UI_BuildMode_BuildingModePanel into editing with this building as current,
            // so later drags reshape it.
            Play.Click(inspector.transform, "EditBuilding/Edit");
            Play.Frames(2);
            Assert.True(UI_BuildMode_BuildingModePanel.instance.isEditing);
            Assert.Same(inspector.building, UI_BuildMode_BuildingModePanel.instance.currentBuilding);
            return inspector;
        }

        static void RaiseAndTakeDown()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            var school = Module<SchoolModule>.Instance;
            var money = school.money;
            var building = BuildBuilding();
            var style = building.styleDict[Ground];
            // The cost of both floors is eight times the buy price of the style at the ground
            // cell. Money is then read again, so the refund below is measured from after the
            // build.
            Assert.Equal(money - 8 * style.GetBuyPrice, school.money);
            money = school.money;

            // the building's edit mode removes the upper floor, then the ground floor; applied, the building is gone and its price returned
            EditBuilding(Above);
            // With the pad's Remove toggle on, dragging the upper footprint drops occupyCount from
            // 32 to 16 at once, before any Apply.
            UI_Main.Instance.UITopSSM.BuildingEditePad.transform.Find("Modes/Remove").GetComponent<Toggle>().isOn = true;
            Play.Frames(2);
            Drag(Above - new Vector3Int(2, 0, 2), Above + new Vector3Int(1, 0, 1));
            Assert.Equal(16, building.occupyCount);
            // Page Down returns to the ground floor, and removing it empties the building. After
            // Apply it is gone from buildingDic and the map, and eight sell prices come back.
            Tap(Key.PageDown);
            Drag(Ground - new Vector3Int(2, 0, 2), Ground + new Vector3Int(1, 0, 1));
            Play.Click(UI_Main.Instance.UITopSSM.BuildingEditePad.transform, "Apply");
            Play.Frames(2);
            Assert.Empty(map.BuildingSubModule.buildingDic);
            Assert.Null(map.GetBuilding(Ground));
            Assert.Equal(money + 8 * style.GetSellPrice, school.money);
        }

        /// <summary>
        /// Texts of the centre tips shown at the moment of the call, read from the CenterTipsSlot
        /// children of the static UI root.
        /// </summary>
        static string[] Tips() => UIManager.Instance.StaticUIRoot.CenterTipsHandler.GetComponentsInChildren<CenterTipsSlot>().Select(c => c.Content).ToArray();

        static void RefusedAndFlagged()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            var school = Module<SchoolModule>.Instance;
            var cell = new Vector3Int(10, 0, 10);

            // a desk is put down; a chair on its cell is refused with the game's tip and costs nothing
            var panel = OpenBuildTab("FurnitureTitle");
            // First picks the widget for furniture id 2, the desk. furniture?.Id skips widgets
            // whose data has no furniture, since null never equals 2.
            panel.Find("Tabs/FurnitureBuildPanel").GetComponentsInChildren<FurnitureUIWidget>()
                .First(w => w.GenericData.furniture?.Id == 2).GetComponent<Button>().onClick.Invoke();
            Play.PointAt(cell);
            Play.LeftClick();
            // Thirty frames give the placement time before the block's MainFurniture is read. The
            // desk's instance id is kept to compare after the chair is refused.
            Play.Frames(30);
            var desk = map.GetBlock(cell).MainFurniture;
            Assert.Equal(2, map.MapFurnitureSubModule.GetFurnitureByInstanceId(desk).furniture.Id);
            panel.Find("Tabs/FurnitureBuildPanel").GetComponentsInChildren<FurnitureUIWidget>()
                .First(w => w.GenericData.furniture?.Id == 1).GetComponent<Button>().onClick.Invoke();
            var money = school.money;
            Play.PointAt(cell);
            Play.LeftClick();
            Play.Frames(30);
            // The refused chair leaves the desk as the block's main furniture and the money
            // unchanged. The tip is matched with Contains on the localized text, so longer tip
            // wording still passes.
            Assert.Equal(desk, map.GetBlock(cell).MainFurniture);
            Assert.Equal(money, school.money);
            Assert.Contains(Tips(), t => t.Contains(Framework.I18nMgr.GetText("放置区域存在障碍物")));
            // The right click leaves the furniture tool before the building is made.
            RightClick();

            // an office started in a building tells its minimum area; a room of one cell is flagged under it, four cells are not
            BuildBuilding();
            // Page Down returns to the ground floor that BuildBuilding left. Choosing the office
            // widget shows its minimum-area tip at once, formatted with 4.
            Tap(Key.PageDown);
            panel = OpenBuildTab("FacilityTitle");
            panel.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == 2).GetComponent<Button>().onClick.Invoke();
            Assert.Contains(Framework.I18nMgr.GetFormartText("需要最小区域{0}格", "需要最小区域{0}格", 4), Tips());
            // A drag from Ground to itself makes a one-cell room. That is below the minimum of 4,
            // so MinAreaNeeded reports not good, in the warning state.
            Drag(Ground, Ground);
            var facility = UI_Main.Instance.UITopSSM.OrganizationModePanel.currentFacility;
            var area = facility.OperatingConditionsInstance.FirstT<MinAreaNeeded>();
            Assert.Single(facility.Room.Occupy);
            Assert.True(area.IsNotGood);
            Assert.Equal(FacilityOpenConditions.ConditionStateType.Warrning, area.StateType);
            // With the Add toggle on, the next 2×2 drag grows the same facility's room to 4 cells.
            // The condition object read earlier is checked again, so it must update in place.
            UI_Main.Instance.UITopSSM.OrganizationModePanel.transform.Find("Modes/Add").GetComponent<Toggle>().isOn = true;
            Play.Frames(2);
            Drag(Ground - new Vector3Int(1, 0, 1), Ground);
            Assert.Equal(4, facility.Room.Occupy.Count);
            Assert.False(area.IsNotGood);
        }

        /// <summary>
        /// The key is pressed and released two frames apart, then two more frames pass. These
        /// scenarios use it for Page Up and Page Down, which change the floor in view.
        /// </summary>
        internal static void Tap(Key key)
        {
            Keyboard.current.Press(key);
            Play.Frames(2);
            Keyboard.current.Release(key);
            Play.Frames(2);
        }

        static void PlaceMoveAndSellFurniture()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            var school = Module<SchoolModule>.Instance;
            var panel = OpenBuildTab("FurnitureTitle");
            // the chair's cell names it in the game's language, as the data's texts are written
            Assert.Equal("椅子", panel.Find("Tabs/FurnitureBuildPanel").GetComponentsInChildren<FurnitureUIWidget>()[0].GenericData.GetName);
            // ClickCell takes the first widget, the chair just checked, so the piece placed is id
            // 1. Money must drop by its buy price.
            ClickCell<FurnitureUIWidget>(panel.Find("Tabs/FurnitureBuildPanel"));
            Assert.Equal(GlobalToolsModule.BuilderType.furnitureBuilderV2, GlobalToolsModule.instance.currentBuilderType);

            var money = school.money;
            Play.PointAt(Ground);
            Play.LeftClick();
            Play.Frames(30);
            var chair = map.MapFurnitureSubModule.GetFurnitureByInstanceId(map.GetBlock(Ground).MainFurniture);
            Assert.Equal(1, chair.furniture.Id);
            Assert.Equal(money - chair.furniture.GetBuyPrice, school.money);

            // A right click leaves the furniture tool; holding the mouse on a piece then starts the mover, the piece
            // follows the cursor and a click puts it down.
            RightClick();
            Assert.Equal(GlobalToolsModule.BuilderType.None, GlobalToolsModule.instance.currentBuilderType);
            Play.PointAt(Ground);
            Mouse.current.leftButton.Press();
            // The result of Until is not checked here; the assertion after the release is what
            // fails if the mover never started.
            Play.Until(() => GlobalToolsModule.instance.currentBuilderType == GlobalToolsModule.BuilderType.furnitureMover, 120);
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            Assert.Equal(GlobalToolsModule.BuilderType.furnitureMover, GlobalToolsModule.instance.currentBuilderType);
            // The target is two cells toward +x, (7,0,5), and the chair's pos must equal it after
            // the clicks.
            var target = Ground + 2 * Vector3Int.right;
            Play.PointAt(target);
            Play.LeftClick();
            Play.LeftClick();
            Assert.Equal(target, chair.pos);

            // the HUD's delete button, then a click on the chair sells it
            money = school.money;
            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/Delete");
            Play.Frames(2);
            Assert.Equal(GlobalToolsModule.BuilderType.ObjectDeleter, GlobalToolsModule.instance.currentBuilderType);
            Play.PointAt(target);
            // The delete tool must report the chair as overtarget once the pointer is on it. The
            // click then destroys it and refunds its sell price.
            Assert.Same(chair, map.MapSelecterSubModule.overtarget);
            Play.LeftClick();
            Assert.True(chair.IsDestroy);
            Assert.Equal(money + chair.furniture.GetSellPrice(), school.money);
        }

        static void BuyFromTheShop()
        {
            Play.NewGame();
            // Single requires the new game to have exactly one shop. The stock is the count of its
            // first item, read before buying.
            var shop = Module<OtherForcesModule>.Instance.shopList.Single();
            var stock = shop.CurrentItemCount.value[0];
            var school = Module<SchoolModule>.Instance;
            var money = school.money;

            // with dispatch unlocked by its first research node, the HUD's dispatch button opens the city map; a click on the
            // shop's site shows its inspector in ObjectInspectorPanel
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2301);
            Play.Frames(2);
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Dispatch");
            Play.Frames(5);
            // Picks the target on the first city map whose force is this shop. The click is sent
            // straight to its building with a bare PointerEventData.
            var site = hud.dispatchPanel.maps[0].Targets.Single(t => t.force == shop);
            site.building.OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<ShopInspector>();
            Play.Click(inspector.transform, "OpenShop");
            Play.Frames(2);
            var panel = Object.FindObjectOfType<ShopPanel>();
            Assert.True(panel.isOpen);
            var block = panel.ItemRoot.GetComponentInChildren<ShopGameItemBlock>();
            // A left pointer-down on the first item block brings up BuyItemMessageBox; its first
            // button confirms the purchase.
            block.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Play.Frames(2);
            var box = Object.FindObjectOfType<BuyItemMessageBox>();
            box.ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);

            // The scenario expects 50 to be taken. The stock falls by one, and the school bag then
            // holds an item of template 1.
            Assert.Equal(money - 50, school.money);
            Assert.Equal(stock - 1, shop.CurrentItemCount.value[0]);
            Assert.Contains(Module<SchoolBagModule>.Instance.SchoolgameItem, i => i.template.Id == 1);
        }

        static void BuyAndSave()
        {
            // The whole purchase runs first, so the save written below holds the reduced stock.
            BuyFromTheShop();
            // the first run's question about the user agreement is closed; the pause menu's save list saves the game as a new save
            Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke();
            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/Setting");
            Play.Click(Object.FindObjectOfType<PauseUIPanel>().transform, "Save");
            Play.Click(Object.FindObjectOfType<ArchiveUIPanel>().transform, "NewSave");
            var save = Object.FindObjectOfType<SaveArchivePanel>().transform;
            save.Find("NameInput").GetComponent<TMPro.TMP_InputField>().text = "shop";
            Play.Click(save, "Confirm");
            Play.Frames(1);
        }

        static void LoadTheShop()
        {
            // Continue is pressed on the main menu of the fresh run. Until waits for both the
            // archive to load and the game loading to end.
            Play.Click(Play.StartToMainMenu(), "MainMenu/Continue");
            Assert.True(Play.Until(() => Framework.ArchiveMgr.IsLoadedArchive && !GameLoadingManager.Instance.IsLoading));
            // the site's shop is saved with the map: its one item comes back with the stock left after the purchase
            var shop = Module<OtherForcesModule>.Instance.shopList.Single();
            Assert.Single(shop.CurrentItem.value);
            // The expected count is AddCountPerDay - 1, which assumes the first item started at
            // AddCountPerDay and no refill ran before the save. For example, 5 per day gives [4].
            Assert.Equal(new[] { shop.sellItems[0].AddCountPerDay - 1 }, shop.CurrentItemCount.value);
        }

        static void BuyAPlot()
        {
            Play.NewGame();
            var lands = Module<MapModule>.Instance.MaplandSubModule;
            var school = Module<SchoolModule>.Instance;
            // Lands[1] is the plot under (13,0,13), and that cell is not held yet. After buying,
            // the scenario expects id 1 in PlayerHoldLands.
            var plot = lands.Lands[1];
            var cell = new Vector3Int(13, 0, 13);
            Assert.False(lands.CheckPointIsHold(cell));

            // a click on the plot's sale mark opens its inspector; its buy button asks, and the answer buys it
            Play.PointAt(cell);
            Play.LeftClick();
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<LandInspector>();
            Assert.Equal(plot.name, inspector.LandName.text);
            Assert.True(inspector.buyBtn.interactable);
            var money = school.money;
            inspector.buyBtn.onClick.Invoke();
            // Play.Box finds the confirm box by its localized title, and its first button accepts,
            // as with the other boxes here.
            Play.Box(Framework.I18nMgr.GetText("购买地块")).ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            Assert.Contains(1, lands.PlayerHoldLands);
            Assert.True(lands.CheckPointIsHold(cell));
            // The plot is charged 16 × pricePerTiled, that is, per cell for 16 cells. Its buy
            // button must be disabled afterwards.
            Assert.Equal(money - 16 * plot.pricePerTiled, school.money);
            Assert.False(inspector.buyBtn.interactable);
        }

        static void SaveBlueprint()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            BuildBuilding();
            Tap(Key.PageDown);

            // an office of four cells with its desk, applied; a click on it opens its inspector, whose tool panel saves it as a blueprint
            var panel = OpenBuildTab("FacilityTitle");
            panel.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == 2).GetComponent<Button>().onClick.Invoke();
            // The same 4-cell office, from (4,0,4) to (5,0,5). curOrganization is kept to compare
            // with the inspector's target later.
            Drag(Ground - new Vector3Int(1, 0, 1), Ground);
            var office = hud.UITopSSM.OrganizationModePanel.curOrganization;
            Play.ClickTab(panel, "Tabs/FurnitureTitle");
            Play.Frames(2);
            panel.Find("Tabs/FurnitureBuildPanel").GetComponentsInChildren<FurnitureUIWidget>()
                .First(w => w.GenericData.furniture?.Id == 2).GetComponent<Button>().onClick.Invoke();
            // PointAtFloor aims at Ground, one of the office's cells, for the desk (id 2). Until
            // then waits up to 120 for the office's isEnable.
            Play.PointAtFloor(Ground);
            Play.LeftClick();
            Assert.True(Play.Until(() => office.isEnable, 120));
            // Apply is clicked through SButton.OnPointerClick instead of Play.Click. Afterwards
            // the organization panel must no longer be editing.
            hud.UITopSSM.OrganizationModePanel.transform.Find("Apply").GetComponent<SButton>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            Assert.False(hud.UITopSSM.OrganizationModePanel.isEditing);
            RightClick();
            // After the right click leaves the tool, a click on the office's corner cell must make
            // it the inspector's lastTarget.
            Play.PointAt(Ground - new Vector3Int(1, 0, 1));
            Play.LeftClick();
            Assert.Same(office, ObjectInspectorPanel.Instance.lastTarget);
            Play.Click(ObjectInspectorPanel.Instance.organizationInspector.transform, "EditFacility/SaveTemplate");
            Play.Frames(2);
            var box = Object.FindObjectOfType<BlueprintSavePanel>();
            // The save panel shows the area as 4 followed by the localized cell unit. The name
            // typed becomes the dictionary key that LoadBlueprint reads.
            Assert.Equal("4" + Framework.I18nMgr.GetText("格"), box.blueprintInfoUI.areaText.text);
            box.nameInputField.text = "bp.two";
            box.descInputField.text = "a blueprint";
            box.GetComponent<CommonMessageBox>().ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            Assert.Equal("a blueprint", Module<MapModule>.Instance.FacilitySubModule.PlayerBlueprintDict["bp.two"].desc);
        }

        static void LoadBlueprint()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            var blueprint = map.FacilitySubModule.PlayerBlueprintDict["bp.two"];
            Assert.Equal("a blueprint", blueprint.desc);

            // the facility tab's blueprint page lists it; a click on it and one on the map put the office down in a building
            BuildBuilding();
            Tap(Key.PageDown);
            var panel = OpenBuildTab("FacilityTitle");
            // Instantiate opens the blueprint page. The pointer is already at Ground when the
            // widget click starts the organization mover.
            Play.Click(panel, "Tabs/FacilityTab/Instantiate");
            Play.Frames(2);
            Play.PointAt(Ground);
            // Money is read before the blueprint is chosen, so the full charge, GetBlueprintPrice
            // of the blueprint, is checked after placing.
            var money = Module<SchoolModule>.Instance.money;
            panel.Find("Tabs/FacilityTab/Pages/BlueprintPage").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.blueprint == blueprint).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(GlobalToolsModule.BuilderType.OrganizationMover, GlobalToolsModule.instance.currentBuilderType);
            Play.Frames(2);
            Play.LeftClick();
            Play.LeftClick();
            // The two clicks place the office. The room read at the mouse's grid cell must hold
            // the template 2 office with 4 cells and a desk (id 2), as it was saved.
            var room = map.GetRoom(map.MapInputSubModule.mouseGridPosition);
            Assert.Equal(2, room.facility.Owner.TemplateId);
            Assert.Equal(4, room.Occupy.Count);
            Assert.Contains(room.FurnitureInstances, f => f.furniture.Id == 2);
            Assert.Equal(money - map.FacilitySubModule.GetBlueprintPrice(blueprint), Module<SchoolModule>.Instance.money);
        }
    }
}
