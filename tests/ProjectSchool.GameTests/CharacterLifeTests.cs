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
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    public class CharacterLifeTests
    {
        [Fact]
        public void StaffAreRecruitedOnceTheSchoolReachesLevelTwo() => GameProcess.Run(typeof(CharacterLifeTests), nameof(StaffAtLevelTwo));

        static CharacterModule Characters => Module<CharacterModule>.Instance;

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
