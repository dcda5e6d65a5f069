/*
 * Works out which DLCs the player owns on the current channel. The channel reports its valid
 * channel-side ids, and each DLC path entry is mapped to its id for this channel's name. The DLC
 * configs whose ids appear in both sets are loaded and keyed by DLCId. Unlocking and relocking
 * walk this owned set, and RefreshAllDlc rebuilds it from empty each time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ChannelNs.DLCNs;
using FrameworkNs.ManagerNs;

namespace ProjectSchoolNs.DLCNs
{
    public class DLCManager : Singleton<DLCManager>, IManager
    {
        public DLCConfigCollectionConfig Config => config;

        public Dictionary<long, DLCConfig> OwnedDlcConfig => ownedDlcConfig;

        private IDLCChannelFunction function;
        private readonly HashSet<ulong> channelDlcIds = new();
        private readonly Dictionary<ulong, DLCPathConfig> channelDLCConfigDict = new();
        private readonly Dictionary<long, DLCConfig> ownedDlcConfig = new();

        private DLCConfigCollectionConfig config;

        private void Init()
        {
            config = Framework.ConfigMgr.GetConfig<DLCConfigCollectionConfig>();
            function = Framework.DistributeChannel.Current.DLC;
            RefreshAllDlc();
        }

        public bool IsHaveDlc(long dlcId)
        {
            return ownedDlcConfig.ContainsKey(dlcId);
        }

        public IEnumerable<DLCConfig> GetAllDlcConfigs()
        {
            // Lazy: each config asset loads only when the caller advances the sequence, and paths
            // whose load yields nothing are skipped.
            foreach (var pathInfo in config.configMapper)
            {
                var dlcConfig = Framework.AssetMgr.LoadAsset<DLCConfig>(pathInfo.configPath);
                if (dlcConfig)
                {
                    yield return dlcConfig;
                }
            }
        }

        public void RefreshAllDlc()
        {
            channelDlcIds.Clear();
            channelDLCConfigDict.Clear();
            ownedDlcConfig.Clear();
            GetAllValidDlc(channelDlcIds);
            var channelName = Framework.DistributeChannel.Current.Description.Name;
            foreach (var pathInfo in config.configMapper)
            {
                // Entries with no channel list are left out, so such a DLC never counts as owned.
                if (pathInfo.chaneel is { Length: > 0 } chaneel)
                {
                    var id = 0ul;
                    // Only the first entry naming the current channel is used, and an id of 0
                    // counts as no mapping.
                    foreach (var channelIdInfo in pathInfo.chaneel)
                    {
                        if (channelIdInfo.channelName != channelName)
                        {
                            continue;
                        }

                        id = channelIdInfo.id;
                        break;
                    }

                    if (id != 0)
                    {
                        // If two path entries share a channel id, the later one replaces the
                        // earlier.
                        channelDLCConfigDict[id] = pathInfo;
                    }
                }
            }

            // Ids the channel reports that no path entry maps to are ignored.
            foreach (var validDlc in channelDlcIds)
            {
                if (!channelDLCConfigDict.TryGetValue(validDlc, out var dlcPathConfig))
                {
                    continue;
                }

                var dlcConfig = Framework.AssetMgr.LoadAsset<DLCConfig>(dlcPathConfig.configPath);
                if (dlcConfig)
                {
                    ownedDlcConfig[dlcConfig.DLCId] = dlcConfig;
                }
            }
        }

        public void GetAllValidDlc(ICollection<ulong> dlcIds)
        {
            var forceIgnoreOwningCheck = false;
            if (function.IsSupported)
            {
                // When the channel does not support DLC the collection is left untouched, which
                // after the clears in RefreshAllDlc means nothing is owned.
                function.GetAllDlc(dlcIds, forceIgnoreOwningCheck);
            }
        }


        public void UnlockDlcContent(bool redPoint)
        {
            foreach (var (_, dlcConfig) in ownedDlcConfig)
            {
                dlcConfig.UnlockDLC(redPoint);
            }
        }

        public void RelockDlcContent()
        {
            var allDlcConfigs = GetAllDlcConfigs();
            foreach (var dlcConfig in allDlcConfigs)
            {
                // Every configured DLC outside the owned set is relocked, and each asset is loaded
                // to check it.
                if (!ownedDlcConfig.ContainsKey(dlcConfig.DLCId))
                {
                    dlcConfig.RelockDLC();
                }
            }
        }

        public DLCVersion[] GetActiveDLCVersions()
            => ownedDlcConfig.Values.Select(t => new DLCVersion
               {
                   Id = t.DLCId, Version = t.Version
               })
                             .ToArray();

        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        void IManager.Dispose()
        {
        }
    }
}
