using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    // Commuting: a car park with its gate, a parking space and a bus stop is built from the build panel; a teacher hired from
    // the market drives in, parks and walks in, and drives home after work; the suburb's students (whose commuting condition asks
    // for the bus stop) ride the bus to the stop.
    public class CommuteTests
    {
        [Fact]
        public void ATeacherDrivesToTheCarParkAndHomeAndTheSuburbsStudentsComeByBus() => GameProcess.Run(typeof(CommuteTests), nameof(DriveAndRide));

        static CharacterModule Characters => Module<CharacterModule>.Instance;

        /// <summary>The build panel's furniture tab, the piece's cell, then a click on the ground cell.</summary>
        static void Place(long id, Vector3Int cell)
        {
            var panel = UI_Main.Instance.BuildPanel.transform;
            Play.ClickTab(panel, "Tabs/FurnitureTitle");
            Play.Frames(2);
            Play.FurnitureCell(panel.Find("Tabs/FurnitureBuildPanel"), id).GetComponent<Button>().onClick.Invoke();
            Play.PointAtFloor(cell);
            Play.LeftClick();
        }

        /// <summary>The HUD's ×4 button, after the popups that a new game's first day brings are answered.</summary>
        static void Fastest(TimeModule time)
        {
            if (UI_Main.Instance.currentState is EndingGoalSelectPanel goals)
                goals.goalBlocks[0].toggle.isOn = true;
            if (UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones)
                Play.Click(milestones.transform, "Close");
            if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
        }

        static void DriveAndRide()
        {
            Play.NewGame();

            // the car park is dragged out on the ground by the road from the facility tab, its gate, a parking space and a
            // bus stop put down in it, and applied
            var panel = BuildModeTests.OpenBuildTab("FacilityTitle");
            panel.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == 4431).GetComponent<Button>().onClick.Invoke();
            BuildModeTests.Drag(new Vector3Int(1, 0, 0), new Vector3Int(3, 0, 2));
            var mode = UI_Main.Instance.UITopSSM.OrganizationModePanel;
            var carPark = mode.curOrganization;
            Assert.Equal(4431, carPark.TemplateId);
            Place(4431, new Vector3Int(3, 0, 0));
            Assert.True(Play.Until(() => carPark.isEnable, 120));
            Place(4433, new Vector3Int(2, 0, 2));
            Place(4432, new Vector3Int(2, 0, 1));
            mode.transform.Find("Apply").GetComponent<SButton>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            Assert.False(mode.isEditing);
            Assert.True(carPark.TryGetModule(out Zennerix.OrganizationSystem.ParkingLotWidget parkingLot));
            Assert.NotNull(parkingLot.parkNode);
            UI_Main.Instance.PopAllStates();

            // the suburb's students come by bus: with the bus stop built, its inspector lets the player knock on its door
            var suburb = Module<StudentSourcesModule>.Instance.studentSourceInstanceDict[3];
            Assert.Equal(Zennerix.CharacterSystem.CommutingType.Bus, suburb.overwrideCommutingType);
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject((OutsideStudentSource)suburb.owner); // a click on the source
            Play.Click(ObjectInspectorPanel.Instance.GetComponentInChildren<StudentSourceInspector>().transform, "KnockDoor");
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm");
            Play.Frames(1);
            Assert.True(suburb.isRecruiting);
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm");
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == UI_Main.Instance.recruitPanel));
            var applicants = suburb.GetRecruitableStudents().ToArray();
            var page = UI_Main.Instance.studentRecruitPanel;
            Object.FindObjectsOfType<StudentSourceTab>().Single(t => t.studentSource == suburb).OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(1);
            Play.Click(page.transform, "AutoSelect");
            var students = applicants.Select(a => Characters.GetCharacterEntity(a.Character.Id)).ToArray();
            Assert.NotEmpty(students);
            Assert.All(students, s => Assert.Equal(Zennerix.CharacterSystem.CommutingType.Bus, s.CharacterInfo.CommutingType));
            UI_Main.Instance.PopAllStates();

            // a teacher hired from the market drives
            var teacher = CharacterTests.HireFromMarket(UI_Main.OpenTeacherRecruitPanel(), "TeacherRecruitPanel", Characters.teacherRecruitSubModule);
            Assert.Equal(Zennerix.CharacterSystem.CommutingType.PrivateCar, teacher.CharacterInfo.CommutingType);
            UI_Main.Instance.PopAllStates();

            // the clock runs at the HUD's fastest speed: the bus brings the students along the road to the bus stop, and the
            // teacher's car drives into the car park and parks in its space
            var vehicles = Module<VehicleModule>.Instance;
            var time = Module<TimeModule>.Instance;
            Vehicle bus = null, car = null;
            Assert.True(Play.Until(() =>
            {
                bus ??= Object.FindObjectsOfType<Vehicle>().FirstOrDefault(v => v.type == VehicleType.Bus && v.passengers.Intersect(students).Any());
                if (!car) vehicles.privateCarDict.TryGetValue(teacher, out car);
                Fastest(time);
                return bus && bus.parkingSpace != null && car && car.parkingSpace != null;
            }, 3000));
            var space = Assert.IsType<ParkingSpace>(car.parkingSpace);
            Assert.Equal(VehicleType.Teacher, space.type);
            Assert.Same(parkingLot, space.parkingLot);
            Assert.Equal(VehicleType.Bus, Assert.IsType<ParkingSpace>(bus.parkingSpace).type);

            // she gets out of her car and walks in to work, and the students get off the bus at the stop
            var parkedAt = car.transform.position;
            Assert.True(Play.Until(() => teacher.IsVisible && (teacher.Position - parkedAt).magnitude > 3f, 300));
            Assert.All(students, s => Assert.True(s.IsVisible));

            // after work she walks out of the school, and her car leaves the car park and drives off along the road
            var drove = false;
            Assert.True(Play.Until(() =>
            {
                Fastest(time);
                drove |= car && vehicles.teacherSpawnNodes.Contains(car.destNode);
                return drove && !car && !teacher.IsVisible;
            }, 12000), $"{time.GameDateTime}");
        }
    }
}
