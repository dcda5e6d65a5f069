/*
 * Checks three framework services end to end: saving a module's values into an archive folder and
 * reading them back through a second manager, delivering dispatched game events to registered
 * handlers, and finding a config by type once the config manager has started. Run drives each
 * coroutine-style initialiser or loader to completion synchronously, so every assert reads
 * finished results.
 */
using System;
using System.Collections;
using System.IO;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.EventNs;
using FrameworkNs.FileSystemNs;
using ProjectSchoolNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.FrameworkExNs;
using Xunit;

namespace ProjectSchool.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Steps the enumerator to its end, depth first. Each yielded enumerator is run fully
        /// before the outer one resumes. Any other yielded value, such as null, casts to null, so
        /// the recursive call returns at once.
        /// </summary>
        private static void Run(IEnumerator routine)
        {
            while (routine != null && routine.MoveNext())
            {
                Run(routine.Current as IEnumerator);
            }
        }

        private static ArchiveManager NewArchiveManager(string folder)
        {
            var manager = new ArchiveManager();
            // The manager reads and writes the given folder on disk, so two managers built on the
            // same path see the same saves.
            Run(manager.InitAsync(1, new FileArchiveDataRW(new FileAccessorForPath(folder)), null));
            return manager;
        }

        [Fact]
        public void SavedModuleDataIsReadBackFromTheSaveFolder()
        {
            // A fresh folder per run keeps saves from earlier runs out of the latest-archive
            // lookup below.
            var folder = Path.Combine(Path.GetTempPath(), "ps-saves-" + Guid.NewGuid().ToString("N"));
            var manager = NewArchiveManager(folder);
            var archive = manager.CreateNewArchive("Test school");
            IArchiveableModule saved = new GlobalVariableModule();
            // The module is loaded against the archive before the value is set and saved after it.
            // The new module at the end can then only see 250 if the value went through the
            // archive.
            saved.OnLoadArchive(new ArchiveContext(archive));
            ((GlobalVariableModule)saved).SVC.SetValue("gold", 250);
            saved.OnSaveArchive(new ArchiveContext(archive));
            manager.SaveArchive(archive);

            // This second manager starts with nothing in memory, so only what the first one wrote
            // to the folder can satisfy the asserts.
            var reader = NewArchiveManager(folder);
            var info = reader.GetLaststArchiveInfo();
            Assert.Equal("Test school", info.DisplayName);
            reader.SetArchiveInfoToBeLoaded(info);
            Run(reader.LoadArchiveAsync());
            Assert.True(reader.IsLoadedArchive);
            IArchiveableModule loaded = new GlobalVariableModule();
            loaded.OnLoadArchive(new ArchiveContext(reader.CurArchive));
            Assert.Equal(250, ((GlobalVariableModule)loaded).SVC.GetValue("gold", 0));
        }

        private class Listener : IEventListener
        {
        }

        [Fact]
        public void DispatchedEventReachesItsListenersUntilUnregistered()
        {
            var listener = new Listener();
            string received = null;
            var entered = 0;
            Action<string> onSaved = s => received = s;
            Action onEntered = () => entered++;
            listener.Register(GameLogicEvent.OnSavedGame, onSaved);
            listener.Register(GameLogicEvent.OnEnterMainMenu, onEntered);
            IEventSender sender = GameManagerV2.Instance;
            sender.Dispatch(GameLogicEvent.OnSavedGame, "slot 1");
            // OnBeforeEnterMainMenu must not reach the OnEnterMainMenu handler, so entered stays 0
            // until that exact event is sent.
            sender.Dispatch(GameLogicEvent.OnBeforeEnterMainMenu);
            Assert.Equal("slot 1", received);
            Assert.Equal(0, entered);
            listener.Unregister(GameLogicEvent.OnSavedGame, onSaved);
            // With onSaved unregistered, "slot 2" leaves received at "slot 1", while the handler
            // still registered fires once.
            sender.Dispatch(GameLogicEvent.OnSavedGame, "slot 2");
            sender.Dispatch(GameLogicEvent.OnEnterMainMenu);
            Assert.Equal("slot 1", received);
            Assert.Equal(1, entered);
            // The sender is a shared singleton, so the remaining handler is removed as well.
            listener.Unregister(GameLogicEvent.OnEnterMainMenu, onEntered);
        }

        [Fact]
        public void ConfigLoadedFromResourcesIsFoundByType()
        {
            // The container is built with ConfigLoader as the single IConfigLoader before the
            // config manager is initialised.
            Framework.InitServiceContainer(builder =>
                builder.Register<ConfigLoader>().AsSingleton().AsService<IConfigLoader>());
            Run(Framework.ConfigMgr.InitAsync());
            var config = Framework.ConfigMgr.GetConfig<GameDifficultyConfig>();
            Assert.NotNull(config);
            var normal = config.GetDifficultyPreset(GameDifficultyType.Normal);
            Assert.Equal(GameDifficultyType.Normal, normal.GameDifficulty);
            Assert.Equal(1f, normal.ExamDifficulty);
            // A difficulty value that no preset carries gives null rather than throwing.
            Assert.Null(config.GetDifficultyPreset((GameDifficultyType)9));
        }
    }
}
