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
            var talk = Module<TalkModule>.Instance.GetTalkContent(CharacterJobType.student, null);
            Assert.NotNull(talk);
            Assert.Equal("春天到了，校园里的花都开了。", talk.DialogueChapters[0].DialogueBlocks[0].GetDialogue());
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
            Assert.True(RunFast(() =>
            {
                Assert.InRange(tennki.Temperature, range.x, range.y);
                return Module<TimeModule>.Instance.TotalDay >= day + 2;
            }, 40000));
            Assert.True(weathers.Count > 1, string.Join(",", weathers));
            // the widget shows the temperature in its band's colour and the weather's icon
            Play.Frames(2);
            var t = tennki.Temperature;
            Assert.Equal(t <= 10 ? Band("lowColor") : t >= 30 ? Band("highColor") : Band("middleColor"), text.color);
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
    }
}
