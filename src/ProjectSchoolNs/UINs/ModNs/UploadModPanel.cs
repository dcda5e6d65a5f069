/*
 * Uploads a local mod through an upload-capable channel, with a comment, a visibility setting and
 * a version. SetData must run first to store the mod and load its current visibility and version.
 * Uploading saves those settings to the mod, shows a blocking mask and calls the channel
 * asynchronously. Both the success and the failure callback hide the mask, fire OnUpload and close
 * the panel before showing their message.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 上传模组面板
    /// </summary>
    public class UploadModPanel : UIPanelBase
    {
        [SerializeField] private TMP_InputField uploadComment;
        [SerializeField] private Button uploadBtn;
        [SerializeField] private Button viewPolicyBtn;
        /// <summary>
        /// The overlay shown while an upload is in progress. BigBack refuses to go back while it is
        /// active.
        /// </summary>
        [SerializeField] private GameObject mask;
        [SerializeField] private TMP_Dropdown visbleDropdown;
        [SerializeField] private InputFieldWidget versionWidget;

        /// <summary>
        /// 上传成功后回调
        /// </summary>
        public Action OnUpload;

        private LocalMod currentMod;

        protected override void Awake()
        {
            base.Awake();
            uploadBtn.onClick.AddListener(UploadMod);
            viewPolicyBtn.onClick.AddListener(ViewPolicy);

            // The options are listed in the order that maps by index onto ModVisibilityType
            // values, because both the upload and SetData cast between the dropdown value and that
            // enum.
            visbleDropdown.options = new List<TMP_Dropdown.OptionData>()
            {
                new TMP_Dropdown.OptionData(Framework.I18nMgr.GetText("公开")),
                new TMP_Dropdown.OptionData(Framework.I18nMgr.GetText("仅好友")),
                new TMP_Dropdown.OptionData(Framework.I18nMgr.GetText("私有")),
                new TMP_Dropdown.OptionData(Framework.I18nMgr.GetText("未公开"))
            };
        }

        public override bool BigBack()
        {
            // Returning false keeps the panel open while an upload is running.
            if (mask.activeSelf)
            {
                return false;
            }
            return base.BigBack();
        }

        private void UploadMod()
        {
            UploadMod(currentMod, uploadComment.text);
        }

        private void ViewPolicy()
        {
            Application.OpenURL("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
        }

        private void UploadMod(LocalMod mod, string message)
        {
            // The chosen visibility and version are saved to the local mod before the channel is
            // looked up, so they persist even when no upload takes place.
            mod.GenericMetadata.ModVisibilityType = (ModVisibilityType)visbleDropdown.value;
            mod.GenericMetadata.Version = versionWidget.Input;
            mod.Save();

            // Looks up the channel with the fixed id 2 in the ModManager's channel dictionary.
            var channelId = (byte)2;
            if (!Singleton<ModManager>.Instance.ChannelDict.TryGetValue(channelId, out var channel))
            {
                return;
            }
            // If the channel is missing or cannot upload, the method returns without showing
            // anything to the user.
            if (channel is not ICanUploadChannel uploadChannel)
            {
                return;
            }
            mask.SetActive(true);
            uploadChannel.UpdateModData(mod, message, () =>
            {
                // On success the message box has a confirm button. It opens the mod's page only
                // when the mod's metadata has an id recorded for this channel.
                OnUpload?.Invoke();
                mask.SetActive(false);
                PopState();
                CommonMessageBox.NewBox(
                    "",
                    Framework.I18nMgr.GetText("模组已上传，请在Steam创意工坊查阅相关内容"),
                    "",
                    new List<CommonButton.CommonButtonConfig>()
                    {
                        CommonButton.NewConfigPositive(Framework.I18nMgr.GetText( "确定"), () =>
                        {
                            if(mod.GenericMetadata.TryGetChannelId(channel.ChannelId, out var modId)){
                                uploadChannel.OpenModUrl(modId);
                            }
                        })
                    }, true);
            }, (error) =>
            {
                OnUpload?.Invoke();
                mask.SetActive(false);
                PopState();
                // Each known error type shows its own localized tip, and FileNotExist also logs
                // the error message. Any other error type closes the panel without a tip.
                switch (error.ErrorType)
                {
                    case ModUpdateErrorReason.Type.FileNotExist:
                        var s = Framework.I18nMgr.GetText("模组上传提示", "模组上传失败，请重试");
                        Debug.LogError(error.Message);
                        Singleton<UIManager>.Instance.ShowTips(s);
                        break;
                    case ModUpdateErrorReason.Type.NotOwner:
                        var s1 = Framework.I18nMgr.GetText("模组持有者错误", "这个模组不属于你，重新提交将会创建一个属于你的模组");
                        Singleton<UIManager>.Instance.ShowTips(s1);
                        break;
                    case ModUpdateErrorReason.Type.PreviewImageSizeError:
                        var s2 = Framework.I18nMgr.GetText("预览图尺寸超出限制", "预览图尺寸超出限制，请重新选择");
                        Singleton<UIManager>.Instance.ShowTips(s2);
                        break;
                }
            });
        }

        public void SetData(LocalMod mod)
        {
            // The stored mod is what the upload button sends, so this call must come before the
            // user can press it.
            currentMod = mod;
            visbleDropdown.SetValueWithoutNotify((int)mod.GenericMetadata.ModVisibilityType);
            versionWidget.SetData(mod.GenericMetadata.Version);
        }
    }
}
