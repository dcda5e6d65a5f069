using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SemesterNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class SaveLoadTests
    {
        [Fact]
        public void SaveFromThePauseMenuLoadItFromTheMainMenuAndContinueAfterARestart()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(SaveLoadTests), nameof(SaveOverwriteBackAndLoad), data);
            GameProcess.Run(typeof(SaveLoadTests), nameof(ContinueAfterRestart), data);
        }

        [Fact]
        public void AStageSavedOnItsThirdDayEndsOnItsDayAfterALoad()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(SaveLoadTests), nameof(SaveDuringTheStage), data);
            GameProcess.Run(typeof(SaveLoadTests), nameof(LoadAndEndTheStage), data);
        }

        static void SaveOverwriteBackAndLoad()
        {
            Play.NewGame();
            // the first run's question about the user agreement waits in front of every later box: closing it declines
            Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke();
            var school = Module<SchoolModule>.Instance;

            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/Setting");
            var pause = Object.FindObjectOfType<PauseUIPanel>().transform;
            // Save opens the save list; its new save is named in the dialog, which offers the current name and refuses an empty one
            Play.Click(pause, "Save");
            var list = Object.FindObjectOfType<ArchiveUIPanel>().transform;
            Assert.Null(list.Find("Detail/Load"));
            Play.Click(list, "NewSave");
            var dialog = Object.FindObjectOfType<SaveArchivePanel>().transform;
            var name = dialog.Find("NameInput").GetComponent<TMP_InputField>();
            Assert.Equal(Framework.ArchiveMgr.CurArchive.Info.DisplayName, name.text);
            name.text = "";
            Assert.False(dialog.Find("Confirm").GetComponent<UnityEngine.UI.Button>().interactable);
            name.text = "My school";
            Play.Click(dialog, "Confirm");
            Play.Frames(1);
            var saved = Framework.ArchiveMgr.ArchiveInfos.Single(a => a.FullName == "My school");

            // the save chosen in the list is overwritten by its Override
            Play.Click(list.Find("List/Content").GetChild(0), "");
            Play.Click(list, "Detail/Override");
            var overwritten = Framework.ArchiveMgr.ArchiveInfos.Single(a => a.FullName == "My school");
            Assert.Equal(saved.ArchiveUniqueName, overwritten.ArchiveUniqueName);
            Assert.True(overwritten.SaveTime > saved.SaveTime);
            Play.Click(list, "Close");
            Play.Frames(1);

            var money = school.money;
            var date = Module<TimeModule>.Instance.GameDateTime.Ticks;
            var characters = Module<CharacterModule>.Instance.CharacterEntities.Count;

            // the game is left with a room's inspector open
            Play.Click(pause, "Continue");
            var room = Play.BuildOrganization(3, 2, 2, 2, 2);
            Play.PointAtFloor(room.MapFacility.Room.Occupy[0]);
            Play.LeftClick();
            Assert.True(ObjectInspectorPanel.Instance.organizationInspector.gameObject.activeInHierarchy);
            Play.Click(UI_Main.Instance.transform, "RightBottomPanel/Setting");
            Play.BackToMainMenu();

            var menu = Object.FindObjectOfType<StartMainPanel>().transform;
            Play.Click(menu, "MainMenu/LoadGame");
            var load = Object.FindObjectOfType<ArchiveUIPanel>().transform;
            var cell = load.Find("List/Content").GetChild(0);
            Assert.Equal("My school", cell.Find("Name").GetComponent<TMP_Text>().text);
            Play.Click(cell, "");
            Assert.Null(load.Find("Detail/Override"));
            Assert.Equal("￥" + money, load.Find("Detail/Money").GetComponent<TMP_Text>().text);
            Play.Click(load, "Detail/Load");
            Assert.True(Play.Until(() => Framework.ArchiveMgr.IsLoadedArchive && !GameLoadingManager.Instance.IsLoading));

            Assert.Equal("My school", Framework.ArchiveMgr.CurArchive.Info.FullName);
            Assert.Equal(money, Module<SchoolModule>.Instance.money);
            Assert.Equal(date, Module<TimeModule>.Instance.GameDateTime.Ticks);
            Assert.Equal(characters, Module<CharacterModule>.Instance.CharacterEntities.Count);
        }

        static void ContinueAfterRestart()
        {
            var menu = Play.StartToMainMenu();
            Play.Click(menu, "MainMenu/Continue");
            Assert.True(Play.Until(() => Framework.ArchiveMgr.IsLoadedArchive && !GameLoadingManager.Instance.IsLoading));
            Assert.Equal("My school", Framework.ArchiveMgr.CurArchive.Info.FullName);
            Assert.Equal(GameStateV2.Gaming, GameManagerV2.Instance.State);
        }

        // 第一阶段 runs from 1-1-2 to 1-1-5 and asks for a classroom of the first grade and two students, as its block in the
        // mission window shows from its start; a student is recruited, and the game is saved from the pause menu on its third
        // day, with one student and no classroom
        static void SaveDuringTheStage()
        {
            Play.NewGame();
            Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke();
            var time = Module<TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return Module<SemesterModule>.Instance.currentStage != null;
            }, 100000));
            Assert.Equal(new[] { "建造1个1年级教室(0/1)", "学生数量达到2人(0/2)" }, StageGoals());
            Play.RecruitStudent();
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return time.GameDateTime.Day == 3 && time.GameDateTime.Hour >= 12;
            }, 100000));
            Assert.NotNull(Module<SemesterModule>.Instance.currentStage);
            Assert.Equal(new[] { "建造1个1年级教室(0/1)", "学生数量达到2人(1/2)" }, StageGoals());
            Play.SaveFromThePauseMenu();
        }

        /// <summary>The goals' rows in the stage's block of the mission window, in its order.</summary>
        static string[] StageGoals() => Object.FindObjectsOfType<MissionSystem.StageUIBlock>().Single().ConditionLinker.Values.Select(b => b.conditionname.text).ToArray();

        // loaded from the main menu, the stage goes on in its block: its goals keep their targets and count the classroom and the second
        // student added after the load; it ends on its last day with its panel, which pays what the same school gets without a
        // load (TeachingTests.YearStages), and its mission closes; the build challenge's mission (#1002) runs once, as saved
        static void LoadAndEndTheStage()
        {
            Play.StartToMainMenu();
            Play.LoadTheFirstSave();
            Assert.Equal(new[] { "建造1个1年级教室(0/1)", "学生数量达到2人(1/2)" }, StageGoals());
            TeachingTests.BuildClass(2, 1);
            Play.Frames(2);
            Assert.Equal(new[] { "建造1个1年级教室(1/1)", "学生数量达到2人(2/2)" }, StageGoals());
            var missions = Module<MissionModule>.Instance;
            var challenge = new System.Collections.Generic.List<long>();
            missions.GetInstanceIdsById(1002, challenge);
            Assert.Single(challenge);

            var time = Module<TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return Object.FindObjectOfType<StageEndPanel>() || time.GameDateTime.Day > 5;
            }, 100000));
            var panel = Object.FindObjectOfType<StageEndPanel>();
            Assert.NotNull(panel);
            Assert.Equal((5, 18), (time.GameDateTime.Day, time.GameDateTime.Hour));
            Assert.Equal("第一阶段", panel.stageName.text);
            Assert.True(Play.Until(() => panel.applybtn.gameObject.activeSelf, 600));
            Assert.Equal((LevelRank.veryhigh, 10, 500), (panel.reward.level, panel.reward.reputation, panel.reward.money));
            var money = Module<SchoolModule>.Instance.money;
            Play.Click(panel.transform, "Apply");
            Assert.Equal(money + int.Parse(panel.moneyCounter.text), Module<SchoolModule>.Instance.money);
            Assert.False(missions.IsOpenedOrActivedMissionById(1));
        }
    }
}
