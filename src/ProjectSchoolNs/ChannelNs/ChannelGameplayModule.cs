/*
 * Decides at start whether the current player is a preorder buyer on the current distribution
 * channel, by looking for their player id in the configured per-channel id lists and keeping the
 * matching entry. After each archive load it unlocks that entry's furniture and student suits.
 * Until the configured mission has closed once, it also opens or reuses that mission and hooks its
 * close event. The closed state lives in PlayerPrefs rather than in the archive, so it holds for
 * every save on the device.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.ChannelNs
{
    [After(typeof(MissionModule))]
    public class ChannelGameplayModule : Module<ChannelGameplayModule>, IArchiveAfterLoadProcessModule
    {
        private ChannelGameplayModuleConfig channelGameplayModuleConfig;
        
        private ChannelPreOrderRewardConfig channelPreOrderRewardConfig;

        private bool isPreorderUser;

        public bool IsPreorderUser => isPreorderUser;

        public ChannelPreOrderReward PreOrderReward => channelPreOrderRewardConfig?.Reward;

        private const string preOrderRewardFlag = "ChannelPreOrderReward";
        
        /// <summary>
        /// Set only by the preorder mission's close event; once set, later archive loads no longer
        /// open the mission.
        /// </summary>
        private bool isPreorderRewardTaskTriggered = false;

        protected override void OnLoad()
        {
            base.OnLoad();

            channelGameplayModuleConfig = GetConfig<ChannelGameplayModuleConfig>();

            // A missing key falls back to "False", and a stored value that fails to parse leaves
            // the flag false.
            bool.TryParse(PlayerPrefs.GetString(preOrderRewardFlag,"False"), out isPreorderRewardTaskTriggered);
        } 
        
        protected override void OnStart()
        {
            base.OnStart();
            InitPreorderState();
        }

        private void InitPreorderState()
        {
            //是否当前包的预购用户
            isPreorderUser = false;

            // Without a player id no list can match, so the player stays a non-preorder user.
            string uId = Framework.DistributeChannel.Current.PlayerId;
            if (string.IsNullOrWhiteSpace(uId))
            {
                return;
            }

            var currChannelName = Framework.DistributeChannel.Current.Description.Name;

            //遍历所有平台 uid 列表
            foreach (var config in channelGameplayModuleConfig.ChannelPreOrderRewards)
            {
                if (config.ChannelName != currChannelName)
                {
                    continue;
                }

                //遍历当前平台 uid 列表配置
                if (config.UserIds is {Length: > 0})
                {
                    foreach (var useId in config.UserIds)
                    {
                        if (useId != uId)
                        {
                            continue;
                        }

                        // The break leaves only the inner id loop and the outer loop goes on, so a
                        // later entry for the same channel that also lists the id replaces this
                        // one.
                        channelPreOrderRewardConfig = config;
                        break;
                    }
                }
            }

            isPreorderUser = channelPreOrderRewardConfig != null;
        }

        public void OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            ProcessPreOrderRewards();
        }

        private void ProcessPreOrderRewards()
        {
            if (!isPreorderUser)
            {
                return;
            }

            // Runs on every archive load of a preorder user, whatever the mission flag says, so
            // each loaded save gets the unlocks.
            AddPreorderReward();

            // A MissionId of 0 means the entry only grants items and opens no mission.
            if (!isPreorderRewardTaskTriggered && channelPreOrderRewardConfig.MissionId != 0)
            {
                //发预购礼物
                if (!Module<MissionModule>.Instance.TryGetOpenedOrActiveMissionById(channelPreOrderRewardConfig.MissionId,out var mission))
                {
                    mission = Module<MissionModule>.Instance.OpenGraphMission(channelPreOrderRewardConfig.MissionId);
                }

                // The close hook is attached only for MissionGrph missions; for other types the
                // flag stays unset and the mission is looked up again on the next load.
                if (mission is MissionGrph grph)
                {
                    grph.OnMissionClose += OnPreOrderMissionClosed;
                }
            }
        }

        private void AddPreorderReward()
        {
            if (channelPreOrderRewardConfig.Reward.FurnitureIds is {Length :> 0} furnitureIds)
            {
                foreach (var id in furnitureIds)
                {
                    // Ids with no furniture template are skipped without notice.
                    if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var template))
                    {
                        Module<SchoolModule>.Instance.UnlockFurniture(template, true);
                    }
                }
            }
            if (channelPreOrderRewardConfig.Reward.StudentMaleSuitIds is {Length :> 0} studentMaleSuitIds)
            {
                foreach (var id in studentMaleSuitIds)
                {
                    // Male and female suit ids go through the same part-group lookup and unlock,
                    // and ids without a group are skipped.
                    if (CharacterPartSubModule.GetPartGroup(id, out var partGroup))
                    {
                        Module<ClothModule>.Instance.UnlockGroup(partGroup);
                    }
                }
            }
            if (channelPreOrderRewardConfig.Reward.StudentFemaleSuitIds is {Length :> 0} studentFemaleSuitIds)
            {
                foreach (var id in studentFemaleSuitIds)
                {
                    if (CharacterPartSubModule.GetPartGroup(id, out var partGroup))
                    {
                        Module<ClothModule>.Instance.UnlockGroup(partGroup);
                    }
                }
            }
        }

        private void OnPreOrderMissionClosed()
        {
            isPreorderRewardTaskTriggered = true;
            PlayerPrefs.SetString(preOrderRewardFlag, true.ToString());
        }
    }
}
