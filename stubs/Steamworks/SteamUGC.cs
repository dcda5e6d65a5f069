// Stand-in for Steamworks.NET's workshop API (SteamUGC, its handles, call results and the overlay's web page): no Steam server
// behind it. Items created and updated are kept in memory for the session, as achievements are; a call's result is known when
// it is made, so a CallResult is answered as soon as it is set. The client is signed in to no account: it subscribes to nothing.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
        public override string ToString() => m_PublishedFileId.ToString();
    }

    public struct UGCUpdateHandle_t
    {
        public ulong m_UGCUpdateHandle;
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultInvalidParam = 8,
        k_EResultFileNotFound = 9,
        k_EResultAccessDenied = 15,
        k_EResultLimitExceeded = 25,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
    }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic = 0,
        k_ERemoteStoragePublishedFileVisibilityFriendsOnly = 1,
        k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
        k_ERemoteStoragePublishedFileVisibilityUnlisted = 3,
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        APIDispatchDelegate m_Func;

        public CallResult(APIDispatchDelegate func = null) { m_Func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

        /// <summary>
        /// Unlike Steamworks.NET, where the handler runs later from SteamAPI.RunCallbacks, here it
        /// runs synchronously inside Set. A call id with no stored result, or one whose result was
        /// already taken, gives a default T with bIOFailure true.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) m_Func = func;
            var result = SteamUGC.TakeResult(hAPICall);
            m_Func?.Invoke(result is T t ? t : default, !(result is T));
        }
    }

    /// <summary>A workshop item of the session.</summary>
    public sealed class WorkshopItem
    {
        public ulong Id;
        public string Title;
        public string Description;
        public ERemoteStoragePublishedFileVisibility Visibility;
        public string ContentFolder;
        public string PreviewFile;
        public readonly List<string> ChangeNotes = new List<string>();
    }

    public static class SteamUGC
    {
        sealed class Update
        {
            public ulong Item;
            public string Title, Description, ContentFolder, PreviewFile;
            public ERemoteStoragePublishedFileVisibility? Visibility;
        }

        const long MaxPreviewBytes = 1024 * 1024;
        static readonly Dictionary<ulong, WorkshopItem> s_Items = new Dictionary<ulong, WorkshopItem>();
        static readonly Dictionary<ulong, Update> s_Updates = new Dictionary<ulong, Update>();
        static readonly Dictionary<ulong, object> s_Results = new Dictionary<ulong, object>();
        static ulong s_NextId = 1;

        /// <summary>The items created in this session, by id.</summary>
        public static IReadOnlyDictionary<ulong, WorkshopItem> Items => s_Items;

        internal static object TakeResult(SteamAPICall_t call)
        {
            if (s_Results.Remove(call.m_SteamAPICall, out var r)) return r;
            return null;
        }

        static SteamAPICall_t Answer(object result)
        {
            var call = new SteamAPICall_t { m_SteamAPICall = s_NextId++ };
            s_Results[call.m_SteamAPICall] = result;
            return call;
        }

        /// <summary>
        /// Both arguments are ignored and no server is asked. The item exists, private, as soon as
        /// this returns, and the result is always OK with no legal agreement to accept.
        /// </summary>
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            var item = new WorkshopItem { Id = s_NextId++, Visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate };
            s_Items[item.Id] = item;
            return Answer(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(item.Id) });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            var handle = new UGCUpdateHandle_t { m_UGCUpdateHandle = s_NextId++ };
            s_Updates[handle.m_UGCUpdateHandle] = new Update { Item = nPublishedFileID.m_PublishedFileId };
            return handle;
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => Edit(handle, u => u.Title = pchTitle);
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => Edit(handle, u => u.Description = pchDescription);
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => Edit(handle, u => u.Visibility = eVisibility);
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => Edit(handle, u => u.ContentFolder = pszContentFolder);
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => Edit(handle, u => u.PreviewFile = pszPreviewFile);

        static bool Edit(UGCUpdateHandle_t handle, Action<Update> edit)
        {
            if (!s_Updates.TryGetValue(handle.m_UGCUpdateHandle, out var u)) return false;
            edit(u);
            return true;
        }

        /// <summary>Applies the update to the session's item: an unknown item is not the user's, a missing content folder or
        /// preview file is not found, a preview over 1 MB exceeds the limit.</summary>
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            // Nothing is uploaded and no progress is reported. The checks and the copy into the
            // item all happen here, before the caller reads the call's result.
            if (!s_Updates.Remove(handle.m_UGCUpdateHandle, out var u)) return Answer(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultInvalidParam });
            var result = new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(u.Item) };
            if (!s_Items.TryGetValue(u.Item, out var item)) result.m_eResult = EResult.k_EResultAccessDenied;
            else if (u.ContentFolder != null && !Directory.Exists(u.ContentFolder) || u.PreviewFile != null && !File.Exists(u.PreviewFile)) result.m_eResult = EResult.k_EResultFileNotFound;
            else if (u.PreviewFile != null && new FileInfo(u.PreviewFile).Length > MaxPreviewBytes) result.m_eResult = EResult.k_EResultLimitExceeded;
            else
            {
                item.Title = u.Title ?? item.Title;
                item.Description = u.Description ?? item.Description;
                item.Visibility = u.Visibility ?? item.Visibility;
                item.ContentFolder = u.ContentFolder ?? item.ContentFolder;
                item.PreviewFile = u.PreviewFile ?? item.PreviewFile;
                item.ChangeNotes.Add(pchChangeNote);
            }
            return Answer(result);
        }

        // No account, so no subscribed item is installed.
        public static uint GetNumSubscribedItems() => 0;

        /// <summary>
        /// This fills nothing in pvecPublishedFileID and always returns 0, whereas the real call
        /// copies the subscribed item ids.
        /// </summary>
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => 0;

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0; punTimeStamp = 0; pchFolder = null;
            return false;
        }
    }

    public enum EActivateGameOverlayToWebPageMode
    {
        k_EActivateGameOverlayToWebPageMode_Default = 0,
    }
}
