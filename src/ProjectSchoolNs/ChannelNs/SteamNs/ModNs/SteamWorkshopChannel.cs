/*
 * Serves Steam Workshop items as mods and uploads local mods as Workshop items. RefreshMods
 * rebuilds the list from the user's subscribed items. It keeps each item whose install folder
 * holds the mod metadata file and wraps it in WorkshopMod, which loads that folder through
 * LocalMod. Uploading runs UpdateModData, then SubmitItem. The Workshop item id is kept in the
 * mod's metadata under this channel's id, so the first upload creates an item and later uploads
 * update it. Steam answers asynchronously through CallResult callbacks, which report back through
 * onSucceed or onFailed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FrameworkNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using Steamworks;
using UnityEngine;

namespace ProjectSchoolNs.ChannelNs.SteamNs.ModNs
{
    /// <summary>
    /// 创意工坊渠道（渠道 2）：已订阅的物品从其安装目录读作模组；上传时创建物品（首次）并提交内容、预览图、标题、描述、可见性和更新说明
    /// </summary>
    public class SteamWorkshopChannel : IChannel, ICanUploadChannel
    {
        public const byte SteamChannelId = 2;

        private const string ItemUrl = "https://steamcommunity.com/sharedfiles/filedetails/?id=";

        /// <summary>
        /// A subscribed item: the mod files in its install folder, located in this channel by the item's id.
        /// </summary>
        private class WorkshopMod : IMod
        {
            /// <summary>
            /// Holds the loaded files. Metadata, icon and tags are forwarded from it, while the
            /// location comes from the Workshop item id.
            /// </summary>
            private readonly LocalMod content = new LocalMod();
            private readonly ulong fileId;

            public WorkshopMod(ulong fileId, string folder)
            {
                this.fileId = fileId;
                content.Load(folder);
                // The asset holder is given this channel's Location, which carries the item id,
                // together with the install folder.
                AssetHolder = new LocalModAssetHolder(Location, folder);
            }

            /// <summary>
            /// Built on each read from the channel id and the item's file id.
            /// </summary>
            public ModLocation Location => new ModLocation(SteamChannelId, fileId);

            public IModMetadata Metadata => content.Metadata;

            public Sprite Icon => content.Icon;

            public IModAssetHolder AssetHolder { get; private set; }

            public void GetTags(List<string> tags) => content.GetTags(tags);

            public void Reload()
            {
                content.Reload();
                // A new holder replaces the old one, built on the folder that the reloaded content
                // reports.
                AssetHolder = new LocalModAssetHolder(Location, content.Folder);
            }
        }

        private readonly List<IMod> mods = new List<IMod>();

        public byte ChannelId => SteamChannelId;

        public IReadOnlyCollection<IMod> Mods => mods;

        public void Init()
        {
            mods.Clear();
        }

        public void RefreshMods()
        {
            mods.Clear();
            // The array is sized to the subscribed count read just before. count is how many
            // entries GetSubscribedItems filled, and the loop uses it rather than the array
            // length.
            var ids = new PublishedFileId_t[SteamUGC.GetNumSubscribedItems()];
            var count = SteamUGC.GetSubscribedItems(ids, (uint)ids.Length);
            for (int i = 0; i < count; i++)
            {
                // Items with no install info, and folders without the metadata file, are skipped
                // rather than added.
                if (SteamUGC.GetItemInstallInfo(ids[i], out _, out var folder, 1024, out _) && File.Exists(Path.Combine(folder, LocalMod.MetadataFileName)))
                {
                    mods.Add(new WorkshopMod(ids[i].m_PublishedFileId, folder));
                }
            }
        }

        public void ReloadMod(IMod mod)
        {
            // Chooses the reload by concrete type. Any other IMod implementation is left as it is.
            if (mod is LocalMod localMod)
            {
                localMod.Reload();
            }
            else if (mod is WorkshopMod workshopMod)
            {
                workshopMod.Reload();
            }
        }

        /// <summary>
        /// A mod uploaded before updates its item; otherwise an item is created first and its id kept in the mod's metadata.
        /// </summary>
        public void UpdateModData(LocalMod mod, string changeNote, Action onSucceed, Action<ModUpdateErrorReason> onFailed)
        {
            // Fails before any Steam call when the folder is gone, since that folder is the
            // content that gets uploaded.
            if (!Directory.Exists(mod.Folder))
            {
                onFailed?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.FileNotExist, "Mod folder not found: " + mod.Folder));
                return;
            }
            // Example: a stored id "12345" for this channel parses to 12345 and goes straight to
            // SubmitItem. A missing or non-numeric id falls through to creating a new item.
            if (mod.GenericMetadata.TryGetChannelId(SteamChannelId, out var modId) && ulong.TryParse(modId, out var fileId))
            {
                SubmitItem(mod, new PublishedFileId_t(fileId), changeNote, onSucceed, onFailed);
                return;
            }
            // Creates a community item under this game's app id. The callback runs later, when
            // Steam answers.
            CallResult<CreateItemResult_t>.Create().Set(SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity), (result, ioFailure) =>
            {
                if (ioFailure || result.m_eResult != EResult.k_EResultOK)
                {
                    onFailed?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.Other, "Create item failed: " + result.m_eResult));
                    return;
                }
                // The new id is saved to the metadata before the submit, so a later upload updates
                // this item even if this submit fails.
                mod.GenericMetadata.ChannelIds.Add(new ModChannelId(SteamChannelId, result.m_nPublishedFileId.ToString()));
                mod.Save();
                SubmitItem(mod, result.m_nPublishedFileId, changeNote, onSucceed, onFailed);
            });
        }

        private void SubmitItem(LocalMod mod, PublishedFileId_t fileId, string changeNote, Action onSucceed, Action<ModUpdateErrorReason> onFailed)
        {
            // Title and description are taken in the game's current language.
            var language = Singleton<ProjectSchoolNs.ModNs.ModManager>.Instance.GameContext.LocalizationContext.LanguageType;
            var handle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), fileId);
            SteamUGC.SetItemTitle(handle, mod.GenericMetadata.GetName(language));
            SteamUGC.SetItemDescription(handle, mod.GenericMetadata.GetDescription(language));
            // ModVisibilityType is cast straight to Steam's visibility enum, so its values must
            // match that enum's numbering.
            SteamUGC.SetItemVisibility(handle, (ERemoteStoragePublishedFileVisibility)mod.GenericMetadata.ModVisibilityType);
            SteamUGC.SetItemContent(handle, mod.Folder);
            var preview = Path.Combine(mod.Folder, LocalMod.IconFileName);
            // A preview is set only when the icon file is present in the mod folder.
            if (File.Exists(preview))
            {
                SteamUGC.SetItemPreview(handle, preview);
            }
            // The change note goes with the submit. The callback maps Steam's result onto
            // ModUpdateErrorReason types.
            CallResult<SubmitItemUpdateResult_t>.Create().Set(SteamUGC.SubmitItemUpdate(handle, changeNote), (result, ioFailure) =>
            {
                if (!ioFailure && result.m_eResult == EResult.k_EResultOK)
                {
                    onSucceed?.Invoke();
                    return;
                }
                switch (result.m_eResult)
                {
                    case EResult.k_EResultFileNotFound:
                        onFailed?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.FileNotExist, "Submit failed: " + result.m_eResult));
                        break;
                    case EResult.k_EResultAccessDenied:
                        // The item is another user's: its id is dropped so that the next upload creates the user's own item.
                        mod.GenericMetadata.ChannelIds.RemoveAll(t => t.ChannelId == SteamChannelId);
                        mod.Save();
                        onFailed?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.NotOwner, "Submit failed: " + result.m_eResult));
                        break;
                    // A limit-exceeded result is reported as a preview image size error.
                    case EResult.k_EResultLimitExceeded:
                        onFailed?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.PreviewImageSizeError, "Submit failed: " + result.m_eResult));
                        break;
                    default:
                        onFailed?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.Other, "Submit failed: " + result.m_eResult));
                        break;
                }
            });
        }

        public void OpenModUrl(string modId)
        {
            // modId is appended to the item page address and opened in the Steam overlay.
            SteamFriends.ActivateGameOverlayToWebPage(ItemUrl + modId);
        }

        public void OpenWorkshopUrl()
        {
            // The Workshop page address is built from this game's app id.
            SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/app/" + SteamUtils.GetAppID().m_AppId + "/workshop/");
        }
    }
}
