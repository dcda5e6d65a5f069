using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DisasterNs.EarthquakeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class GameSpeedTests
    {
        [Fact]
        public void PausedTheQuakeCountdownAndTheArrivalsStopAndAtFourTimesTheyComeFourTimesAsSoon() => GameProcess.Run(typeof(GameSpeedTests), nameof(ModulesStep));

        // The modules' step follows the HUD's speed: the quake countdown and the student source's arrival timer stand still
        // while paused and fall four times as fast at ×4 as at ×1.
        static void ModulesStep()
        {
            Play.NewGame();
            var source = Module<StudentSourcesModule>.Instance.localStudentSource;
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject((OutsideStudentSource)source.owner); // a click on the source
            Play.Click(ObjectInspectorPanel.Instance.GetComponentInChildren<StudentSourceInspector>().transform, "KnockDoor");
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm"); // the subscribe panel
            Play.Frames(1);
            Play.Click(UI_Main.Instance.currentState.transform, "Confirm"); // the confirm panel: the first batch comes, the next is timed
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == UI_Main.Instance.recruitPanel));
            Play.PressCancel();

            var quakes = Module<DisasterModule>.Instance.EarthquakeModule;
            var cooldown = typeof(EarthquakeModule).GetField("cooldown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            (float quake, float arrival) Fall(string speed)
            {
                Play.Click(timeControl, speed);
                float quake = (float)cooldown.GetValue(quakes), arrival = source.progress;
                Play.Frames(60);
                return (quake - (float)cooldown.GetValue(quakes), source.progress - arrival);
            }
            var normal = Fall("Speed1");
            var paused = Fall("Pause");
            var fast = Fall("Speed4");
            Assert.Equal(0, paused.quake);
            Assert.Equal(0, paused.arrival);
            Assert.InRange(normal.quake, 0.9f, 1.1f); // a second of play
            Assert.True(normal.arrival > 0);
            Assert.InRange(fast.quake / normal.quake, 3.9f, 4.1f);
            Assert.InRange(fast.arrival / normal.arrival, 3.9f, 4.1f);
        }
    }
}
