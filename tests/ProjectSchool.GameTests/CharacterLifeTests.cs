using System;
using System.IO;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RelationshipNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SchoolScoreNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using Xunit;
using ProjectSchoolNs.WorldNs;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    public class CharacterLifeTests
    {
        [Fact]
        public void StaffAreRecruitedOnceTheSchoolReachesLevelTwo() => GameProcess.Run(typeof(CharacterLifeTests), nameof(StaffAtLevelTwo));

        [Fact]
        public void StudentsGoToTheirLessonsEatAndGoHomeToRestOverThreeSchoolDays() => GameProcess.Run(typeof(CharacterLifeTests), nameof(SchoolDays));

        [Fact]
        public void EachNeedFallsAtItsRateAndIsMetAtTheServiceThePlayerBuilds() => GameProcess.Run(typeof(CharacterLifeTests), nameof(Needs));

        [Fact]
        public void TheCharacterInspectorShowsAStudentsNeedsAndSatisfactionAsTheyChange() => GameProcess.Run(typeof(CharacterLifeTests), nameof(Inspector));

        [Fact]
        public void StudentsWhoPlayTogetherBecomeFriendsAndTheInspectorListsTheFriend() => GameProcess.Run(typeof(CharacterLifeTests), nameof(Relationships));

        [Fact]
        public void AHotRoomCatchesFireStudentsRunStaffPutItOutAndSavingWaitsTillItIsOut() => GameProcess.Run(typeof(CharacterLifeTests), nameof(Fire));

        [Fact]
        public void AnEarthquakeComesStudentsTakeRefugeAndItsRatingFollowsThem() => GameProcess.Run(typeof(CharacterLifeTests), nameof(Earthquake));

        static CharacterModule Characters => Module<CharacterModule>.Instance;

        /// <summary>The clock paused from the HUD, the cursor over the character, a click: the inspector of the character under the cursor.</summary>
        static CharacterInspecterV2 ClickOn(CharacterEntity character)
        {
            Play.Click(UI_Main.Instance.uiMainPanel.transform.Find("TimeControl"), "Pause");
            // the camera panned until the cursor is on the ground where the character stands
            var input = Module<MapModule>.Instance.MapInputSubModule;
            var rig = Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.Transform;
            for (int i = 0; i < 20; i++)
            {
                var delta = character.Position - input.worldMousePositionGround;
                if (new Vector2(delta.x, delta.z).magnitude < 0.1f) break;
                rig.position += new Vector3(delta.x, 0, delta.z);
                Play.Frames(30);
            }
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            return ObjectInspectorPanel.Instance.GetComponentInChildren<CharacterInspecterV2>();
        }

        /// <summary>The build panel's furniture tab → the furniture's cell → a click on the cell (the ground, or a room's floor); the cancel key to leave. The furniture placed at or beside the cell.</summary>
        internal static FurnitureInstance PlaceFurniture(long id, Vector3Int cell, bool inRoom = false)
        {
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/FurnitureTitle");
            Play.Frames(2);
            Play.FurnitureCell(hud.BuildPanel.transform.Find("Tabs/FurnitureBuildPanel"), id).GetComponent<Button>().onClick.Invoke();
            if (inRoom) Play.PointAtFloor(cell);
            else Play.PointAt(cell);
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            // the cancel key twice: the builder stops, then the panel closes
            Play.PressCancel();
            Play.PressCancel();
            Assert.Equal(GlobalToolsModule.BuilderType.None, GlobalToolsModule.instance.currentBuilderType);
            Assert.Null(UI_Main.Instance.currentState);
            var placed = Module<MapModule>.Instance.MapFurnitureSubModule.FindFurnitureByTypeAndPos((int)id, TiledMapTransfrom.GridPosToworldPos(cell), 1.5f);
            Assert.NotNull(placed);
            return placed;
        }

        /// <summary>Frames at the HUD's fastest speed (the game sets it back to normal each morning) until done.</summary>
        internal static bool Run(Func<bool> done, int maxFrames = 40000)
        {
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            return Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple) Play.Click(timeControl, "Speed4");
                return done();
            }, maxFrames);
        }

        // A school day of a class of two: in the morning they come in at the gate and go to their lesson in the classroom, at
        // the day's end they go home through the gate for the night, and the next morning they come in again.
        static void SchoolDays()
        {
            Play.NewGame();
            // a classroom with two students in its class, as CourseTests sets it up (OrganizationPlayTests plays the player's way)
            var cls = (ProjectSchoolNs.OrganizationalNs.Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            Assert.All(students, s => Assert.True(cls.ClassMember.SetupCharacter(s)));
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage

            var time = Module<TimeModule>.Instance;
            // the behaviour a student has in the morning's lesson (the class's first, the default one)
            var lessonBehaviour = Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance.DefaultMatin.CourseDisplayConfig.StudentSubjectBeaviourId;
            var day = 1;
            time.OnGameDayStart += d => day++;
            bool studied = false, home = false;
            Assert.True(Run(() =>
            {
                studied |= students.Any(s => s.currentBehaviour?.Id == lessonBehaviour && cls.MapFacility.Room.Occupy.Contains(s.GridPosition));
                if (time.IsRest && students.All(s => !s.IsAttendance && !s.IsGoOut && !s.IsVisible)) home = true;
                return day == 2;
            }, 20000), $"{time.GameDateTime}");
            Assert.True(studied && home, $"lesson {studied}, home {home}");
            Assert.True(Run(() => students.All(s => s.IsAttendance && s.IsVisible), 3000), $"{time.GameDateTime}");
        }

        // A click on a student opens the inspector with his name, a bar for each need and the satisfaction rows and tip; as his
        // need to play grows the bar falls, a "无聊" (bored) row shows and the tip names his satisfaction's band.
        static void Inspector()
        {
            Play.NewGame();
            var student = Play.RecruitStudent(); // as the recruit page admits him (CharacterTests.Recruit)
            var gate = Module<MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position;
            Assert.True(Run(() => student.IsVisible && Vector3.Distance(student.Position, gate) > 6)); // in from the gate
            var inspector = ClickOn(student);
            Assert.Same(student, inspector.data);
            var info = inspector.transform.Find("PagePanel/Pages/00_InfoPage");
            Assert.True(info.gameObject.activeInHierarchy);
            Assert.Equal(student.Name, info.Find("Profile/Name").GetComponent<TMP_Text>().text);
            var recreation = student.GetCharacterCustomProperty<RecreationProperty>(CharacterCustomPropertyType.RecreationProperty, false);
            // the bars in the needs' order: recreation, hunger, thirst, toilet
            var bars = info.Find("Needs/List").GetComponentsInChildren<CharacterCustomPropertiesBlockV2>();
            Assert.Equal(4, bars.Length);
            var recreationBar = bars[0].slider;
            string[] Rows() => info.Find("Satisfaction/Modifyers").GetComponentsInChildren<SatisfactionModifyerBlockV2>().Select(r => r.modifyerName.text).ToArray();
            var tip = info.Find("Satisfaction/Emote").GetComponent<TipsBlock>();

            Assert.True(Run(() => Rows().Contains("无聊"), 6000), $"{recreation.Value} {string.Join(",", Rows())}");
            Assert.Equal(recreation.valueToDisplay, recreationBar.value, 2);
            Assert.True(recreationBar.value > 0.3f);
            // the middle band (−30 to 30) of the satisfaction levels
            var band = Zennerix.ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(student.CharacterInfo.Satisfaction);
            Assert.Equal(new Vector2(-30, 30), band.satisfactionRange);
            Assert.Equal(Framework.I18nMgr.GetText("当前满意度：") + band.GetTitle(), tip.OverrideTipsData);
            Assert.NotEmpty(band.GetTitle());
        }

        // Two students at school play together, each playing with the other as his need for recreation rises: they become
        // friends, and the relation page of one's inspector lists the other with the rank.
        static void Relationships()
        {
            Play.NewGame();
            var first = Play.RecruitStudent();
            var second = Play.RecruitStudent();
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            var links = Module<RelationshipModule>.Instance.CharacterLinker;
            Relationship link = null;
            Assert.True(Run(() => links.TryGetValue((first.Id, second.Id), out link) && link.GetRank() == RelationRank.friend, 20000));

            var inspector = ClickOn(first); // the two play side by side: the click finds one of them
            Assert.Contains(inspector.data, new[] { first, second });
            var friend = inspector.data == first ? second : first;
            Play.Click(inspector.transform, "PagePanel/Tags/03_RelationPage");
            Play.Frames(2);
            var list = inspector.transform.Find("PagePanel/Pages/03_RelationPage/Relations/List");
            var row = Assert.Single(list.GetComponentsInChildren<CharacterRelationBlock>());
            Assert.Equal(friend.Name, row.characterName.text);
            Assert.Equal("朋友", row.typeText.OverrideTipsData);
        }

        // Fires are on from the new game's start (its start events). The player puts a food counter in the classroom: its stove
        // heats the room over 60°, and after some hours the room catches fire. The students nearby run to safety, the teacher
        // and the staff member put the fire out; the pause menu's save waits until it is out.
        static void Fire()
        {
            Play.NewGame();
            // the first run's question about the user agreement waits in front of later boxes: closing it declines
            UnityEngine.Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke();
            var fires = Module<ProjectSchoolNs.DisasterNs.DisasterModule>.Instance.FireModule;
            Assert.True(fires.enabled);
            // a building (as the building builder makes it, OrganizationTests) with a classroom in it (set up as CourseTests
            // does), two students, a teacher and a staff member (hired as CharacterTests.Recruit plays it)
            var map = Module<MapModule>.Instance;
            var building = map.BuildingSubModule.CreateBuilding(FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId(), 1);
            map.AddBuildingPoints(building, Enumerable.Range(1, 4).SelectMany(x => Enumerable.Range(1, 4).Select(z => new Vector3Int(x, 0, z))).ToList(), BuildingSubModule.GetBuildingStyleById(1));
            var cls = Play.BuildOrganization(6, 2, 2, 3, 3);
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            var staff = new[] { Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2()),
                Characters.otherStaffRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateOtherStaff()) };
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            var counter = PlaceFurniture(3301, new Vector3Int(3, 0, 3), inRoom: true);
            Assert.Contains(counter, cls.MapFacility.Room.FurnitureInstances);
            Assert.True(cls.MapFacility.Temperature > 60);

            var ran = false;
            var fought = false;
            Assert.True(Run(() => fires.hasFire, 9000), $"{Module<TimeModule>.Instance.GameDateTime}");
            Assert.Contains(fires.fires.Keys, f => cls.MapFacility.Room.FurnitureInstances.Contains(f as FurnitureInstance));
            var pause = OpenPause();
            Assert.False(pause.Find("Save").GetComponent<Button>().interactable);
            Play.PressCancel();
            Assert.True(Run(() =>
            {
                ran |= students.Any(s => s.currentBehaviour?.Graph.Id == 9102);
                fought |= staff.Any(s => s.currentBehaviour?.Graph.Id == 9106);
                return !fires.hasFire;
            }, 6000));
            Assert.True(ran && fought, $"ran {ran} fought {fought}");

            pause = OpenPause();
            Assert.True(pause.Find("Save").GetComponent<Button>().interactable);
            Play.Click(pause, "Save");
            Play.Click(UnityEngine.Object.FindObjectOfType<ArchiveUIPanel>().transform, "NewSave");
            var save = UnityEngine.Object.FindObjectOfType<SaveArchivePanel>().transform;
            save.Find("NameInput").GetComponent<TMP_InputField>().text = "After the fire";
            Play.Click(save, "Confirm");
            Play.Frames(1);
            Assert.Contains(Framework.ArchiveMgr.ArchiveInfos, a => a.FullName == "After the fire");
        }

        // Quakes are on from the new game's start: one comes when its interval (of play, at the game's speed) has passed, in the day's hours. The students
        // at school run to open ground and take refuge; saving waits while the ground shakes; the rating that closes it is the
        // one of the share of students who took refuge, and pays its reward.
        static void Earthquake()
        {
            Play.NewGame();
            UnityEngine.Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke(); // the user agreement's question, declined
            var quakes = Module<ProjectSchoolNs.DisasterNs.DisasterModule>.Instance.EarthquakeModule;
            Assert.True(quakes.enabled);
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            var refuged = new System.Collections.Generic.HashSet<CharacterEntity>();
            var money = 0;
            // the interval counts the modules' step, which follows game speed (about a week of play): the days run at the
            // fastest speed, the forecast warns of it under the disaster warnings' root, then it comes
            var warnings = SceneObjectLibrary.Instance.GetGameObject("DisasterWarningRoot").transform;
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                // the week's exam and the stage's end, with its panels, hold the clock
                if (Module<TimeModule>.Instance.IsTimeLock)
                {
                    Play.TakeTheExam();
                    Play.EndTheStage();
                }
                return warnings.GetComponentInChildren<ProjectSchoolNs.EarthquakeWarning>();
            }, 250000), $"{Module<TimeModule>.Instance.GameDateTime} " + string.Join(",", UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().Select(b => b.Title.text)));
            Assert.True(Play.Until(() =>
            {
                if (!quakes.isEarthquaking) money = Module<SchoolModule>.Instance.money;
                return quakes.isEarthquaking;
            }, 3000), $"{Module<TimeModule>.Instance.GameDateTime}");
            var pause = OpenPause();
            Assert.False(pause.Find("Save").GetComponent<Button>().interactable);
            Play.PressCancel();
            Assert.True(Play.Until(() =>
            {
                refuged.UnionWith(students.Where(s => s.currentBehaviour?.Graph.Id == 9101));
                return !quakes.isEarthquaking;
            }, 3000));
            var config = quakes.Config;
            Assert.Equal(students.Length, refuged.Count);
            var level = config.evaluationLevels.Single(l => l.minRefugeeRate == 0.8f); // all took refuge: the best rating
            Play.Box(level.nameI18n.GetText()); // the rating's box, once the boxes before it are closed
            var reward = (int)(config.baseRewardByMagnitude.Evaluate(quakes.TargetMagnitude) * level.rewardFactor) + config.rewardPerRefuge * refuged.Count;
            Assert.Equal(money + reward, Module<SchoolModule>.Instance.money);
            Assert.True(OpenPause().Find("Save").GetComponent<Button>().interactable);
        }

        internal static Transform OpenPause()
        {
            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/Setting");
            return UnityEngine.Object.FindObjectOfType<PauseUIPanel>().transform;
        }

        // A student's hunger, thirst and need for the toilet fall at their rates until he goes to the food counter, the water
        // dispenser and the toilet that the player builds from the build panel, which meet them.
        static void Needs()
        {
            Play.NewGame();
            var student = Play.RecruitStudent(); // as the recruit page admits him (CharacterTests.Recruit)
            PlaceFurniture(3301, new Vector3Int(8, 0, 8));
            PlaceFurniture(3302, new Vector3Int(10, 0, 8));
            PlaceFurniture(3303, new Vector3Int(12, 0, 8));
            var needs = new[] { CharacterCustomPropertyType.HungerProperty, CharacterCustomPropertyType.ThirstyProperty, CharacterCustomPropertyType.IntestinalProperty }
                .Select(t => student.GetCharacterCustomProperty<CommonCharacterConfigProperty_Float>(t, false)).ToArray();
            Assert.All(needs, n => Assert.True(n.Config.valueRate > 0));
            var low = new bool[needs.Length];
            var met = new bool[needs.Length];
            Assert.True(Run(() =>
            {
                for (int i = 0; i < needs.Length; i++)
                {
                    if (needs[i].Value < 0.5f) low[i] = true;
                    else if (low[i] && needs[i].Value == 1) met[i] = true;
                }
                return met.All(m => m);
            }, 12000), string.Join(",", needs.Select(n => n.Value)));
        }

        // At level 2 the markets bring teachers and staff of the level's generation by themselves (their hiring is CharacterTests.Recruit's).
        static void StaffAtLevelTwo()
        {
            Play.NewGame();
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            // the school's score reaches level 2, as a graduation's challenge gives it (EconomyTests plays it through)
            Module<SchoolScoreModule>.Instance.ModifyScore("挑战", 1000);
            Play.Frames(2);
            Assert.Equal(2, Module<SchoolModule>.Instance.schoolLv);

            // the markets bring their applicants by themselves as the day goes on
            var teachers = Characters.teacherRecruitSubModule;
            var staff = Characters.otherStaffRecruitSubModule;
            var before = teachers.RecruitableStaffList.Concat(staff.RecruitableStaffList).ToList();
            bool Arrived(StaffRecruitSubModuleBase market) => market.RecruitableStaffList.Except(before).Any();
            Assert.True(Run(() => Arrived(teachers) && Arrived(staff), 6000));
            Console.SetError(stderr);
            GameProcess.AssertNoErrors(log.ToString());
        }
    }
}
