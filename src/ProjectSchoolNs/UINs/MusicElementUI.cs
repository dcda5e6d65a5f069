/*
 * Drives one row of a music list: the row shows a score's name and source channel, and its buttons
 * select, delete, rename or turn the score into a mod asset. Selection and deletion go to
 * callbacks passed in through SetData, while rename and upload work on the stored score directly.
 * SetData must run before rename or upload is used, since both read the score field. Scores that
 * are not local leave the canvas group and the upload button non-interactable.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.MusicEditorNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs.ModNs;
using ProjectSchoolNs.UtilitiesNs;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class MusicElementUI : MonoBehaviour
    {
        [SerializeField] private CommonButton musicElement;
        [SerializeField] private CommonButton deleteElement;
        [SerializeField] private CommonButton uploadElement;
        [SerializeField] private CommonButton renameElement;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private ModChannelElementUI modChannelElementUI;

        // 选择了当前音乐 - 设定当前音乐为自己
        private Action onSelect;
        // 删除了当前音乐 - 如果正在使用该音乐，需要清理当前音乐为空
        private Action onDelete;
        private MusicScore musicScore;

        private void Awake()
        {
            musicElement.button.onClick.AddListener(OnClickMusic);
            deleteElement.button.onClick.AddListener(OnClickDelete);
            uploadElement.button.onClick.AddListener(OnClickUpload);
            renameElement.button.onClick.AddListener(OnClickRename);
        }


        private void OnClickRename()
        {
            // 重命名
            string title = Framework.I18nMgr.GetText("重命名");
            string content = Framework.I18nMgr.GetText("请键入修改后的名称");

            // 重命名完成立马覆盖本地缓存
            CommonMessageBox box = null;
            // box is declared before NewBox so the confirm lambda can read the typed name from its
            // own box; by the time the button is clicked, the variable holds it.
            box = CommonMessageBox.NewBox(title, content, "I_icon_dispatch_00",
                new CommonButton.CommonButtonConfig[] { CommonButton.NewConfirmConfigPositive(
                () =>
                {
                    // 改名，重新缓存数据
                    musicScore.MusicName = box.GetInputFieldText();
                    MusicEditorModule.Instance.SaveMusicScore(musicScore, true);
                    RefreshUI();
                }),CommonButton.NewCancelConfig() },
    true, null, "CommonMessageBox_Rename", Mask: false, uiPause: true, Priority: 999);

            // 给定默认名称
            string inputPlaceholderX;
            string inputContentX = musicScore.MusicName;
            // The placeholder depends on the score type, and any other type gets none; the input
            // field always starts filled with the current name.
            switch (musicScore.Type)
            {
                case MusicType.Song:
                    inputPlaceholderX = Framework.I18nMgr.GetText("歌曲名称");
                    break;
                case MusicType.Ringtones:
                    inputPlaceholderX = Framework.I18nMgr.GetText("铃声名称");
                    break;
                default:
                    inputPlaceholderX = null;
                    break;
            }
            string precontent = Framework.I18nMgr.GetText("输入内容...");

            box.InitInputField(
                inputPlaceholderX,
                precontent, inputContentX);
        }

        /// <summary>
        /// Opens the mod edit panel; the score is only packed into a mod when the panel reports an
        /// edited local mod through OnEdited.
        /// </summary>
        private void OnClickUpload()
        {
            ModEditPanel creator = ObjectTable.GetUIDataInstanceComponment<ModEditPanel>("ModEditPanel", UILayer.TopUI);
            creator.needMask = true;

            // 设置回调
            creator.OnEdited = (localMod) =>
            {
                // If no music mod asset creator is registered, the callback does nothing and shows
                // no message.
                if (!ModAssetCreatorFactory.TryGetModAssetCreator(out MusicModAsset.Creator musicModAssetCreator))
                {
                    return;
                }

                // 如果修改了歌曲名，需要另存为一份数据，不然本地无法修改歌曲
                musicScore = JsonUtilityEx.Clone(musicScore);

                // The creator is reset for this mod before its data and asset name are set and
                // saved.
                musicModAssetCreator.Reset(localMod, null);

                musicModAssetCreator.SerializeData = musicScore;
                musicModAssetCreator.AssetName = musicScore.MusicName;

                musicModAssetCreator.Save();

                // 提示模组已创建
                CommonMessageBox.NewBox("", Framework.I18nMgr.GetText("模组已创建，请在回到主菜单进行上传模组"), "", new System.Collections.Generic.List<CommonButton.CommonButtonConfig>(new[] {
                    CommonButton.NewConfigPositive(Framework.I18nMgr.GetText("确定"), () => { })
                }), true, null, "CommonMessageBox", Mask: false, uiPause: true, Priority: 100f);
            };

            // The panel is pushed onto the UI state stack before SetData(null) initializes it.
            UI_Main.Instance.PushState(creator);
            creator.SetData(null);
        }

        private void OnClickDelete()
        {
            onDelete?.Invoke();
        }

        private void OnClickMusic()
        {
            onSelect?.Invoke();
        }

        /// <summary>
        /// Replaces both callbacks and the score, then redraws, so one row can be reused for
        /// another score by calling this again.
        /// </summary>
        public void SetData(MusicScore musicScore, Action onSelect, Action onDelete)
        {
            this.onSelect = onSelect;
            this.onDelete = onDelete;
            this.musicScore = musicScore;
            RefreshUI();
        }

        private void RefreshUI()
        {
            musicElement.buttonText.text = musicScore.MusicName;
            // modChannelElementUI is optional; rows without it only show the name.
            if (modChannelElementUI)
            {
                modChannelElementUI.SetData(musicScore.Location);
            }
            canvasGroup.interactable = musicScore.Location.IsLocal;
            uploadElement.interactable = musicScore.Location.IsLocal;

        }
    }
}
