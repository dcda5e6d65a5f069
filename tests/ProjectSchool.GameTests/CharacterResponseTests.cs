using System;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Xunit;
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    public class CharacterResponseTests
    {
        [Fact]
        public void AFireBringsTheStaffWithinItsAlertRange() => GameProcess.Run(typeof(CharacterResponseTests), nameof(Fire));

        static CharacterModule Characters => Module<CharacterModule>.Instance;

        // As CharacterLifeTests.Fire: a classroom in a building, a food counter heating it till it catches fire; here the building
        // stands away from the gate, where the people wait, nine cells from the counter: beyond half the alert's range (10), within
        // the range. The fire's alert reaches them: the staff come to put it out, the students run.
        static void Fire()
        {
            Play.NewGame();
            UnityEngine.Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke(); // the user agreement's question, declined
            var fires = Module<ProjectSchoolNs.DisasterNs.DisasterModule>.Instance.FireModule;
            var map = Module<MapModule>.Instance;
            var building = map.BuildingSubModule.CreateBuilding(FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId(), 1);
            map.AddBuildingPoints(building, Enumerable.Range(7, 4).SelectMany(x => Enumerable.Range(7, 4).Select(z => new Vector3Int(x, 0, z))).ToList(), BuildingSubModule.GetBuildingStyleById(1));
            var cls = Play.BuildOrganization(6, 8, 8, 3, 3);
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            var staff = new[] { Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2()),
                Characters.otherStaffRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateOtherStaff()) };
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            var counter = CharacterLifeTests.PlaceFurniture(3301, new Vector3Int(9, 0, 9), inRoom: true);
            Assert.Contains(counter, cls.MapFacility.Room.FurnitureInstances);
            Assert.True(CharacterLifeTests.Run(() => fires.hasFire, 9000), $"{Module<TimeModule>.Instance.GameDateTime}");
            var fire = TiledMapTransfrom.WorldPosToGridPos(counter.GetPosition());
            var far = staff.Where(c => Mathf.Max(Mathf.Abs(c.GridPosition.x - fire.x), Mathf.Abs(c.GridPosition.z - fire.z)) > 6).ToList();
            var fought = false;
            Assert.True(CharacterLifeTests.Run(() =>
            {
                fought |= far.Any(s => s.currentBehaviour?.Graph.Id == 9106);
                return fought || !fires.hasFire;
            }, 3000));
            Assert.True(fought, string.Join(" ", staff.Select(c => c.GridPosition)) + $" {fire} {far.Count}");
        }
    }
}
