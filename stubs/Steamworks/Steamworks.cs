// Stand-in for Steamworks.NET (namespace Steamworks): no Steam client runs here, so there is no Steam Deck and no overlay to open.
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

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;
    }

    public static class SteamFriends
    {
        // Without a Steam client there is no overlay: the request is logged and dropped.
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            Debug.LogWarning("Steam is not running: store overlay for app " + nAppID.m_AppId + " not opened.");
        }
    }
}
