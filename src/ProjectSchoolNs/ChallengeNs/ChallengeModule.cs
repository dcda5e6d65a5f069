/*
 * Tracks the live challenges of a running game and pays their rewards. Challenge definitions come
 * from config in OnLoad. Live infos are built only after an archive finishes loading, either from
 * saved states or fresh for a new archive, and the module then subscribes to school level changes.
 * On each level change, completed challenges are paid, infos that no longer fit the level are shut
 * down, and newly valid ones are created in the freed slots. A completion event raises a red
 * point, shows a pop-up outside archive processing and forwards the info to listeners.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolScoreNs;
using ProjectSchoolNs.UINs;

using UnityEngine;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public struct ChallengeReward
    {
        public int Exp;
        public CurrencyPacket CurrencyPacket;

        /// <summary>
        /// Computed on each read from the current game start preset, so the factor in effect at
        /// payout time is the one applied.
        /// </summary>
        public CurrencyPacket FinalCurrencyPacket => CurrencyPacket * Module<GameModeModule>.Instance.GameStartParameter.Preset.LvFundFactor;
        
        /// <summary>
        /// Scales Exp and currency together; reward is a copy, so the caller's value is left
        /// unchanged.
        /// </summary>
        public static ChallengeReward operator *(ChallengeReward reward, int k)
        {
            reward.Exp *= k;
            reward.CurrencyPacket *= k;
            return reward;
        }
    }

    [After(typeof(MissionNs.MissionModule))]
    public class ChallengeModule : Module<ChallengeModule>, IArchiveableModule, IArchiveAfterLoadProcessModule
    {
        public List<ChallengeInfo> ChallengeInfos => challengeInfos;

        [Serializable]
        [ArchiveDataIdentity("Mission.Challenge")]
        private class ChallengeModuleArchiveData : ArchiveData
        {
            public List<ChallengeInfoState> ChallengeInfoStates = new();
        }

        private ChallengeConfig config;
        /// <summary>
        /// Config challenges keyed by id, filled in OnLoad; when two entries share an id, the later
        /// one wins.
        /// </summary>
        private Dictionary<long, ChallengeBase> challengeDict = new();
        /// <summary>
        /// Live infos in save order; during a level-up pass a slot can hold null until the
        /// compaction step fills or removes it.
        /// </summary>
        private List<ChallengeInfo> challengeInfos = new();
        /// <summary>
        /// Same infos keyed by id, rebuilt from challengeInfos at the end of each init pass.
        /// </summary>
        private Dictionary<long, ChallengeInfo> challengeInfoDict = new();

        public ChallengeConfig Config => config;

        public Action<ChallengeInfo> OnChallegeCompleted;

        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<ChallengeConfig>();
            foreach (var challenge in config.Challenges)
            {
                challengeDict[challenge.Id] = challenge;
            }
        }

        protected override void OnStop()
        {
            // Removes the handler that OnAfterLoadArchive added, so a stopped module no longer
            // reacts to level changes.
            Module<SchoolModule>.Instance.onLevelChange -= OnSchoolLevelChanged;
            base.OnStop();
        }

        protected override void OnUnload()
        {
            // Null slots are skipped because the level-up pass can leave them behind.
            for (int i = 0; i < challengeInfos.Count; i++)
            {
                var info = challengeInfos[i];
                info?.Shutdown();
            }

            challengeInfos.Clear();
            challengeDict.Clear();
            challengeInfoDict.Clear();
            
            base.OnUnload();
        }

        public bool TryGetChallengeInfo(long id, out ChallengeInfo challengeInfo)
        {
            return challengeInfoDict.TryGetValue(id, out challengeInfo);
        }
        
        private void OnSchoolLevelChanged(int count)
        {
            InitChallengeByLevelUp();
        }

        private void InitChallengeByLevelUp()
        {
            // Pooled list that collects the infos created in this pass; the scope returns it to
            // the pool when the method exits, including on an early return.
            using var _0 = CollectionPool.GetCollectionScope(out List<ChallengeInfo> newInfos);
            for (int i = 0; i < challengeInfos.Count; i++)
            {
                var info = challengeInfos[i];
                if (info == null) continue;
                var preLevel = Module<SchoolModule>.Instance.schoolLv;
                // Claims any completion pending on this info before it is re-levelled or dropped;
                // notifyChanged is passed as false.
                if (info.IsCompleted)
                {
                    ReceiveRewards(info, false);
                }

                var nextLevel = Module<SchoolModule>.Instance.schoolLv;
                // If paying the reward moved the school level, the pass stops immediately, without
                // adding new challenges or compacting the list.
                if (nextLevel != preLevel)
                {
                    return;
                }

                // An info that is invalid at the new level is shut down, its red points are
                // cleared, its slot is set to null and it is dropped from the lookup.
                if (!info.Challenge.IsValid(nextLevel))
                {
                    info.Shutdown();

                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "Challenge.Panel.{0}", info.Id);
                    challengeInfos[i] = default;
                    challengeInfoDict.Remove(info.Id);
                }
                else
                {
                    info.SetLevel(nextLevel);
                }
            }

            var currentLevel = Module<SchoolModule>.Instance.schoolLv;
            foreach (var challenge in config.Challenges)
            {
                // Only challenges with no live info that are valid at the current level are
                // created. A challenge just dropped as invalid is therefore not re-added in the
                // same pass.
                if (!challengeInfoDict.ContainsKey(challenge.Id) && challenge.IsValid(currentLevel))
                {
                    var info = SetupChallenge(challenge, new ChallengeInfoState()
                    {
                        Id = challenge.Id,
                        CompletedCount = 0,
                        Level = currentLevel,
                        CurrentValue = 0
                    });
                    newInfos.Add(info);
                }
            }
            {
                int newInfoIndex = 0;
                int i = 0;
                // Fills null slots with new infos in order and removes the leftover null slots.
                // Example: [A, null, B, null] with new [C] gives C at index 1, and index 3 is
                // removed, leaving [A, C, B].
                for (; i < challengeInfos.Count; i++)
                {
                    if (challengeInfos[i] == null)
                    {
                        if (newInfos.Count > newInfoIndex)
                        {
                            challengeInfos[i] = newInfos[newInfoIndex++];
                        }
                        else
                        {
                            challengeInfos.RemoveAt(i);
                            i--;
                        }
                    }
                }

                // New infos left over after every hole is filled are appended at the end.
                for (int j = newInfoIndex; j < newInfos.Count; j++)
                {
                    challengeInfos.Add(newInfos[j]);
                }
                challengeInfoDict.Clear();
                foreach (var info in challengeInfos)
                {
                    challengeInfoDict[info.Id] = info;
                }
            }
        }

        private void InitChallenge(IList<ChallengeInfoState> challengeInfoStates)
        {
            using var _0 = CollectionPool.GetCollectionScope(out Dictionary<long, ChallengeInfoState> challengeInfoStateDict);
            // Indexes the saved states by id, so a later duplicate id overrides an earlier one in
            // this lookup.
            foreach (var challengeState in challengeInfoStates)
            {
                challengeInfoStateDict[challengeState.Id] = challengeState;
            }
            
            for (int i = 0; i < challengeInfoStates.Count; i++)
            {
                var challengeState = challengeInfoStates[i];
                // A saved state whose challenge is no longer in config is dropped. Saved states
                // are restored without an IsValid level check.
                if (challengeDict.TryGetValue(challengeState.Id, out var challenge))
                {
                    var info = SetupChallenge(challenge, challengeState);
                    challengeInfos.Add(info);
                }
            }

            var currentLevel = Module<SchoolModule>.Instance.schoolLv;
            foreach (var challenge in config.Challenges)
            {
                // Any config challenge with no saved state that is valid at the current level
                // starts fresh with zero count, zero value and the current level.
                if (!challengeInfoStateDict.ContainsKey(challenge.Id) && challenge.IsValid(currentLevel))
                {
                    var info = SetupChallenge(challenge, new ChallengeInfoState()
                    {
                        Id = challenge.Id,
                        CompletedCount = 0,
                        Level = currentLevel,
                        CurrentValue = 0
                    });
                    challengeInfos.Add(info);
                }
            }
            challengeInfoDict.Clear();
            foreach (var info in challengeInfos)
            {
                challengeInfoDict[info.Id] = info;
            }
        }

        private ChallengeInfo SetupChallenge(ChallengeBase challenge, ChallengeInfoState challengeInfoState)
        {
            // The state is loaded and the completion handler attached before Setup runs, so
            // anything Setup triggers already sees the restored state and reaches
            // OnChallengeCompleted.
            var info = challenge.CreateInfo();
            info.LoadState(challengeInfoState);
            info.OnChallengeCompleted += OnChallengeCompleted;
            info.Setup();
            return info;
        }

        public void ReceiveRewards(long challengeId)
        {
            if (challengeInfoDict.TryGetValue(challengeId, out var challengeInfo))
            {
                ReceiveRewards(challengeInfo);
            }
        }

        public void ReceiveRewards(ChallengeInfo challengeInfo, bool notifyChanged = true)
        {
            // Does nothing for a null info or when there is no completion to claim.
            if (challengeInfo == null) return;
            var completedCount = challengeInfo.CompletedCount;
            if (completedCount <= 0) return;

            var preLevel = Module<SchoolModule>.Instance.schoolLv;

            // The reward is copied before ResetCompletedState, because some infos derive Reward
            // from state that the reset clears.
            var reward = challengeInfo.Reward;
            challengeInfo.ResetCompletedState();
            if (!reward.FinalCurrencyPacket.IsEmpty())
            {
                // Each payout is multiplied by the completion count; for example, Exp 50 with 3
                // completions adds 150 to the school score.
                Module<SchoolModule>.Instance.ModifyCurrency(reward.FinalCurrencyPacket * completedCount, MoneyUseType.other);
            }

            if (reward.Exp != 0)
            {
                Module<SchoolScoreModule>.Instance.ModifyScore("挑战", reward.Exp * completedCount);
            }

            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "Challenge.Panel.{0}", challengeInfo.Id);

            var nextLevel = Module<SchoolModule>.Instance.schoolLv;
            if (preLevel != nextLevel)
            {
                return;
            }
        }

        private void OnChallengeCompleted(ChallengeInfo info)
        {
            // The red point is always added, while the pop-up is skipped during archive processing
            // so that restoring completed challenges shows no messages.
            RedPointHelper.AddRedPointPrompt(Singleton<RedPointManager>.Instance, "Challenge.Panel.{0}", info.Id);
            if (!Singleton<GameLoadingManager>.Instance.IsProcessArchive)
            {
                var message = ObjectTable.GetUIDataInstanceComponment<ChallengeCompleteBox>("ChallengeComplete", UILayer.TopUI, null);
                message.SetData(Framework.I18nMgr.GetText("挑战完成", null), $"<color=#DC5A5A>{info.Name}</color> " + Framework.I18nMgr.GetText("已达成", "已达成"), info.Icon);
                message.transform.SetParent(Singleton<UIManager>.Instance.DynamicUIRoot.ChallengeMessageRoot);
            }
            OnChallegeCompleted?.Invoke(info);
        }

        /// <summary>
        /// Intentionally empty; saved states are read in OnAfterLoadArchive instead.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<ChallengeModuleArchiveData>();
            // Replaces the stored list with one state per live info, in list order.
            archiveData.ChallengeInfoStates.Clear();
            foreach (var info in challengeInfos)
            {
                archiveData.ChallengeInfoStates.Add(info.SaveState());
            }
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            // A new archive starts from an empty state list, so every config challenge valid at
            // the current level is created fresh.
            if (!archiveContext.IsNewArchive)
            {
                var archiveData = archiveContext.GetData<ChallengeModuleArchiveData>();
                InitChallenge(archiveData.ChallengeInfoStates);
            }
            else
            {
                InitChallenge(Array.Empty<ChallengeInfoState>());
            }
            
            // The level-change handler is attached only after the infos exist, so a level change
            // never runs against an empty list.
            Module<SchoolModule>.Instance.onLevelChange += OnSchoolLevelChanged;
        }
    }
}
