using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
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
            // the academic office is unlocked from school level 1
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

            // a staff member takes the director's job: the office reaches its second level
            Assert.True(department.TryGetJobSlot("主任", out var director));
            Assert.True(organizations.RootOrganization.TryGetJobSlot("校长", out var presidentSlot));
            var staff = presidentSlot.GetMember();
            Assert.True(director.SetupCharacter(staff));
            Assert.True(Play.Until(() => department.StarRank == 2, 120));
            Assert.Same(staff, director.GetMember());

            // its office service counts the staff it serves
            var service = Module<FacilityServiceModule>.Instance.runtimeData[301];
            Assert.True(Play.Until(() => service.Population > 0, 120));
        }
    }
}
