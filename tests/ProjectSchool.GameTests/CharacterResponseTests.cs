using System;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    public class CharacterResponseTests
    {
        [Fact]
        public void AFireBringsTheStaffWithinItsAlertRange() => GameProcess.Run(typeof(CharacterResponseTests), nameof(Fire));

        [Fact]
        public void InTheThirdPersonViewACharacterNearbyIsOfferedTalkAndTheTalkEnds() => GameProcess.Run(typeof(CharacterResponseTests), nameof(Talk));

        [Fact]
        public void IdleStudentsWanderOverTheSchool() => GameProcess.Run(typeof(CharacterResponseTests), nameof(Wander));

        static CharacterModule Characters => Module<CharacterModule>.Instance;

        // As CharacterLifeTests.Fire: a classroom in a building, a food counter heating it till it catches fire; the people wander
        // about the school, within the alert's box (its range, 20 wide, in the data). The fire's alert reaches them: the staff come
        // to put it out, the students run.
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
            var fought = false;
            Assert.True(CharacterLifeTests.Run(() =>
            {
                fought |= staff.Any(s => s.currentBehaviour?.Graph.Id == 9106);
                return fought || !fires.hasFire;
            }, 3000));
            Assert.True(fought, string.Join(" ", staff.Select(c => c.GridPosition)) + $" {fire}");
        }

        // In the principal's shoes (the HUD's third-person button), the clock paused, the player walks with the keys towards a
        // student until the target mark picks him; the interact key (F) opens the talk: its bubble and its choices, the student
        // standing turned to the principal; the encourage choice ends the talk and his stand, and gives the view back to walking.
        static void Talk()
        {
            Play.NewGame();
            var student = Play.RecruitStudent(); // as the recruit page admits him (CharacterTests.Recruit)
            Play.Frames(30);
            Play.Click(UI_Main.Instance.uiMainPanel.transform.Find("TimeControl"), "Pause");
            var log = new System.IO.StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/ThirdPerson");
            Play.Frames(10);
            var mode = Module<ThirdPersonMode>.Instance;
            var controller = mode.Controller;
            // the key whose way (as the camera looks) is nearest the student's, held till he is two steps ahead
            Key held = Key.None;
            var found = Play.Until(() =>
            {
                // no one else who wanders about the school stands near enough to take the mark from him
                if (controller.TalkTarget == student && Characters.characterList.All(c => c == student || c == controller.controlCharacter
                    || Vector3.Distance(c.Position, controller.transform.position) > controller.range + 1f)) return true;
                var to = Quaternion.Inverse(Quaternion.Euler(0, mode.Camera.camera.transform.rotation.eulerAngles.y, 0)) * (student.Position - controller.transform.position);
                to.y = 0;
                var key = to.magnitude < 2f ? Key.None : Mathf.Abs(to.x) > Mathf.Abs(to.z) ? (to.x > 0 ? Key.D : Key.A) : (to.z > 0 ? Key.W : Key.S);
                if (key != held)
                {
                    if (held != Key.None) Keyboard.current.Release(held);
                    if (key != Key.None) Keyboard.current.Press(key);
                    held = key;
                }
                return false;
            }, 1200);
            if (held != Key.None) Keyboard.current.Release(held);
            Play.Frames(1);
            Assert.True(found, $"{controller.transform.position} {student.Position}");

            Keyboard.current.Press(Key.F);
            Play.Frames(1);
            Keyboard.current.Release(Key.F);
            Play.Frames(2);
            var title = UI_Main.Instance.ThirdPersonPanel.CharacterTalkTitle;
            Assert.True(title.gameObject.activeInHierarchy);
            Assert.Same(student, title.currentCharacter);
            Assert.True(mode.IsTalkMode);
            // while they talk the student stands, turned to the principal
            Assert.True(Characters.CharacterBehaviourSubModule.TryGetBehaviourId("站住看向某人", out var stand));
            Assert.Equal(stand, student.currentBehaviour?.Graph.Id);
            var at = student.Position;
            Play.Frames(120);
            Assert.True(Vector3.Distance(at, student.Position) < 0.01f, $"{at} {student.Position} {Module<TimeModule>.Instance.IsTimePause}");
            var yaw = Quaternion.LookRotation(controller.controlCharacter.Position - student.Position, Vector3.up).eulerAngles.y;
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(student.RotationY, yaw)) < 5f, $"{student.RotationY} {yaw} {Module<TimeModule>.Instance.IsTimePause}");
            var choices = title.root.GetComponentsInChildren<CommonButton>();
            Assert.Equal(2, choices.Length); // encourage, leave
            choices[0].button.onClick.Invoke();
            Play.Frames(2);
            Assert.False(mode.IsTalkMode, log.ToString());
            Assert.Equal(CharacterControllerMode.Normal, controller.mode);
            Assert.DoesNotContain(student.characterBehaviourGroup, b => b.Graph.Id == stand);
            GameProcess.AssertNoErrors(log.ToString());
            }
            finally { Console.SetError(stderr); }
        }

        // Four students with nothing to do, at school a game hour, wander to places of the school: at one moment they stand on
        // at least three cells of the school's land (not stacked on one cell, where third person's mark could pick only one).
        static void Wander()
        {
            Play.NewGame();
            UnityEngine.Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke(); // the user agreement's question, declined
            var students = Enumerable.Range(0, 4).Select(_ => Play.RecruitStudent()).ToList();
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            var time = Module<TimeModule>.Instance;
            var at = time.GameDateTime.AddHours(1);
            Assert.True(CharacterLifeTests.Run(() => time.GameDateTime >= at && students.All(s => s.IsVisible)), $"{time.GameDateTime}");
            var land = Module<MapModule>.Instance.MaplandSubModule;
            Assert.True(CharacterLifeTests.Run(() => students.Where(s => s.IsVisible && land.CheckPointIsHold(s.GridPosition))
                .Select(s => new Vector2Int(s.GridPosition.x, s.GridPosition.z)).Distinct().Count() >= 3, 3000),
                string.Join(" ", students.Select(s => s.GridPosition)));
        }
    }
}
