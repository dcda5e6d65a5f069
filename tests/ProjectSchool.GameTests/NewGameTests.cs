using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class NewGameTests
    {
        [Fact]
        public void NewGameFromTheMainMenuLoadsTheSchool() => GameProcess.Run(typeof(NewGameTests), nameof(NewGameLoadsTheSchool));

        static void NewGameLoadsTheSchool()
        {
            Play.NewGame();
            Assert.Equal(GameStateV2.Gaming, GameManagerV2.Instance.State);
            Assert.Equal(0, GameLoadingManager.Instance.CurModuleScene);
            Assert.NotNull(Module<SchoolModule>.Instance);
            Assert.NotNull(Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapRootTrans);
            Assert.True(Framework.ArchiveMgr.IsLoadedArchive);
        }
    }
}
