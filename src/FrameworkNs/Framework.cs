using System;
using System.Collections.Generic;
using FrameworkNs.ArchiveNs;
using FrameworkNs.AssetNs;
using FrameworkNs.ChannelNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.FileSystemNs;
using FrameworkNs.IoC;
using FrameworkNs.ModuleNs;
using FrameworkNs.PoolNs;
using FrameworkNs.SettingNs;

namespace FrameworkNs
{
    /// <summary>
    /// The entry to the framework's managers. The start-up first registers the services in the
    /// container (InitServiceContainer), then builds the managers (Init), which resolve their
    /// services from it, then initializes them one by one. A manager read before Init is built
    /// on first use.
    /// </summary>
    public static class Framework
    {
        private static ServiceContainer serviceContainer;
        public static ServiceContainer ServiceContainer => serviceContainer ??= new ServiceContainerBuilder().Build();

        private static DistributeChannelManager distributeChannel;
        public static DistributeChannelManager DistributeChannel => distributeChannel ??= new DistributeChannelManager();
        private static ConfigManager configMgr;
        public static ConfigManager ConfigMgr => configMgr ??= new ConfigManager();
        private static FileManager fileManager;
        public static FileManager FileManager => fileManager ??= new FileManager();
        private static ArchiveManager archiveMgr;
        public static ArchiveManager ArchiveMgr => archiveMgr ??= new ArchiveManager();
        private static I18nManager i18nMgr;
        public static I18nManager I18nMgr => i18nMgr ??= new I18nManager();
        private static ModuleManager moduleMgr;
        public static ModuleManager ModuleMgr => moduleMgr ??= new ModuleManager();
        private static AssetManager assetMgr;
        public static AssetManager AssetMgr => assetMgr ??= new AssetManager();
        private static SettingManager settingMgr;
        public static SettingManager SettingMgr => settingMgr ??= new SettingManager();
        private static CollectionPoolManager poolMgr;
        public static CollectionPoolManager PoolMgr => poolMgr ??= new CollectionPoolManager();

        public static void InitServiceContainer(Action<ServiceContainerBuilder> build)
        {
            var builder = new ServiceContainerBuilder();
            build?.Invoke(builder);
            serviceContainer = builder.Build();
        }

        /// <summary>
        /// Builds the managers and the object that updates the modules each frame.
        /// </summary>
        public static void Init()
        {
            distributeChannel = new DistributeChannelManager();
            configMgr = new ConfigManager();
            fileManager = new FileManager();
            archiveMgr = new ArchiveManager();
            i18nMgr = new I18nManager();
            moduleMgr = new ModuleManager();
            assetMgr = new AssetManager();
            settingMgr = new SettingManager();
            _ = FrameworkBehaviour.Instance;
        }

        /// <summary>
        /// The registered services and what they answer for, one per line.
        /// </summary>
        public static string GetDependency()
        {
            return ServiceContainer.GetDependency();
        }

        /// <summary>
        /// Gives a pooled collection back to CollectionPool.
        /// </summary>
        public static void Recycle<T>(this T collection) where T : class, new()
        {
            CollectionPool.Recycle(collection);
        }

        /// <summary>
        /// A pooled set holding the items; give it back with Recycle.
        /// </summary>
        public static HashSet<T> ToPoolHashSet<T>(this IEnumerable<T> source)
        {
            var set = CollectionPool.GetHashSet<T>();
            set.UnionWith(source);
            return set;
        }

        /// <summary>
        /// A pooled set holding the items, given back when the scope is disposed.
        /// </summary>
        public static CollectionPool.HashSetScope<T> ToPoolHashSet<T>(this IEnumerable<T> source, out HashSet<T> set)
        {
            var scope = CollectionPool.GetHashSetScope(out set);
            set.UnionWith(source);
            return scope;
        }
    }
}
