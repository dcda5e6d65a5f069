/*
 * Runs the game's clock for whole days to check what survives a save and a continue, and how the
 * school's money crisis plays out. The first fact's two runs share a data folder.
 * PlayANightWithALetter plays until a rival school's letters arrive and a night passes, then
 * writes their ids and contents to letters.txt. ContinueTheMorning loads the morning save and
 * compares against that file. Subsidy sets the money to chosen levels with AddMoney and runs the
 * clock at quadruple speed to watch for the bankruptcy boxes.
 */
using System;
using System.IO;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MailNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class YearTests
    {
        [Fact]
        public void AfterANightAndAContinueTheRivalsLettersAndTheirRemindersAreBackAndTheMorningLogsNoError()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(YearTests), nameof(PlayANightWithALetter), data);
            GameProcess.Run(typeof(YearTests), nameof(ContinueTheMorning), data);
        }

        // A student admitted, the clock run until the rival school writes and through the night.
        static void PlayANightWithALetter()
        {
            Play.NewGame();
            UnityEngine.Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke();
            Play.RecruitStudent();
            var forces = Module<OtherForcesModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                // The speed is put back to normal on every check, so the letters must arrive at
                // the base speed within the limit of 20000.
                if (Module<TimeModule>.Instance.SimulationSpeed.Type != SimulationSpeedType.Normal)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed1");
                return forces.FriendlySchoolMailReminders.Count > 0;
            }, 20000));
            // the night passes: the morning's autosave holds the day not yet started, with the students in the school
            Assert.True(Play.Until(() => Module<TimeModule>.Instance.IsRest, 40000));
            // Ids are sorted so the file's order matches the sorted keys compared after the
            // restart.
            var letters = forces.FriendlySchoolMailReminders.Keys.OrderBy(id => id).ToArray();
            // Each line holds an id and the mail's content separated by a tab, in a file under
            // persistentDataPath for the next run to read.
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "letters.txt"), letters.Select(id =>
            {
                Assert.True(Module<MailModule>.Instance.TryGetMail(id, out FriendlySchoolMail mail));
                return $"{id}\t{mail.Content}";
            }));
            // The archive count is taken before the rest ends, and exactly one new archive must
            // appear when the day starts.
            var saves = Framework.ArchiveMgr.ArchiveInfos.Count();
            Assert.True(Play.Until(() => !Module<TimeModule>.Instance.IsRest, 40000));
            Assert.Equal(saves + 1, Framework.ArchiveMgr.ArchiveInfos.Count());
        }

        // Continue from the main menu after a restart loads the morning: the letters are in the mailbox with their reminders on
        // the HUD, and the day's start on the loaded students logs no error.
        static void ContinueTheMorning()
        {
            // Console.Error is captured only while the save loads and ten frames of the day run,
            // then restored before the check so later output goes to the real console.
            var errors = new StringWriter();
            var console = Console.Error;
            Console.SetError(errors);
            var menu = Play.StartToMainMenu();
            Play.Click(menu, "MainMenu/Continue");
            Assert.True(Play.Until(() => Framework.ArchiveMgr.IsLoadedArchive && !GameLoadingManager.Instance.IsLoading));
            Play.Frames(10);
            Console.SetError(console);
            GameProcess.AssertNoErrors(errors.ToString());

            var letters = File.ReadAllLines(Path.Combine(Application.persistentDataPath, "letters.txt")).Select(line => line.Split('\t')).ToArray();
            var forces = Module<OtherForcesModule>.Instance;
            // The reminders' keys must match the saved ids in the same sorted order.
            Assert.Equal(letters.Select(l => long.Parse(l[0])), forces.FriendlySchoolMailReminders.Keys.OrderBy(id => id));
            foreach (var letter in letters)
            {
                Assert.True(Module<MailModule>.Instance.TryGetMail(long.Parse(letter[0]), out FriendlySchoolMail mail));
                Assert.Equal(letter[1], mail.Content);
                // Each reminder must hang under the reminder panel's root again.
                Assert.Same(ReminderUIPanel.Instance.Root, forces.FriendlySchoolMailReminders[mail.Id].transform.parent);
            }
            forces.FriendlySchoolMailReminders.Values.First().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Play.Frames(1);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<FriendlySchoolMailMessage>());
        }

        [Fact]
        public void ASchoolRunningShortIsOfferedTheSubsidyOnceAndGoesBrokeOnlyBelowItsLevelsBrokeMoney() => GameProcess.Run(typeof(YearTests), nameof(Subsidy));

        // The builders' bills (played by the build tests) take the money below 100: the old principal's fund is offered once and
        // accepted; in debt above the level's brokeMoney the school goes on past noon, below it the noon's check closes it.
        static void Subsidy()
        {
            Play.NewGame();
            UnityEngine.Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke();
            var school = Module<SchoolModule>.Instance;
            // Adding 50 minus the current money sets it to exactly 50; from 8000, for example, the
            // amount added is -7950.
            school.AddMoney(50 - school.money, MoneyUseType.Build);
            var box = Play.Box(Framework.I18nMgr.GetText("即将破产"));
            box.ButtonRoot.GetComponentsInChildren<CommonButton>().Single(b => b.GetComponentInChildren<TMPro.TMP_Text>().text == Framework.I18nMgr.GetText("接受资金")).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // Accepting the fund adds 5000 to the 50 left, so the money must read 5050.
            Assert.Equal(50 + 5000, school.money);

            // The money is set to -1500 in the same way, and no new 即将破产 box may appear because
            // the fund is offered only once.
            school.AddMoney(-1500 - school.money, MoneyUseType.Build);
            Play.Frames(2);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<CommonMessageBox>(), b => b.Title.text == Framework.I18nMgr.GetText("即将破产"));
            var time = Module<TimeModule>.Instance;
            bool Broke() => UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().Any(b => b.Title.text == Framework.I18nMgr.GetText("废校 游戏结束"));
            // PastNoon holds from hour 13 of the starting day or on any later day, so a day change
            // during the run also counts.
            bool PastNoon(int day) => time.TotalDay > day || time.GameDateTime.Hour >= 13;
            var today = time.TotalDay;
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                return PastNoon(today);
            }, 40000), $"{time.GameDateTime}");
            Assert.False(Broke());

            // At -1500 the game went on past noon, and at -2500 it must end, so the level's
            // brokeMoney lies between -2500 and -1500.
            school.AddMoney(-2500 - school.money, MoneyUseType.Build);
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                return Broke();
            }, 40000), $"{time.GameDateTime}");
        }
    }
}
