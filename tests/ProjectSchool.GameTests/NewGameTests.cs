using System;
using System.IO;
using FrameworkNs;
using ProjectSchoolHost;
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    // The game runs in this test project's own process: the engine stand-in and the game keep global state.
    public class NewGameTests
    {
        private static void StepUntil(Func<bool> done)
        {
            for (int i = 0; i < 1200 && !done(); i++)
            {
                EngineLoop.Step(Program.FrameTime);
            }
        }

        [Fact]
        public void NewGameFromTheMainMenuLoadsTheSchool()
        {
            Environment.SetEnvironmentVariable("PROJECTSCHOOL_DATA", Path.Combine(Path.GetTempPath(), "ps-newgame-" + Guid.NewGuid().ToString("N")));
            Program.Boot();
            StepUntil(Program.MainMenuOpen);

            var menu = UnityEngine.Object.FindObjectOfType<StartMainPanel>().transform;
            menu.Find("MainMenu/NewGame").GetComponent<Button>().onClick.Invoke();
            Assert.True(menu.Find("ModeMenu").gameObject.activeSelf);
            var loaded = false;
            GameLoadingManager.Instance.OnLoadingStateChanged += (sender, args) => loaded = !args.IsLoading;
            menu.Find("ModeMenu/Mode1").GetComponent<Button>().onClick.Invoke();
            var settings = UnityEngine.Object.FindObjectOfType<CreateGameSettingPanel>();
            settings.transform.Find("SecondRoot/Confirm").GetComponent<Button>().onClick.Invoke();
            StepUntil(() => loaded);

            Assert.True(loaded);
            Assert.Equal(GameStateV2.Gaming, GameManagerV2.Instance.State);
            Assert.Equal(0, GameLoadingManager.Instance.CurModuleScene);
            Assert.NotNull(Module<SchoolModule>.Instance);
            Assert.NotNull(Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapRootTrans);
            Assert.True(Framework.ArchiveMgr.IsLoadedArchive);
        }
    }
}
