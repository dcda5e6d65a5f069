using System.Linq;
using FrameworkNs;
using MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.InputNs;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class SaveLoadWindowTests
    {
        [Fact]
        public void TheHardDifficultyStartsWithLessMoneyThanTheEasyOne() => GameProcess.Run(typeof(SaveLoadWindowTests), nameof(HardThenEasy));

        // The new game's first page: the map with its name and temperatures, the difficulty switch and the start money it picks.
        static void HardThenEasy()
        {
            var menu = Play.StartToMainMenu();
            Assert.Equal(5000, NewGameAt(menu, "Right", "紧张"));

            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/Setting");
            Play.Click(Object.FindObjectOfType<PauseUIPanel>().transform, "MainMenu");
            Play.Frames(1);
            Object.FindObjectsOfType<CommonMessageBox>().SelectMany(box => box.GetComponentsInChildren<UnityEngine.UI.Button>())
                .First(b => b.GetComponentInChildren<TMP_Text>()?.text == "返回").onClick.Invoke();
            Assert.True(Play.Until(ProjectSchoolHost.Program.MainMenuOpen));
            Assert.Equal(20000, NewGameAt(Object.FindObjectOfType<StartMainPanel>().transform, "Left", "充裕"));
        }

        /// <summary>Main menu → New game → mode 1 → the difficulty moved one step → Confirm; the school's money once loaded.</summary>
        static int NewGameAt(Transform menu, string step, string startMoney)
        {
            Play.Click(menu, "MainMenu/NewGame");
            Play.Click(menu, "ModeMenu/Mode1");
            var settings = Object.FindObjectOfType<CreateGameSettingPanel>().transform;
            Assert.Equal("小镇校区", Text(settings, "FirstPage/mapSelect/Text"));
            Assert.Equal("+5~+28℃", Text(settings, "FirstPage/temperatureTxt"));
            Assert.Equal("标准", Text(settings, "FirstPage/startCurrencySelect/Text"));
            Play.Click(settings, $"FirstPage/difficultySelect/{step}");
            Assert.Equal(startMoney, Text(settings, "FirstPage/startCurrencySelect/Text"));
            var loaded = false;
            GameLoadingManager.Instance.OnLoadingStateChanged += (sender, args) => loaded = !args.IsLoading;
            Play.Click(settings, "SecondRoot/Confirm");
            Assert.True(Play.Until(() => loaded));
            return Module<SchoolModule>.Instance.money;
        }

        [Fact]
        public void ALoanShowsItsDailyAmountAndDays() => GameProcess.Run(typeof(SaveLoadWindowTests), nameof(LoanTexts));

        // The HUD's data button, the data panel's "财务" tab: a loan block before and after the loan is taken.
        static void LoanTexts()
        {
            Play.NewGame();
            Play.Click(Object.FindObjectOfType<SchoolInfoPanel>().transform, "Data");
            var dataPanel = UI_Main.Instance.dataPanel.transform;
            Play.ClickTab(dataPanel, "Tabs/财务");
            var block = dataPanel.Find("Pages/财务/Loans").GetChild(0);
            var plan = block.GetComponent<LoansBlock>().GenericData.Plan;
            Assert.Equal($"￥{plan.MoneyPerDay}/天，共{plan.weekCount * 5}天", Text(block, "PerDay"));
            Play.Click(block, "GetLoan");
            Assert.EndsWith($"借款：</color>已到账￥{plan.Count}", Object.FindObjectsOfType<CommonSoftMessageBoxV2>().Last().InfoMessage.text);
            Assert.Equal($"待还￥{plan.TotalRepayment}", Text(block, "Repaid"));
            var locked = dataPanel.Find("Pages/财务/Loans").GetChild(1);
            Assert.Equal($"等级{locked.GetComponent<LoansBlock>().GenericData.Plan.unlockLv}解锁", Text(locked, "Lock/LvNeeded"));
        }

        [Fact]
        public void TheMissionWindowTurnsTraditionalWithTheLanguage()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(SettingsTests), "ChooseTraditionalChinese", data);
            GameProcess.Run(typeof(SaveLoadWindowTests), nameof(TutorialMissionInTraditional), data);
        }

        static void TutorialMissionInTraditional()
        {
            Play.NewGame();
            var block = MissionWindow.Instance.MissionRoot.GetComponentsInChildren<MissionUIBlock>().Single(b => b.current.MissionId == 1001);
            Assert.Equal("教程：排課", block.missionTitle.text);
        }

        [Fact]
        public void ResetOnTheKeyPageBringsBackTheDefaultKeysAlsoAfterARestart()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(SettingsTests), "RebindTimeSpeed2ToT", data);
            GameProcess.Run(typeof(SaveLoadWindowTests), nameof(ResetTheKeys), data);
            GameProcess.Run(typeof(SaveLoadWindowTests), nameof(DefaultKeyInAGame), data);
        }

        static void ResetTheKeys()
        {
            Play.Click(Play.StartToMainMenu(), "MainMenu/Option");
            Play.Frames(1);
            var window = Object.FindObjectOfType<SettingWindow>().transform;
            Play.ClickTab(window, "Tabs/Input");
            Play.Frames(1);
            var element = window.Find("Pages/Input/Keyboard/Groups").GetComponentsInChildren<InputBindElement>()
                .Single(e => e.transform.Find("Name").GetComponent<TMP_Text>().text == "二倍速");
            Assert.Equal("t", Text(element.transform, "Key/Text"));
            Play.Click(window, "Reset");
            Assert.Equal("2", Text(element.transform, "Key/Text"));
            Assert.Equal("<Keyboard>/digit2", Singleton<InputManager>.Instance.PlayerInputControl.StaticBind.TimeSpeed2.bindings[0].effectivePath);
        }

        static void DefaultKeyInAGame()
        {
            Play.NewGame();
            Keyboard.current.Press(Key.Digit2);
            Play.Frames(1);
            Assert.Equal(SimulationSpeedType.Double, Module<TimeModule>.Instance.SimulationSpeed.Type);
        }

        static string Text(Transform root, string path) => root.Find(path).GetComponent<TMP_Text>().text;
    }
}
