using System;
using System.IO;
using FrameworkNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class GameDayTests
    {
        [Fact]
        public void ANewGameRunsItsSchoolDaysAndItsFirstExam() => GameProcess.Run(typeof(GameDayTests), nameof(SchoolDaysAndFirstExam));

        // A new game, the clock set running with the HUD's fastest speed: three school days, then the month's exam.
        static void SchoolDaysAndFirstExam()
        {
            Play.NewGame();
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            // the first school day starts as the game loads
            Assert.True(time.IsGameDayStart);
            int started = 0, ended = 0;
            time.OnGameDayStart += day => started++;
            // the day's end brings the night's rest
            time.OnStartRest += day => ended++;
            var saves = Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).Length;
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            bool Run(Func<bool> done) => Play.Until(() =>
            {
                // the game sets the speed back to normal at each day's start; the player clicks x4 again
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                {
                    Play.Click(timeControl, "Speed4");
                }
                return done();
            }, 40000);

            Assert.True(Run(() => started == 3 && ended == 3), $"{started} {ended} {time.GameDateTime}");
            Assert.Equal(4, time.GameDateTime.Day);
            Assert.True(Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).Length > saves);

            // the exam ends the month: the clock goes on into the next month's first school day
            Assert.True(Run(() => time.TimePoint.Month == 2 && time.IsGameDayStart), $"{time.GameDateTime}");
            Assert.Equal(1, Module<ExaminationModule>.Instance.ExamCount);
            Assert.False(time.IsTimeLock);
            Console.SetError(stderr);
            GameProcess.AssertNoErrors(log.ToString());
        }
    }
}
