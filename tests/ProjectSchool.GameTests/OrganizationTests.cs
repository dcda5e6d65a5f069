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
using ProjectSchoolNs.WorldNs;
using Zennerix.MissionSystem;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class OrganizationTests
    {
        [Fact]
        public void ADepartmentIsBuiltFromItsTemplateStaffedAndUpgradedAndItsServiceRuns() => GameProcess.Run(typeof(OrganizationTests), nameof(BuildADepartment));

        static void BuildADepartment()
        {
            Play.NewGame();
            var organizations = Module<OrganizationModule>.Instance;
            var map = Module<MapModule>.Instance;
            // the president sits in the root office's president slot
            Assert.True(organizations.RootOrganization.TryGetJobSlot("校长", out var president));
            Assert.NotNull(president.GetMember());
            // the academic office is unlocked when the school opens
            Assert.Contains(2L, organizations.UnlockOrganizationIds);
            Assert.True(organizations.TryGetOrganizationTemplete(2, out Organization template));

            // the room dragged out with the organization builder (OrganizationBuilder.StartBuild and ModifyAdd)
            var facilityTemplate = template.BuildFacility.facility;
            var room = map.CreateNewRoomFromFacility(facilityTemplate);
            var cells = new List<Vector3Int>();
            for (int x = 2; x < 4; x++)
                for (int z = 2; z < 4; z++)
                    cells.Add(new Vector3Int(x, 0, z));
            map.AddRoomPoints(room, cells);
            var facility = map.FacilitySubModule.CreateNewFacility(room, facilityTemplate);
            var department = organizations.CreateOrganizationFromTemplate(template, facility);
            department.SetNewInstanceNumber();
            department.SetParent(organizations.RootOrganization);
            Assert.Equal("教务处1", department.GetName());
            Assert.Equal(2, organizations.OrganizationDict.Count);

            // the office opens once its desk stands in the room
            Assert.False(department.isEnable);
            map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(2, 0, 2), default, Vector3.one);
            Assert.True(Play.Until(() => department.isEnable, 120));
            Assert.Equal(1, department.StarRank);

            // a hired teacher takes the director's job (the staff panel's SetupCharacter): the office reaches its second level
            Assert.True(department.TryGetJobSlot("主任", out var director));
            var characters = Module<CharacterModule>.Instance;
            var staff = characters.teacherRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(director.SetupCharacter(staff));
            Assert.True(Play.Until(() => department.StarRank == 2, 120));
            Assert.Same(staff, director.GetMember());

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

            Assert.True(game.CanSave());
            GameManagerV2.Instance.SaveGameToNewArchive("AfterDisasters");
            Assert.Equal("AfterDisasters", Framework.ArchiveMgr.GetLaststArchiveInfo().FullName);
        }
    }
}
