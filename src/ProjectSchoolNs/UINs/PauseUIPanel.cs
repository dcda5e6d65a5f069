/*
 * Runs the pause menu. While the panel is enabled, a shared audio snapshot emitter plays, and
 * while it is open, a named locker sits in the time module's time-update lockers. Its buttons push
 * save, load and settings windows onto the UI state stack, open the wiki, or ask for confirmation
 * before returning to the main menu or quitting. The confirmations offer a save-first option only
 * when saving is allowed.
 */
using Zennerix;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs.ModNs;
using ProjectSchoolNs.UtilitiesNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class PauseUIPanel : UIPanelBase
    {
        [SerializeField] private Button saveBtn;
        [SerializeField] private Button loadBtn;

        /// <summary>
        /// Each panel instance has one locker; OpenPanel adds and ClosePanel removes this same
        /// object, so the two calls must stay paired.
        /// </summary>
        private FrameworkNs.Locker timeLocker = new FrameworkNs.Locker("PausePanel");

        /// <summary>
        /// Static, so every pause panel shares one emitter; it is created on the first enable and
        /// then reused.
        /// </summary>
        private static SnapshotEmiter timePause;

        protected override void OnEnable()
        {
            base.OnEnable();
            // With no GameControlModule instance, saving counts as allowed; loading needs existing
            // archive info.
            saveBtn.interactable = GameControlModule.Instance?.CanSave() ?? true;
            loadBtn.interactable = FrameworkNs.Framework.ArchiveMgr.HasArchiveInfo;

            if (timePause == null)
            {
                timePause = new SnapshotEmiter("snapshot:/MenuPause");
            }

            timePause.Play = true;
        }

        protected override void OnDisable()
        {
            // Stops the snapshot that OnEnable started.
            timePause.Play = false;
            base.OnDisable();
        }

        public override void OpenPanel()
        {
            base.OpenPanel();
            FrameworkNs.Module<TimeModule>.Instance.AddTimeUpdateLocker(timeLocker);
        }

        public override void ClosePanel()
        {
            base.ClosePanel();
            FrameworkNs.Module<TimeModule>.Instance.RemoveTimeUpdateLocker(timeLocker);
        }

        public void ContinueGame()
        {
            UI_Main.Instance.PopAllStates();
        }

        public void Save()
        {
            GameObject obj = ObjectTable.GetUIDataInstance("savewindow", UILayer.TopUI);
            UIPanelBase panel = obj.GetComponent<UIPanelBase>();
            UI_Main.Instance.PushState(panel);
        }

        public void OpenArchiveUI()
        {
            GameObject obj = ObjectTable.GetUIDataInstance("loadwindow", UILayer.TopUI);
            UIPanelBase panel = obj.GetComponent<UIPanelBase>();
            UI_Main.Instance.PushState(panel);
        }


        public void OpenGameSettingUI()
        {
            GameObject obj = ObjectTable.GetUIDataInstance("SettingWindow", UILayer.TopUI);
            UIPanelBase panel = obj.GetComponent<UIPanelBase>();
            UI_Main.Instance.PushState(panel);
        }

        public void OpenWiki()
        {
            // The state stack is emptied before the wiki is shown.
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.ShowWiki(null, true);
        }

        public void BackToMainMenu()
        {
            string title = FrameworkNs.Framework.I18nMgr.GetText("返回主菜单");
            string content = FrameworkNs.Framework.I18nMgr.GetText("确定要返回主菜单吗？");

            // Buttons are added in this order: the optional save-and-back, plain back, then
            // cancel.
            List<CommonButton.CommonButtonConfig> configs = new List<CommonButton.CommonButtonConfig>();

            if (GameControlModule.Instance?.CanSave() ?? true)
            {
                string text = FrameworkNs.Framework.I18nMgr.GetText("保存并返回");
                configs.Add(CommonButton.NewConfigPositive(text, SaveAndBack));
            }

            string text2 = FrameworkNs.Framework.I18nMgr.GetText("返回");
            configs.Add(CommonButton.NewConfigNegative(text2, FrameworkNs.Singleton<GameManagerV2>.Instance.MainMenu));

            configs.Add(CommonButton.NewCancelConfig());

            CommonMessageBox.NewBox(title, content, "", configs, false, null, "CommonMessageBox", false, true, 9999999f);
        }

        public void ExitGame()
        {
            string title = FrameworkNs.Framework.I18nMgr.GetText("退出游戏");
            string content = FrameworkNs.Framework.I18nMgr.GetText("确定要退出游戏吗？");

            List<CommonButton.CommonButtonConfig> configs = new List<CommonButton.CommonButtonConfig>();

            if (GameControlModule.Instance?.CanSave() ?? true)
            {
                string text = FrameworkNs.Framework.I18nMgr.GetText("保存并退出");
                configs.Add(CommonButton.NewConfigPositive(text, SaveAndQuit));
            }

            string text2 = FrameworkNs.Framework.I18nMgr.GetText("退出");
            configs.Add(CommonButton.NewConfigNegative(text2, FrameworkNs.Singleton<GameManagerV2>.Instance.QuitGame));

            configs.Add(CommonButton.NewCancelConfig());

            CommonMessageBox.NewBox(title, content, "", configs, false, null, "CommonMessageBox", false, true, 9999999f);
        }

        /// <summary>
        /// The save is triggered before MainMenu is called.
        /// </summary>
        private void SaveAndBack() 
        {
            FrameworkNs.Singleton<GameManagerV2>.Instance.AutoSaveGame();
            FrameworkNs.Singleton<GameManagerV2>.Instance.MainMenu();
        }

        private void SaveAndQuit()
        {
            FrameworkNs.Singleton<GameManagerV2>.Instance.AutoSaveGame();
            FrameworkNs.Singleton<GameManagerV2>.Instance.QuitGame();
        }
    }
}
