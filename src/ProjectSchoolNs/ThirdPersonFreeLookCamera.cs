/*
 * Drives the third-person free-look camera session. OnStart takes the main camera control and
 * saves its zoom, the wall display mode, the floor view mode and the current floor. It then forces
 * zoom 1, full walls and global view, and registers a Cinemachine control with the CameraModule.
 * It also turns off map selection and hover and hides the facility and main UI in favor of the
 * third-person panel. OnEnd undoes these steps and restores the saved values, so it expects an
 * earlier OnStart on the same instance. LockScreen stops mouse look by setting both Cinemachine
 * axis max speeds to zero.
 */
using UnityEngine;
using Cinemachine;
using ProjectSchoolNs.WorldNs;
using System;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.UINs;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;

namespace ProjectSchoolNs
{
    public class ThirdPersonFreeLookCamera : MonoBehaviour
    {
        [NonSerialized]
        public Camera camera;

        /// <summary>
        /// Free-look rig whose axis speeds LockScreen writes.
        /// </summary>
        public CinemachineFreeLook cameraConfig;
        /// <summary>
        /// Speeds restored on unlock; they are read at each unlock, so changes take effect the next
        /// time the screen is unlocked.
        /// </summary>
        public float               CameraXSpeed = 5f;
        public float               CameraYSpeed = 0.1f;

        /// <summary>
        /// Map view state captured in OnStart and restored in OnEnd.
        /// </summary>
        WallShowType  tempType;
        int           tempViewFloor;
        MapViewMode tempFloorMode;
        /// <summary>
        /// Zoom of the main control before OnStart forced it to 1.
        /// </summary>
        int  tempcameraZoon = 0;
        
        private CinemachineCameraControl cinemachineCameraControl = new CinemachineCameraControl();
        private IMainCameraControl       cameraControl;

        /// <summary>
        /// Takes the main camera and control from CameraModule and unlocks the look axes, without
        /// touching map or UI state.
        /// </summary>
        public void Inlt()
        {
            camera = Module<CameraModule>.Instance.MainControl.Camera;
            cameraControl = Module<CameraModule>.Instance.MainControl;
            LockScreen = false;
        }

        public void OnStart()
        {
            camera = Module<CameraModule>.Instance.MainControl.Camera;
            cameraControl = Module<CameraModule>.Instance.MainControl;
            LockScreen = false;
            tempcameraZoon = cameraControl.Zoom;
            cameraControl.Zoom = 1;
            
            cinemachineCameraControl.Init(Module<CameraModule>.Instance.MainControl);
            Module<CameraModule>.Instance.RegisterControl(cinemachineCameraControl);

            tempType     = Module<MapModule>.Instance.WallSubModule.CurrentType;
            tempFloorMode = Module<MapModule>.Instance.FloorViewSubModule.currentViewMode;
            tempViewFloor = Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor;

            Module<MapModule>.Instance.WallSubModule.SetWallDisplayMode(WallShowType.full);
            Module<MapModule>.Instance.FloorViewSubModule.SetMapViewMode(MapViewMode.GlobalView);
            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
            Module<MapModule>.Instance.MapSelecterSubModule.CanOver = false;

            // The facility UI is hidden by alpha and made non-interactable, so it stays active and
            // OnEnd can show it again by restoring these two values.
            UI_Main.Instance.FacilityUIRoot.GetComponent<CanvasGroup>().alpha          = 0;
            UI_Main.Instance.FacilityUIRoot.GetComponent<CanvasGroup>().interactable = false;

            UI_Main.Instance.HideAllMainPanel();
            UI_Main.Instance.SetMainUIVisible(false, false);
            UI_Main.Instance.HideMainButtomPanel();
            UI_Main.Instance.ThirdPersonPanel.OpenPanel();

        }

        public void OnEnd()
        {
            cameraControl.Enable = true;
            // Puts back the zoom saved in OnStart.
            cameraControl.Zoom = tempcameraZoon;
            Module<CameraModule>.Instance.UnregisterControl(cinemachineCameraControl);
            
            UI_Main.Instance.FacilityUIRoot.GetComponent<CanvasGroup>().alpha          = 1;
            UI_Main.Instance.FacilityUIRoot.GetComponent<CanvasGroup>().interactable = true;

            UI_Main.Instance.ShowMainButtomPanel();
            UI_Main.Instance.SetMainUIVisible(true, false);
            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = true;
            Module<MapModule>.Instance.MapSelecterSubModule.CanOver = true;

            UI_Main.Instance.ThirdPersonPanel.ClosePanel();
            
            // The walls, view mode and floor saved in OnStart are restored after the UI is brought
            // back.
            Module<MapModule>.Instance.WallSubModule.SetWallDisplayMode(tempType);
            Module<MapModule>.Instance.FloorViewSubModule.SetMapViewMode(tempFloorMode);

            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(tempViewFloor, immediate: true);

            LockScreen = true;
        }

        bool lockScreen;

        public bool LockScreen
        {
            get => lockScreen;
            set
            {
                // Setting the same value returns early; since lockScreen starts false, a first
                // assignment of false, as in Inlt, leaves the rig's axis speeds as configured.
                if (lockScreen == value)
                    return;
                lockScreen = value;
                if (lockScreen)
                {
                    cameraConfig.m_XAxis.m_MaxSpeed = 0;
                    cameraConfig.m_YAxis.m_MaxSpeed = 0;
                }
                else
                {
                    cameraConfig.m_XAxis.m_MaxSpeed = CameraXSpeed;
                    cameraConfig.m_YAxis.m_MaxSpeed = CameraYSpeed;
                }
            }
        }
    }
}
