using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class ControlsTests
    {
        [Fact]
        public void TheHudsTimeButtonsAndTheTimeKeysSetTheSpeedAndTheDatePassesASeason() => GameProcess.Run(typeof(ControlsTests), nameof(TimeButtonsAndKeys));

        static void TimeButtonsAndKeys()
        {
            Play.NewGame();
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Play.Click(timeControl, "Speed2");
            Assert.Equal(SimulationSpeedType.Double, time.SimulationSpeed.Type);
            Play.Click(timeControl, "Pause");
            Assert.Equal(SimulationSpeedType.NoSpeed, time.SimulationSpeed.Type);
            // space resumes at the speed the clock had before the pause
            Tap(Key.Space);
            Assert.Equal(SimulationSpeedType.Double, time.SimulationSpeed.Type);
            Tap(Key.Digit4);
            Assert.Equal(SimulationSpeedType.SlowDown, time.SimulationSpeed.Type);
            Tap(Key.Space);
            Assert.Equal(SimulationSpeedType.NoSpeed, time.SimulationSpeed.Type);
            Tap(Key.Digit1);
            Assert.Equal(SimulationSpeedType.Normal, time.SimulationSpeed.Type);

            var seasons = Module<MapModule>.Instance.SeasonModule;
            Assert.Equal(Season.Spring, seasons.CurrentSeason);
            // the game sets the speed back to normal at each day's start; the player clicks x4 again
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple) Play.Click(timeControl, "Speed4");
                return time.TimePoint.Month == 2;
            }, 80000), $"{time.GameDateTime}");
            Assert.Equal(Season.Summer, seasons.CurrentSeason);
        }

        static void Tap(Key key)
        {
            Keyboard.current.Press(key);
            Play.Frames(1);
            Keyboard.current.Release(key);
            Play.Frames(1);
        }
    }
}
