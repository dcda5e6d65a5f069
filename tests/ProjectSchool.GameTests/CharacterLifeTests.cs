using System;
using System.IO;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SchoolScoreNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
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

        static CharacterModule Characters => Module<CharacterModule>.Instance;

        static CharacterEntity RecruitStudent() =>
            Characters.StudentRecruitSubModule.RecruitStudent(Characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false));

        /// <summary>The build panel's furniture tab → the furniture's cell → a click on the ground cell; the panel closed again.</summary>
        static void PlaceFurniture(long id, Vector3Int cell)
        {
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/FurnitureTitle");
            Play.Frames(2);
            // the mouse wheel over the list until the furniture's cell is in view
            var tab = hud.BuildPanel.transform.Find("Tabs/FurnitureBuildPanel");
            FurnitureUIWidget Cell() => tab.GetComponentsInChildren<FurnitureUIWidget>().SingleOrDefault(w => w.GenericData.furniture?.Id == id);
            for (int i = 0; i < 10 && !Cell(); i++)
            {
                tab.GetComponentInChildren<FancyScrollView.Scroller>().OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, -1) });
                Play.Frames(1);
            }
            Cell().GetComponent<Button>().onClick.Invoke();
            Play.PointAt(cell);
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            Play.Click(hud.BuildPanel.transform, "Close");
            Play.Frames(2);
            Assert.Equal(cell, Module<MapModule>.Instance.MapFurnitureSubModule.FindFurnitureByTypeAndPos((int)id, TiledMapTransfrom.GridPosToworldPos(cell), 1)?.pos);
        }

        /// <summary>Frames at the HUD's fastest speed (the game sets it back to normal each morning) until done.</summary>
        static bool Run(Func<bool> done, int maxFrames = 40000)
        {
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            return Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple) Play.Click(timeControl, "Speed4");
                return done();
            }, maxFrames);
        }

        // Three school days of a class of two: each morning they come in at the gate and go to their lesson in the classroom,
        // they eat at the food counter the player built, and at the day's end they go home through the gate for the night.
        static void SchoolDays()
        {
            Play.NewGame();
            // a classroom with two students in its class, as CourseTests sets it up (the player's way is issue 32's)
            var cls = (ProjectSchoolNs.OrganizationalNs.Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            var students = new[] { RecruitStudent(), RecruitStudent() };
            Assert.All(students, s => Assert.True(cls.ClassMember.SetupCharacter(s)));
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            PlaceFurniture(3301, new Vector3Int(8, 0, 8));

            var time = Module<TimeModule>.Instance;
            var day = 0;
            var studied = new bool[4];
            var ate = new bool[4];
            var home = new bool[4];
            var hunger = students.Select(s => s.GetCharacterCustomProperty<HungerProperty>(CharacterCustomPropertyType.HungerProperty, false)).ToArray();
            var lastHunger = hunger.Select(h => h.Value).ToArray();
            time.OnGameDayStart += d => day++;
            day = 1;
            Assert.True(Run(() =>
            {
                for (int i = 0; i < students.Length; i++)
                {
                    var s = students[i];
                    if (s.currentBehaviour?.Graph.name.StartsWith("Study") == true && cls.MapFacility.Room.Occupy.Contains(s.GridPosition)) studied[day] = true;
                    if (hunger[i].Value == 1 && lastHunger[i] < 0.5f) ate[day] = true; // the counter's meal
                    lastHunger[i] = hunger[i].Value;
                }
                if (time.IsRest && students.All(s => !s.IsAttendance && !s.IsGoOut && !s.IsVisible)) home[day] = true;
                return day == 4;
            }, 40000), $"{time.GameDateTime}");
            for (int d = 1; d <= 3; d++)
                Assert.True(studied[d] && ate[d] && home[d], $"day {d}: lesson {studied[d]}, meal {ate[d]}, home {home[d]}");
        }

        // A student's hunger, thirst and need for the toilet fall at their rates until he goes to the food counter, the water
        // dispenser and the toilet that the player builds from the build panel, which meet them.
        static void Needs()
        {
            Play.NewGame();
            var student = RecruitStudent(); // as the recruit page admits him (CharacterTests.Recruit)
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
            }, 12000), string.Join(",", needs.Select(n => n.Value)) + " " + Module<TimeModule>.Instance.GameDateTime + " " + student.Position + " " + student.currentBehaviour?.Graph.name + string.Join(",", low) + string.Join(",", met));
        }

        // At level 2 the markets bring teachers and staff of the level's generation, and the recruit page hires them.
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
            Assert.DoesNotContain("[Exception]", log.ToString());

            // the recruit page's applications tab lists them, and a card's button hires them
            foreach (var (page, market) in new[] { ("TeacherRecruitPanel", (StaffRecruitSubModuleBase)teachers), ("OtherStaffRecruitPanel", staff) })
            {
                var panel = market == teachers ? UI_Main.OpenTeacherRecruitPanel() : UI_Main.OpenOtherStaffRecruitPanel();
                Play.Frames(1);
                Play.ClickTab(panel.transform, page + "/Markets/Applications");
                Play.Frames(2);
                var applicant = market.RecruitableStaffList.Except(before).First();
                var card = panel.transform.Find(page + "/Applications").GetComponentsInChildren<StaffRecruitCard>().Single(c => c.isActiveAndEnabled && c.GenericData.RecruitableCharacter == applicant);
                Play.Click(card.transform, "Content/Recruit");
                Assert.DoesNotContain(applicant, market.RecruitableStaffList);
                Assert.NotNull(Characters.GetCharacterEntity(applicant.Character.Id));
            }
        }
    }
}
