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
    }
}
