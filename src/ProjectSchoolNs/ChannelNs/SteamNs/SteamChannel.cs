/*
 * Connects the game to Steam for the player id, achievements, statistics and DLC. InitAsync runs
 * SteamAPI.Init once and records the outcome in IsSetup, which also decides IsSupported and
 * PlayerId. The achievement, statistics and DLC functions are this same object. Lookups hand back
 * small elements that hold only a name and call Steam on every read or write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrameworkNs.ChannelNs;
using FrameworkNs.ChannelNs.AchievementNs;
using FrameworkNs.ChannelNs.DLCNs;
using FrameworkNs.ChannelNs.StatisticsNs;
using Steamworks;

namespace ProjectSchoolNs.ChannelNs.SteamNs
{
    /// <summary>
    /// The Steam channel: set up when the Steam API starts; the player, achievements, statistics and DLC come from Steam.
    /// </summary>
    public class SteamChannel : IChannel, IAchievementChannelFunction, IStatisticsChannelFunction, IDLCChannelFunction
    {
        private class AchievementElement : IAchievementElement
        {
            public string Name;

            public bool IsAchieved
            {
                // Reads false when Steam does not know the achievement, as well as when it is not
                // achieved yet.
                get => SteamUserStats.GetAchievement(Name, out var achieved) && achieved;
                // Setting true unlocks the achievement and setting false clears it. Steam's return
                // value is discarded.
                set => _ = value ? SteamUserStats.SetAchievement(Name) : SteamUserStats.ClearAchievement(Name);
            }
        }

        private class StatisticsElement : IStatisticsElement
        {
            public string Name;

            public int IntValue
            {
                // Reads 0 when the stat cannot be read.
                get => SteamUserStats.GetStat(Name, out var value) ? value : 0;
                set => SteamUserStats.SetStat(Name, value);
            }
        }

        public bool IsSupported => IsSetup;

        public ChannelDescription Description { get; } = new ChannelDescription("Steam");

        public bool IsSetup { get; private set; }

        /// <summary>
        /// Empty until InitAsync has succeeded.
        /// </summary>
        public string PlayerId => IsSetup ? SteamUser.GetSteamID().ToString() : string.Empty;

        public IAchievementChannelFunction Achievement => this;

        public IStatisticsChannelFunction Statistics => this;

        public IDLCChannelFunction DLC => this;

        public IEnumerator InitAsync()
        {
            IsSetup = SteamAPI.Init();
            // Init runs synchronously, so the coroutine ends at once.
            yield break;
        }

        public void ShowGamepadTextInput(string text, bool isPassword, bool isMultiLine, string description, uint maxLength, Action<string> onSubmitted)
        {
            SteamUtils.ShowGamepadTextInput(isPassword, isMultiLine, description, maxLength, text);
        }

        public void HideGamepadTextInput()
        {
        }

        public bool TryGetAchievement(string achievementName, out IAchievementElement element)
        {
            // The element is handed out whatever the lookup returns. The return value tells
            // whether Steam knows the name.
            element = new AchievementElement { Name = achievementName };
            return SteamUserStats.GetAchievement(achievementName, out _);
        }

        public bool TryGetStatistics(string statisticsName, ref IStatisticsElement element)
        {
            element = new StatisticsElement { Name = statisticsName };
            return SteamUserStats.GetStat(statisticsName, out _);
        }

        public void ResetAllStats()
        {
            // Passing true resets achievements as well as stats.
            SteamUserStats.ResetAllStats(true);
        }

        public void GetAllDlc(ICollection<ulong> dlcIds, bool forceIgnoreOwningCheck)
        {
            for (int i = 0; i < SteamApps.GetDLCCount(); i++)
            {
                // Example: with forceIgnoreOwningCheck false, only DLC marked available are added.
                // With true, every index Steam returns data for is added.
                if (SteamApps.BGetDLCDataByIndex(i, out var appId, out var available, out _, 128) && (available || forceIgnoreOwningCheck))
                {
                    dlcIds.Add(appId.m_AppId);
                }
            }
        }
    }
}
