using System.IO;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class GameDayTests
    {
        [Fact]
        public void ANewGameRunsThreeSchoolDays() => GameProcess.Run(typeof(GameDayTests), nameof(ThreeSchoolDays));

        // A new game, the clock set running at the fastest speed a player picks, for three school days.
        static void ThreeSchoolDays()
        {
            Play.NewGame();
            var time = Module<TimeModule>.Instance;
            // the first school day starts as the game loads
            Assert.True(time.IsGameDayStart);
            int started = 0, ended = 0;
            time.OnGameDayStart += day => started++;
            // the day's end brings the night's rest
            time.OnStartRest += day => ended++;
            var saves = Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).Length;
            Assert.True(Play.Until(() =>
            {
                // the game sets the speed back to normal at each day's start; the player speeds it up again
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                {
                    time.SetSimulationSpeed(SimulationSpeedType.Quadruple);
                }
                return started == 3 && ended == 3;
            }, 40000), $"{started} {ended} {time.GameDateTime}");
            Assert.Equal(4, time.GameDateTime.Day);
            Assert.True(Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).Length > saves);
        }
    }
}
