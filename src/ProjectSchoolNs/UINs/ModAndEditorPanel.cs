/*
 * Panel for mods and the editor. Closing it saves mod settings, skipped when the manager or its
 * runner is null, and its two buttons open a workshop page through a mod channel that supports
 * uploading.
 */
using FrameworkNs;
using ModFrameworkNs;
using ProjectSchoolNs.ModNs;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ModAndEditorPanel : UIPanelBase
    {
        protected override void OnDisable()
        {
            Singleton<ModManager>.Instance?.ModRunner?.SaveSettings();
            base.OnDisable();
        }

        public void OpenSteamWorkshop()
        {
            // Same as OpenWorkshop with the Steam channel id; nothing happens if that channel is
            // missing or cannot upload.
            if (Singleton<ModManager>.Instance.TryGetChannel((byte)ProjectSchoolNs.ModNs.ModManager.RunChannel.Steam, out var channel))
            {
                if (channel is ICanUploadChannel canUploadChannel)
                {
                    canUploadChannel.OpenWorkshopUrl();
                }
            }
        }

        public void OpenWorkshop(byte channelId)
        {
            // Does nothing when the id has no channel or the channel does not implement
            // ICanUploadChannel.
            if (Singleton<ModManager>.Instance.TryGetChannel(channelId, out var channel))
            {
                if (channel is ICanUploadChannel canUploadChannel)
                {
                    canUploadChannel.OpenWorkshopUrl();
                }
            }
        }
    }
}
