/*
 * Hides the game scene behind full-screen UI panels when the Large UI scale setting is active.
 * Awake hooks the panel's open and close events, and OnEnable, OnDisable and OnDestroy replay the
 * same transitions so the component's lifecycle stays in step with the panel. The static
 * FullScreenList holds the full-screen panels that are currently open. Each opening disables the
 * main camera, the scene UI, the top and bottom panels and the GPU instance drawers, and these are
 * restored only when the last entry leaves the set. The isOpen flag keeps each instance from
 * opening or closing twice.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class FullScreenPanel : MonoBehaviour
    {
        public UIPanelBase panel;
        public bool stopTime;
        private bool isOpen;

        /// <summary>
        /// 连续的全屏UI只隐藏一次背景，保存当前的全屏UI列表
        /// </summary>
        public static HashSet<FullScreenPanel> FullScreenList = new HashSet<FullScreenPanel>();

        private bool isEnable
        {
            get
            {
                // Full-screen handling applies only when the UI scale setting is Large. At any
                // other scale OnOpen returns early and the scene stays visible.
                return Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.RawValue ==
                       UIScale.Large;
            }
        }

        private void Awake()
        {
            if (!panel) return;
            panel.OnOpen.AddListener(OnOpen);
            panel.OnClose.AddListener(OnClose);
            if (panel.isOpen)
            {
                OnOpen();
            }
        }

        private void OnClose()
        {
            // Instances that never registered, for example because the scale was not Large when
            // the panel opened, skip set removal, time-lock removal and restoration.
            if (!isOpen) return;
            isOpen = false;
            FullScreenList.Remove(this);

            if (stopTime)
            {
                Module<TimeModule>.Instance.RemoveTimeUpdateLocker(this);
            }

            // With two panels open, closing the first leaves Count at 1 and changes nothing. Only
            // closing the second restores the camera, scene UI, background and drawers.
            if (FullScreenList.Count == 0)
            {
                Module<CameraModule>.Instance.MainControl.Camera.enabled = true;

                UI_Main.Instance.SceneUIRoot.gameObject.SetActive(true);

                SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(
                    BackGroundManager.BackGroundType.BG, false, 0.25f);

               
                // The top, bottom and school info panels are reopened only while the top state
                // machine is in its main state.
                if (UI_Main.Instance.MainUIPanel.TopSSM.currentState == UI_Main.Instance.MainUIPanel.TopSSM.TopMainState )
                {
                    UI_Main.Instance.MainUIPanel.TopSSM.TopMainState.OpenPanel();
                    UI_Main.Instance.MainUIPanel.MainButtomPanel.OpenPanel();
                    UI_Main.Instance.MainUIPanel.SchoolInfoPanel.OpenPanel();
                }

                UI_Main.Instance.SetMissionAndSoftMessageUIVisible(true);

                GPUInstanceDrawerV3.disableDrawer = false;
                GPUInstanceDrawer.disableDrawer = false;
            }
        }

        private void OnOpen()
        {
            if (!isEnable) return;
            if (isOpen) return;
            isOpen = true;
            if (stopTime)
            {
                Module<TimeModule>.Instance.AddTimeUpdateLocker(this);
            }

            FullScreenList.Add(this);
            
             Module<CameraModule>.Instance.MainControl.Camera.enabled = false;

             UI_Main.Instance.SceneUIRoot.gameObject.SetActive(false);

            

             SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(BackGroundManager.BackGroundType.BG,
                 true, 1f);

             UI_Main.Instance.MainUIPanel.TopSSM.TopMainState.ClosePanel();
             UI_Main.Instance.MainUIPanel.MainButtomPanel.ClosePanel();
             UI_Main.Instance.MainUIPanel.SchoolInfoPanel.ClosePanel();
            

             UI_Main.Instance.SetMissionAndSoftMessageUIVisible(false);

             GPUInstanceDrawerV3.disableDrawer = true;
             GPUInstanceDrawer.disableDrawer = true;
        }

        private void OnDisable()
        {
            if (!panel) return;
            OnClose();
        }

        private void OnEnable()
        {
            if (!panel) return;
            if (!isEnable) return;
            if (panel.isOpen)
            {
                OnOpen();
            }
        }

        private void OnDestroy()
        {
            if (!panel) return;
            OnClose();
            panel.OnOpen.RemoveListener(OnOpen);
            panel.OnClose.RemoveListener(OnClose);
        }
    }
}
