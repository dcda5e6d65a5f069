using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class SchoolWorldTests
    {
        /// <summary>The clock run at the HUD's fastest speed until done (the game sets it back to normal at each day's start).</summary>
        static bool RunFast(System.Func<bool> done, int maxFrames)
        {
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            return Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(timeControl, "Speed4");
                return done();
            }, maxFrames);
        }

        [Fact]
        public void TheSeasonsModifierGivesTheStudentsItsTalk() => GameProcess.Run(typeof(SchoolWorldTests), nameof(SeasonTalk));

        static void SeasonTalk()
        {
            Play.NewGame();
            // the first month is spring: its modifier puts spring's talk into the students' talk
            Assert.Equal(Season.Spring, Module<MapModule>.Instance.SeasonModule.CurrentSeason);
            var talk = Assert.Single(Module<TalkModule>.Instance.TalkPool, t => t.KeyName == "SeasonTalk");
            Assert.Equal("春天到了，校园里的花都开了。", talk.Block.config[0].DialogueChapters[0].DialogueBlocks[0].GetDialogue());
            // a student's talk is drawn from it
            Assert.NotNull(Module<TalkModule>.Instance.GetTalkContent(CharacterJobType.student, null));
        }

        [Fact]
        public void TheWeatherChangesOverTheDaysAndTheTemperatureKeepsToTheMapsRange() => GameProcess.Run(typeof(SchoolWorldTests), nameof(Weather));

        static void Weather()
        {
            Play.NewGame();
            var tennki = Module<TennkiModule>.Instance;
            var range = Module<GameModeModule>.Instance.MapConfig.TemperatureRange;
            var widget = Object.FindObjectOfType<WeatherWidgetUI>();
            var text = widget.transform.Find("Temperature").GetComponent<TMPro.TMP_Text>();
            var icon = widget.transform.Find("Icon").GetComponent<Image>();
            Color Band(string name) => (Color)typeof(WeatherWidgetUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(widget);
            var weathers = new HashSet<TennkiConfig.Weather> { tennki.Weater.weather };
            tennki.OnWeaterChanged += () => weathers.Add(tennki.Weater.weather);
            var day = Module<TimeModule>.Instance.TotalDay;
            float low = tennki.Temperature, high = tennki.Temperature;
            Assert.True(RunFast(() =>
            {
                Assert.InRange(tennki.Temperature, range.x, range.y);
                low = Mathf.Min(low, tennki.Temperature);
                high = Mathf.Max(high, tennki.Temperature);
                return Module<TimeModule>.Instance.TotalDay >= day + 2;
            }, 40000));
            Assert.True(weathers.Count > 1, string.Join(",", weathers));
            Assert.True(high - low > 1, $"{low} {high}");
            // the widget shows the temperature in its band's colour and the weather's icon
            Play.Frames(2);
            var temperature = tennki.Temperature;
            Assert.Equal(temperature <= 10 ? Band("lowColor") : temperature >= 30 ? Band("highColor") : Band("middleColor"), text.color);
            Assert.Equal(1f, text.color.a);
            Assert.NotNull(icon.sprite);
            Assert.Contains(icon.sprite, new[] { tennki.Weater.dayIcon, tennki.Weater.nightIcon });
        }

        [Fact]
        public void ACleanerCalledByTheCleaningCabinetKeepsTheClassroomClean() => GameProcess.Run(typeof(SchoolWorldTests), nameof(Cleaning));

        // The students' feet dirty the classroom's floor; the cleaning cabinet the player builds beside it calls an idle
        // student, who finds the dirty ground, walks there and cleans it: the classroom's cleanliness goes back up.
        static void Cleaning()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            // a classroom with two students in its class, as CharacterLifeTests.SchoolDays sets it up
            var cls = (ProjectSchoolNs.OrganizationalNs.Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            Assert.All(students, s => Assert.True(cls.ClassMember.SetupCharacter(s)));
            MissionTests.CloseTheMilestones();
            // the cabinet, unlocked at the start, is bought from the build panel's furniture tab and set down beside the classroom
            Assert.Equal(4401, Play.BuildFurniture(4401, new Vector3Int(6, 0, 3)).furniture.Id);
            var room = Enumerable.Range(2, 3).SelectMany(x => Enumerable.Range(2, 3).Select(z => new Vector3Int(x, 0, z))).ToList();
            float Mean() => room.Average(p => map.GetBlock(p).Cleanliness);
            var cleaners = new HashSet<Zennerix.CharacterSystem.CharacterEntity>();
            float low = 1;
            Assert.True(RunFast(() =>
            {
                foreach (var student in students)
                    if (student.currentBehaviour?.Id == 4401) cleaners.Add(student);
                low = Mathf.Min(low, Mean());
                return cleaners.Count > 0 && Mean() > low + 0.002f;
            }, 60000), $"{cleaners.Count} {low} {Mean()}");
            Assert.True(low < 1);
        }

        [Fact]
        public void AStudentLuredByTheArcadeSkipsSchoolAndADispatchedGuardBringsHimBack() => GameProcess.Run(typeof(SchoolWorldTests), nameof(Truancy));

        // The arcade the player builds lures an idle student out to the internet cafe: past the absence time the HUD's
        // reminder counts him; a guard dispatched to the cafe on the city map brings him back.
        static void Truancy()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            var map = Module<MapModule>.Instance;
            var characters = Module<CharacterModule>.Instance;
            var truancy = Module<SkipSchoolModule>.Instance;
            // a classroom with two students in its class, as CharacterLifeTests.SchoolDays sets it up
            var cls = (ProjectSchoolNs.OrganizationalNs.Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            Assert.All(students, s => Assert.True(cls.ClassMember.SetupCharacter(s)));
            MissionTests.CloseTheMilestones();
            // the arcade, unlocked at the start, is bought from the build panel and set down in the school, where idle students wander by
            var gather = TiledMapTransfrom.WorldPosToGridPosToVector3Int(new Vector3(6, 0, 6));
            Assert.Equal(4402, Play.BuildFurniture(4402, gather + new Vector3Int(1, 0, 1)).furniture.Id);
            // a research room with its researcher, and dispatch unlocked, as TechnologyClubDispatchTests.Dispatch sets them up
            var lab = Play.BuildOrganization(3, 10, 2, 2, 2);
            map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(10, 0, 2), default, Vector3.one);
            Assert.True(Play.Until(() => lab.isEnable, 120));
            var staff = characters.teacherRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(lab.JobSlotDict.Values.First().SetupCharacter(staff));
            var guard = characters.otherStaffRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateOtherStaff()); // PeoplePanelsTests hires one
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2301);
            // the player leaves the build panel and closes the boxes the unlock brings
            Play.PressCancel();
            Play.PressCancel();
            Play.Box("尊敬的校长").CloseButton.onClick.Invoke();
            MissionTests.CloseTheMilestones(); // the staff member reaches the next milestone
            var reminder = Object.FindObjectOfType<SkipSchoolReminder>();
            Assert.NotEqual(ReminderUIPanel.Instance.Root, reminder.transform.parent);

            // the days run: an idle student is lured out; once the absence time has passed, the reminder counts him
            Assert.True(RunFast(() => truancy.currenteSkipSchoolStudentCount > 0, 20000), $"{Module<TimeModule>.Instance.GameDateTime}");
            var truant = truancy.StudentPointDic.Keys.First();
            Assert.Contains(truant, students);
            Assert.False(truant.IsVisible);
            Assert.Equal(truancy.currenteSkipSchoolStudentCount.ToString(), reminder.Counter.text);
            Assert.Equal(ReminderUIPanel.Instance.Root, reminder.transform.parent);

            // the city map: the cafe's bubble opens its dispatch, the guard is picked and sent; he leaves the school
            Play.ClickTab(hud.MainButtonPanel.transform, "Dispatch");
            Play.Frames(5);
            var cafe = hud.dispatchPanel.maps[0].Targets.Single(t => t.name == "InternetCafe");
            Assert.True(cafe.hasEvent);
            cafe.bubble.isOn = true;
            Play.Frames(2);
            var inspector = cafe.dispatchInspector;
            Play.Click(inspector.transform, "CharacterSlot/Panel");
            Play.Frames(2);
            OrganizationTests.PickInSelectBox(guard);
            Play.Click(inspector.transform, "Dispatch");
            var task = Module<ProjectSchoolNs.DispatchNs.DispatchModule>.Instance.taskDic[cafe];
            Assert.Equal(new[] { guard }, task.Dispatchers);
            Assert.True(Play.Until(() => !guard.IsVisible, 600));
            Play.PressCancel();
            Assert.True(RunFast(() => task.state == ProjectSchoolNs.DispatchNs.DispatchTaskState.WaitForDispose, 30000));
            // the team's icon clicked: the students at the cafe are brought back, and the team with them, with no error
            cafe.dispatcherIcon.CurrentBtn.onClick.Invoke();
            Assert.True(Play.Until(() => task.state == ProjectSchoolNs.DispatchNs.DispatchTaskState.End, 200));
            Object.FindObjectOfType<CommonRewardPanel>().ApplyBtn.onClick.Invoke();
            Play.Frames(2);
            Assert.Empty(truancy.StudentPointDic);
            Assert.Equal(0, truancy.currenteSkipSchoolStudentCount);
            Assert.True(Play.Until(() => truant.IsVisible && guard.IsVisible, 600));
            Assert.Empty(task.Dispatchers);
        }
    }
}
