/*
 * Displays a mod's publishing channel with its icon, its localized name and optionally its
 * per-channel UID, and opens the mod's page on that channel. The channel config and the channel
 * object come from ModManager by channel id. Only channels that support uploading can open a URL.
 */
using FrameworkNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ModNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ModChannelElementUI : MonoBehaviour
    {
        [SerializeField] private Image iconImg;
        [SerializeField] private TMP_Text nameTxt;
        [SerializeField] private TMP_Text uidTxt;
        [SerializeField] private Button openUrlBtn;

        /// <summary>
        /// Set only by the ModChannelId overload; the other overloads leave the previous value,
        /// which the open-URL button still uses.
        /// </summary>
        private ModChannelId modChannelId;

        private void Awake()
        {
            if (openUrlBtn)
            {
                openUrlBtn.onClick.AddListener(OnClickOpenUrl);
            }
        }

        private void OnClickOpenUrl()
        {
            // Does nothing when the channel is unknown or cannot upload.
            if (Singleton<ModManager>.Instance.TryGetChannel(modChannelId.ChannelId, out var channel))
            {
                if (channel is ICanUploadChannel canUploadChannel)
                {
                    canUploadChannel.OpenModUrl(modChannelId.UID);
                }
            }
        }

        public void SetData(ModLocation modLocation)
        {
            SetData(modLocation.ChannelId);
        }

        public void SetData(ModChannelId modChannelId)
        {
            this.modChannelId = modChannelId;
            // Runs the byte overload first, which hides the UID text, so the UID is shown again
            // afterwards; reversing the order would leave it hidden.
            SetData(modChannelId.ChannelId);
            if (uidTxt)
            {
                uidTxt.gameObject.SetActive(true);
                uidTxt.text = modChannelId.UID;
            }
        }

        public void SetData(byte channelId)
        {
            if (Singleton<ModManager>.Instance.TryGetChannelConfig(channelId, out var config))
            {
                if (iconImg)
                {
                    iconImg.sprite = config.Icon;
                }

                nameTxt.text = config.Name.GetText();
            }
            else
            {
                nameTxt.text = I18nMgr.GetText("未知");
                if (iconImg)
                {
                    iconImg.sprite = SpriteTable.GetSprite("I_icon_orgBlockState_wrong");
                }
            }

            if (uidTxt)
            {
                uidTxt.gameObject.SetActive(false);
            }
        }
    }
}
