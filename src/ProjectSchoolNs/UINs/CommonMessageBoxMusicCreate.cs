/*
 * Lists every music score held by MusicEditorModule and lets the user create a song or a ringtone,
 * each through a rename-style input box. Confirming a create pops this panel's state, creates the
 * score from the typed name and opens it in the editor. Each list entry can open its score for
 * editing or ask to delete it. RefreshUI rebuilds the list on enable and after a delete, so the
 * shown entries follow the module's dictionary.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.MusicEditorNs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CommonMessageBoxMusicCreate : UIPanelBase
    {
        [SerializeField] Button createMusic;
        [SerializeField] Button createRingtones;
        [SerializeField] Transform musicRoot;
        [SerializeField] MusicElementUI musicElement;

        private SimpleElementContainer<MusicElementUI> musics;

        protected override void Awake()
        {
            base.Awake();
            // Both buttons are optional serialized references; a missing one simply gets no
            // listener.
            if (createMusic)
            {
                createMusic.onClick.AddListener(OnClickCreateMuisc);
            }

            if (createRingtones)
            {
                createRingtones.onClick.AddListener(OnClickCreateRingtones);
            }
        }

        private void OnClickCreateRingtones()
        {
            var title = Framework.I18nMgr.GetText("创建新铃声");
            var text = Framework.I18nMgr.GetText("请键入新铃声的名称");
            // The variable is declared before NewBox so the confirm lambda can read the input
            // field from the box; it is assigned before the button can be pressed.
            CommonMessageBox box = null;
            box = CommonMessageBox.NewBox(title, text, "I_icon_dispatch_00",
                new List<CommonButton.CommonButtonConfig>
                {
                    CommonButton.NewConfirmConfigPositive(() =>
                    {
                        PopState();
                        var score = Module<MusicEditorModule>.Instance.CreateMusic(box.GetInputFieldText(),
                            MusicType.Ringtones);
                        Module<MusicEditorModule>.Instance.EditMusic(score);
                    }),
                    CommonButton.NewCancelConfig()
                }, true, null, nameof(CommonMessageBox_Rename), false, Mask: true, Priority: 999);
            var inputTip = Framework.I18nMgr.GetText("铃声名称");
            var tip = Framework.I18nMgr.GetText("输入内容...");
            // The input field is set up after NewBox returns, since it needs the created box.
            box.InitInputField(inputTip, tip, Framework.I18nMgr.GetText("新铃声"));
        }

        private void OnClickCreateMuisc()
        {
            // Mirrors OnClickCreateRingtones except for the localized texts and MusicType.Song.
            var title = Framework.I18nMgr.GetText("创建新歌曲");
            var text = Framework.I18nMgr.GetText("请键入新歌曲的名称");
            CommonMessageBox box = null;
            box = CommonMessageBox.NewBox(title, text, "I_icon_dispatch_00",
                new List<CommonButton.CommonButtonConfig>
                {
                    CommonButton.NewConfirmConfigPositive(() =>
                    {
                        PopState();
                        var score = Module<MusicEditorModule>.Instance.CreateMusic(box.GetInputFieldText(),
                            MusicType.Song);
                        Module<MusicEditorModule>.Instance.EditMusic(score);
                    }),
                    CommonButton.NewCancelConfig()
                }, true, null, nameof(CommonMessageBox_Rename), false, Mask: true, Priority: 999);
            var inputTip = Framework.I18nMgr.GetText("歌曲名称");
            var tip = Framework.I18nMgr.GetText("输入内容...");
            box.InitInputField(inputTip, tip, Framework.I18nMgr.GetText("新歌曲"));
        }

        private void OnDeleteMuisc(MusicScore musicScore)
        {
            var title = Framework.I18nMgr.GetText("警告");
            var text = Framework.I18nMgr.GetText("确定要删除吗？");
            var box = CommonMessageBox.NewBox(title, text, "I_icon_dispatch_00",
                new List<CommonButton.CommonButtonConfig>
                {
                    CommonButton.NewConfirmConfigNegative(() =>
                    {
                        // After removal the list is rebuilt, so the deleted score's entry no
                        // longer shows.
                        Module<MusicEditorModule>.Instance.RemoveMusicScore(musicScore);
                        RefreshUI();
                    }),
                    CommonButton.NewCancelConfig()
                }, true, null, nameof(CommonMessageBox), false, Mask: true, Priority: 999);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            RefreshUI();
        }

        private void RefreshUI()
        {
            // The container is created lazily on the first refresh and reused for every later one.
            musics ??= new SimpleElementContainer<MusicElementUI>(musicElement, musicRoot);
            // The scope lives until the method returns, so all TakeOne calls of this refresh run
            // inside it.
            using var musicScope = musics.InitVisibleElementByScope();
            foreach (var musicScore in Module<MusicEditorModule>.Instance.MusicScoreDict.Values)
            {
                var element = musicScope.TakeOne(true);
                // Each iteration's callbacks capture that iteration's musicScore, so an entry
                // edits or deletes its own score. Editing pops this panel's state first.
                element.SetData(musicScore, () =>
                {
                    PopState();
                    Module<MusicEditorModule>.Instance.EditMusic(musicScore);
                }, () => { OnDeleteMuisc(musicScore); });
            }
        }
    }
}
