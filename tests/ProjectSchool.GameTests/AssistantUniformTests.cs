using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    // The principal's assistant on her schedule.
    public class AssistantUniformTests
    {
        [Fact]
        public void TheAssistantComesToSchoolOnHerSchedule() => GameProcess.Run(typeof(AssistantUniformTests), nameof(Assistant));

        static void Assistant()
        {
            Play.NewGame();
            // the assistant is her own preset staff member, not the principal; before her day she is away
            var assistant = Module<AssistantModule>.Instance.Assistant;
            Assert.NotNull(assistant);
            Assert.NotSame(Module<PresidentModule>.Instance.President, assistant);
            Assert.IsType<OtherStaff>(assistant.Job);
            Assert.Equal("李静", assistant.Name);
            Assert.False(assistant.IsAttendance);

            // the clock run at the HUD's fastest speed into her working hours (from 08:01): she has signed in and stands at her place by the gate
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple) Play.Click(timeControl, "Speed4");
                return time.DayTime >= 8 * 60 + 30;
            }, 2000));
            Assert.True(assistant.IsAttendance);
            Assert.True(assistant.IsVisible);
            Assert.True(Vector3.Distance(new Vector3(14, 0, -12), assistant.Position) < 1);
        }
    }
}
