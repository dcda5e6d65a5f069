// Stand-in for Steamworks.NET (namespace Steamworks): a client that starts signed in to no account (id 0), owns no DLC, is no
// Steam Deck and has no overlay or gamepad keyboard; achievements and statistics are kept in memory for the session.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;
    }

    public enum EOverlayToStoreFlag
    {
        k_EOverlayToStoreFlag_None,
        k_EOverlayToStoreFlag_AddToCartAndShow = 2,
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamAPI
    {
        /// <summary>
        /// This always returns true, whereas the real Init returns false when no Steam client is
        /// running.
        /// </summary>
        public static bool Init() => true;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID();
    }

    public static class SteamApps
    {
        public static int GetDLCCount() => 0;
        public static bool BGetDLCDataByIndex(int iDLC, out AppId_t pAppID, out bool pbAvailable, out string pchName, int cchNameBufferSize) { pAppID = default; pbAvailable = false; pchName = ""; return false; }
    }

    public static class SteamUserStats
    {
        static readonly HashSet<string> s_Achieved = new HashSet<string>();
        static readonly Dictionary<string, int> s_Stats = new Dictionary<string, int>();

        /// <summary>
        /// Every name counts as defined here, so these calls return true for any name; the real
        /// calls return false for an unknown achievement or stat.
        /// </summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = s_Achieved.Contains(pchName); return true; }
        public static bool SetAchievement(string pchName) => s_Achieved.Add(pchName) || true;
        public static bool ClearAchievement(string pchName) => s_Achieved.Remove(pchName) || true;
        public static bool GetStat(string pchName, out int pData) => s_Stats.TryGetValue(pchName, out pData) || true;
        public static bool SetStat(string pchName, int nData) { s_Stats[pchName] = nData; return true; }
        public static bool ResetAllStats(bool bAchievementsToo) { s_Stats.Clear(); if (bAchievementsToo) s_Achieved.Clear(); return true; }
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;
        public static AppId_t GetAppID() => new AppId_t();
        public static bool ShowGamepadTextInput(bool password, bool multiLine, string pchDescription, uint unCharMax, string pchExistingText) => false;
    }

    public static class SteamFriends
    {
        // Without a Steam client there is no overlay: the request is logged and dropped.
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            Debug.LogWarning("Steam is not running: store overlay for app " + nAppID.m_AppId + " not opened.");
        }

        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default)
        {
            Debug.LogWarning("Steam is not running: overlay web page " + pchURL + " not opened.");
        }
    }
}
