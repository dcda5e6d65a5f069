using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DisasterNs.EarthquakeNs;
using ProjectSchoolNs.DisasterNs.FireNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.MissionSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using FrameworkNs.UINs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using Zennerix.CharacterSystem;
using Zennerix;
using Zennerix.Map.Object;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class OrganizationTests
    {
        [Fact]
        public void ADepartmentIsBuiltFromItsTemplateStaffedAndUpgradedAndItsServiceRuns() => GameProcess.Run(typeof(OrganizationTests), nameof(BuildADepartment));


        /// <summary>The player clicks the character's card in the open select box.</summary>
        public static void PickInSelectBox(CharacterEntity character)
        {
            var box = Object.FindObjectOfType<CharacterSelectBoxV2>();
            Assert.NotNull(box);
            // the mouse wheel turned over the box until the card is in view: the groups' title rows take places too
            Play.WheelUntil(box.transform, () => box.GetComponentsInChildren<CharacterCardV2>().Any(c => c.curCharacter == character));
            var card = box.GetComponentsInChildren<CharacterCardV2>().Single(c => c.curCharacter == character);
            card.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Play.Frames(2);
        }

        static void BuildADepartment()
        {
            Play.NewGame();
            var organizations = Module<OrganizationModule>.Instance;
            var hud = UI_Main.Instance;
            // the president sits in the root office's president slot
            Assert.True(organizations.RootOrganization.TryGetJobSlot("校长", out var president));
            Assert.NotNull(president.GetMember());

            // a building of the plain style stands on the lot (the building builder's CreateBuilding and AddBuildingPoints)
            var map = Module<MapModule>.Instance;
            var building = map.BuildingSubModule.CreateBuilding(Utilities.NewUniqueLongId(), 1);
            var cells = new List<Vector3Int>();
            for (int x = 1; x < 5; x++)
                for (int z = 1; z < 5; z++)
                    cells.Add(new Vector3Int(x, 0, z));
            map.AddBuildingPoints(building, cells, BuildingSubModule.GetBuildingStyleById(1));
            Play.Frames(2);

            // the build panel's facility tab lists the academic office, unlocked when the school opens
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/FacilityTitle");
            Play.Frames(2);
            var cell = hud.BuildPanel.transform.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == 2);
            cell.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(GlobalToolsModule.BuilderType.OrganizationBuilder, GlobalToolsModule.instance.currentBuilderType);

            // the player drags the room out inside the building
            Play.PointAt(new Vector3Int(2, 0, 2));
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Play.PointAt(new Vector3Int(3, 0, 3));
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            var department = hud.UITopSSM.OrganizationModePanel.curOrganization;
            Assert.NotNull(department);
            Assert.Equal(2, department.TemplateId);
            Assert.True(department.MapFacility.Room.Occupy.Count >= 4);
            var room = department.MapFacility.Room.Occupy;

            // its desk is picked from the build panel's furniture tab and put down in the room
            Assert.False(department.isEnable);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/FurnitureTitle");
            Play.Frames(2);
            hud.BuildPanel.transform.Find("Tabs/FurnitureBuildPanel").GetComponentsInChildren<FurnitureUIWidget>()
                .First(w => w.GenericData.furniture?.Id == 2).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(GlobalToolsModule.BuilderType.furnitureBuilderV2, GlobalToolsModule.instance.currentBuilderType);
            Play.PointAtFloor(room[0]);
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Mouse.current.leftButton.Release();
            Assert.True(Play.Until(() => department.isEnable, 120));
            Assert.Equal(1, department.StarRank);

            // the mode panel's apply button finishes the build
            hud.UITopSSM.OrganizationModePanel.transform.Find("Apply").GetComponent<SButton>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            Assert.False(hud.UITopSSM.OrganizationModePanel.isEditing);

            // a hired teacher takes the director's job: on the organization inspector's crew page the player clicks the
            // empty director slot and picks the teacher in the select box; the office reaches its second level
            Assert.True(department.TryGetJobSlot("主任", out var director));
            var characters = Module<CharacterModule>.Instance;
            var staff = characters.teacherRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(department);
            Play.Frames(2);
            var inspector = ObjectInspectorPanel.Instance.organizationInspector;
            inspector.SelectPage(OrganizationInspector.CrewPageIndex);
            Play.Frames(2);
            var slotUI = inspector.transform.Find("Pages/Crew/JobSlots").GetComponentsInChildren<UI_JobSlotSingleV2>()
                .Single(s => s.CurrentJobSlot == director);
            Play.Click(slotUI.transform, "Empty/Button");
            Play.Frames(2);
            PickInSelectBox(staff);
            Assert.Same(staff, director.GetMember());
            Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed1"); // the department's rank is counted as the clock runs
            Assert.True(Play.Until(() => department.StarRank == 2, 120));
            // the crew page shows the director's slot with the teacher in it
            Assert.Equal(staff.CharacterInfo.CharacterName, slotUI.CharacterName.text);

            // the service it provides counts the staff it serves
            Assert.True(department.TryGetModule(out ServiceProviderWidget provider));
            var service = Module<FacilityServiceModule>.Instance.runtimeData[provider.service];
            Assert.True(Play.Until(() => service.Population > 0, 120));
        }

        [Fact]
        public void AFireSpreadsAndIsPutOutAQuakeDamagesAndTheGameCanBeSavedAfterwards() => GameProcess.Run(typeof(OrganizationTests), nameof(FireAndEarthquake));

        static void FireAndEarthquake()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            var disasters = Module<DisasterModule>.Instance;
            var game = Module<GameControlModule>.Instance;
            // a building of the plain style (the building builder's CreateBuilding and AddBuildingPoints) with two desks side by side
            var building = map.BuildingSubModule.CreateBuilding(Utilities.NewUniqueLongId(), 1);
            var cells = new List<Vector3Int>();
            for (int x = 4; x < 8; x++)
                for (int z = 4; z < 8; z++)
                    cells.Add(new Vector3Int(x, 0, z));
            map.AddBuildingPoints(building, cells, BuildingSubModule.GetBuildingStyleById(1));
            var desk = map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(5, 0, 5), default, Vector3.one);
            var neighbour = map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(6, 0, 5), default, Vector3.one);
            Play.Frames(10);

            // fire is enabled by its game event and starts in the building; saving waits while it burns
            new EnableFireEvent { enable = true, intensity = 20 }.Invoke();
            Assert.True(disasters.FireModule.fires.ContainsKey(desk));
            Assert.False(game.CanSave());
            Assert.True(Play.Until(() => disasters.FireModule.fires.ContainsKey(neighbour), 600));
            new PutFire { intensity = 1000 }.Invoke(desk.GetPosition(), 5);
            Assert.True(Play.Until(() => !disasters.FireModule.hasFire, 120));
            Assert.True(game.CanSave());

            // an earthquake shakes the building and damages it
            new TriggerEarthquakeEvent { magnitude = 6 }.Invoke(desk.GetPosition(), 0);
            Assert.True(disasters.EarthquakeModule.isEarthquaking);
            Assert.False(game.CanSave());
            Assert.True(Play.Until(() => !disasters.EarthquakeModule.isEarthquaking, 3000));
            Assert.Contains(disasters.BuildingDamageDataDic.Values, d => d.HP < d.style.MaxHp * 0.9f);

            // the broken desks wait on the HUD's damage reminder: a click opens the repair list, and repairing all pays for them
            var broken = map.brokenAssetSubModule.brokenFurnitures.ToArray();
            Assert.NotEmpty(broken);
            var reminder = ReminderUIPanel.Instance.Root.GetComponentInChildren<ProjectSchoolNs.UINs.ReminderNs.BrokenAssetReminder>();
            reminder.Btn.onClick.Invoke();
            var repairs = Assert.IsType<EarthquakeResultPanel>(UI_Main.Instance.currentState);
            Assert.Equal(broken.Length, repairs.GetComponentsInChildren<BrokenElementUI>().Length);
            var money = Module<SchoolModule>.Instance.money;
            Assert.True(repairs.transform.Find("RepairAll").GetComponent<Button>().interactable);
            Play.Click(repairs.transform, "RepairAll");
            Assert.Equal(money - broken.Sum(f => f.GetRepairPrice()), Module<SchoolModule>.Instance.money);
            Assert.All(broken, f => Assert.False(f.isBroken));
            Assert.False(repairs.isOpen);
            Assert.True(Play.Until(() => reminder.transform.parent == ReminderUIPanel.Instance.DarkRoom));

            Assert.True(game.CanSave());
            GameManagerV2.Instance.SaveGameToNewArchive("AfterDisasters");
            Assert.Equal("AfterDisasters", Framework.ArchiveMgr.GetLaststArchiveInfo().FullName);
        }
    }
}
