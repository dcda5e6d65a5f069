/*
 * Plays new games through the real main menu, each xUnit fact handing a static scenario to
 * GameProcess.Run by its name. The scenarios use the Play helpers to start games, then check the
 * game state, the menu labels and the school's starting money. NewGameAt walks the new-game
 * settings for one difficulty step and waits for the loading manager's event before it reads the
 * money.
 */
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class NewGameTests
    {
        [Fact]
        public void NewGameFromTheMainMenuLoadsTheSchool() => GameProcess.Run(typeof(NewGameTests), nameof(NewGameLoadsTheSchool));

        static void NewGameLoadsTheSchool()
        {
            // Checks only what Play.NewGame leaves behind: the Gaming state, module scene 0, the
            // school and map modules and a loaded archive.
            Play.NewGame();
            Assert.Equal(GameStateV2.Gaming, GameManagerV2.Instance.State);
            Assert.Equal(0, GameLoadingManager.Instance.CurModuleScene);
            Assert.NotNull(Module<SchoolModule>.Instance);
            Assert.NotNull(Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapRootTrans);
            Assert.True(Framework.ArchiveMgr.IsLoadedArchive);
        }

        [Fact]
        public void TheHardDifficultyStartsWithLessMoneyThanTheEasyOne() => GameProcess.Run(typeof(NewGameTests), nameof(HardThenEasy));

        // The new game's first page: the map with its name and temperatures, the difficulty switch and the start money it picks.
        static void HardThenEasy()
        {
            var menu = Play.StartToMainMenu();
            // the menus' buttons carry their labels
            Assert.All(menu.Find("MainMenu").Cast<Transform>(), b => Assert.False(string.IsNullOrEmpty(Text(b, "Text"))));
            Assert.Equal("新游戏", Text(menu, "MainMenu/NewGame/Text"));
            // Stepping right from the standard setting gives a start money of 5000, the lowest of
            // the two runs.
            Assert.Equal(5000, NewGameAt(menu, "Right", "紧张"));
            Play.Frames(30); // the map's nav mesh rebakes a few frames after the loading

            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/Setting");
            Assert.Equal("返回主菜单", Text(Object.FindObjectOfType<PauseUIPanel>().transform, "MainMenu/Text"));
            // A second game is set up from the same menu, now moved one step left, which starts
            // with 20000.
            Play.BackToMainMenu();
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
            // The handler is attached before Confirm is clicked, so the loading's end cannot go
            // unseen; the flag turns true once IsLoading turns false.
            GameLoadingManager.Instance.OnLoadingStateChanged += (sender, args) => loaded = !args.IsLoading;
            Play.Click(settings, "SecondRoot/Confirm");
            Assert.True(Play.Until(() => loaded));
            return Module<SchoolModule>.Instance.money;
        }

        /// <summary>
        /// Transform.Find returns null for a wrong path, so a missing element fails here with an
        /// exception.
        /// </summary>
        static string Text(Transform root, string path) => root.Find(path).GetComponent<TMP_Text>().text;
    }
}
