/*
 * Global game state for playing as the president in third person. EnterMode makes this module the
 * GameStateModule's current state and calls GlobalStateModule.EnterState. OnEnter activates the
 * root loaded in OnLoad, sets up the controller with the president character, starts the free-look
 * camera, raises UI priority, fixes time at normal speed behind a control lock and flags the wall
 * submodule. Each frame, OnUpdate syncs the entered flag with whether this module is still the
 * current state, pins zoom to 1 and tracks whether a message box is open. Four flags feed
 * UpdateControlMode; OnExit clears them and reverses OnEnter.
 */
using System;
using System.Reflection;
using Cinemachine;
using FMODUnity;
using NPOI.SS.Formula;
using Sirenix.Utilities;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityExtensions;
using Zennerix;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.UINs;
using TriLibCore.Extensions;

namespace ProjectSchoolNs
{
    [After(typeof(EventCircleModule))]
    public class ThirdPersonMode : Module<ThirdPersonMode>, IUpdatable, IGameState, I_GlobalState
    {
        #region #当前角色状态

        /// <summary>
        /// Backing fields for the four mode properties: writing through a property reruns
        /// UpdateControlMode, while writing the field directly does not.
        /// </summary>
        bool isEnterThirdPersonMode;

        bool isBagMode;
        bool isTalkMode;

        bool isMessageMode;

        ControlMode currentControlMode;

        #endregion

        /// <summary>
        /// True only while GameStateModule's current state is this instance.
        /// </summary>
        public bool isEnable => Module<GameStateModule>.Instance.currentState == this;

        public ThirdPersonRoot      thirdPersonRoot;
        public ThridPersonController Controller;
        public ThirdPersonFreeLookCamera    Camera;

        public bool IsEnterThirdPersonMode
        {
            get => isEnterThirdPersonMode;
            set
            {
                // Each setter returns early on an unchanged value, so control mode is only
                // reapplied on a real change.
                if (isEnterThirdPersonMode == value)
                    return;
                isEnterThirdPersonMode = value;
                UpdateControlMode();
            }
        }

        public bool IsBagMode
        {
            get => isBagMode;
            set
            {
                if (isBagMode == value)
                    return;
                isBagMode = value;
                UpdateControlMode();
            }
        }

        public bool IsTalkMode
        {
            get => isTalkMode;
            set
            {
                if (isTalkMode == value)
                    return;
                isTalkMode = value;
                UpdateControlMode();
            }
        }

        public bool IsMessageMode
        {
            get => isMessageMode;
            set
            {
                if (isMessageMode == value)
                    return;
                isMessageMode = value;
                UpdateControlMode();
            }
        }

        void UpdateControlMode()
        {
            // Free look needs the mode entered with no overlay flag set; for example, entered with
            // the bag open gives MouseControl, entered with nothing open gives FreeLook, and not
            // entered always gives MouseControl.
            var mode = isEnterThirdPersonMode ? ControlMode.FreeLook : ControlMode.MouseControl;
            if (isMessageMode || isTalkMode || isBagMode)
            {
                mode = ControlMode.MouseControl;
            }
            currentControlMode = mode;

            switch (currentControlMode)
            {
                case ControlMode.FreeLook:
                    // Free look hides and locks the cursor and unlocks the camera axes; mouse
                    // control does the reverse.
                    CursorManager.Instance.CursorVisible        = false;
                    Camera.LockScreen                        = false;
                    CursorManager.Instance.CursorLockMode       = CursorLockMode.Locked;
                    break;
                case ControlMode.MouseControl:
                    CursorManager.Instance.CursorVisible = true;
                    Camera.LockScreen = true;
                    CursorManager.Instance.CursorLockMode = CursorLockMode.None;
                    break;
            }
        }

        /// <summary>
        /// Loads the root once per module load and keeps it inactive until OnEnter; Controller and
        /// Camera are both taken from it.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            thirdPersonRoot = Zennerix.ObjectTable.GetGameObjectDataInstanceComponment<ThirdPersonRoot>("ThirdPersonRoot");
            Controller   = thirdPersonRoot.Controller;
            Camera    = thirdPersonRoot.Camera;
            
            thirdPersonRoot.gameObject.SetActive(false);
        }

        protected override void OnUnload()
        {
            // The root object is destroyed and the reference cleared so a later load creates a
            // fresh one.
            if (thirdPersonRoot)
            {
                GameObject.Destroy(thirdPersonRoot.gameObject);
                this.thirdPersonRoot = null;
            }

            base.OnUnload();
        }

        public string StateName => "ThridPersonMode";

        public void OnEnter()
        {
            
            // Sets the backing field directly, so control mode is applied only once, near the end
            // of OnEnter, after the camera has started.
            isEnterThirdPersonMode = true;
            thirdPersonRoot.gameObject.SetActive(true);
            Controller.Inlt();
            Controller.gameObject.SetActive(true);
            Controller.SetCharacter(Module<PresidentModule>.Instance.President);
            Camera.Inlt();
            Camera.gameObject.SetActive(true);
            Camera.OnStart();
    
            // Priority 50 is registered under the reason name ThirdPerson, and OnExit removes it
            // by the same name.
            Singleton<UIManager>.Instance.RegisterPriorityReason("ThirdPerson",50);
                        
            UI_Main.Instance.ThirdPersonPanel.OpenPanel();
            UpdateControlMode();
            // Speed is set to normal before the locker is added, so time runs at normal speed for
            // the whole session.
            Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Normal);
            Module<TimeModule>.Instance.AddTimeControlLocker(this);
            Module<MapModule>.Instance.WallSubModule.ThridPersionMode = true;
        }

        public void OnExit()
        {
            // A failing step is logged instead of thrown, and the steps after it are skipped.
            try
            {
                // Clearing the flags first yields MouseControl, which shows and frees the cursor
                // before the camera session ends.
                ClearControlState();

                Camera.OnEnd();
                thirdPersonRoot.gameObject.SetActive(false);
                Controller.gameObject.SetActive(false);
                
                Singleton<UIManager>.Instance.UnregisterPriorityReason("ThirdPerson");
           
                UI_Main.Instance.ThirdPersonPanel.ClosePanel();
                Module<TimeModule>.Instance.RemoveTimeControlLocker(this);
                Module<MapModule>.Instance.WallSubModule.ThridPersionMode = false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }



        /// <summary>
        /// Resets all four flags directly and applies the result once; with all of them false, the
        /// mode is MouseControl.
        /// </summary>
        void ClearControlState()
        {
            isEnterThirdPersonMode = false;
            isMessageMode          = false;
            isTalkMode             = false;
            isBagMode              = false;
            UpdateControlMode();
        }

        public void OnUpdate(float dt)
        {
            // Goes through the property so that leaving the state elsewhere switches to mouse
            // control on the next update.
            IsEnterThirdPersonMode = isEnable;

            if (!isEnterThirdPersonMode)
                return;
            // Zoom and the CameraZoom shader global are rewritten every frame while in the mode,
            // overriding any change made in between.
            Module<CameraModule>.Instance.MainControl.Zoom = 1;
            Shader.SetGlobalFloat("CameraZoom", 1);

            // An open message box switches to mouse control, and closing it returns to free look.
            IsMessageMode = Singleton<UIManager>.Instance.IsDisplayingMessageBox();
        }

        public void EnterMode()
        {
            // The isEnable guard makes repeated calls do nothing while the mode is already
            // current.
            if(!isEnable)
            {
                Module<GameStateModule>.Instance.currentState = this;
                Module<GlobalStateModule>.Instance.EnterState(this);
            }
        }

        public void ExitMode()
        {
            if (isEnable)
            {
                Module<GameStateModule>.Instance.currentState = null;
                Module<GlobalStateModule>.Instance.ExitState(this);
            }
        }

        bool I_GlobalState.canPopDialogue => false;

        /// <summary>
        /// Any interrupt leaves the mode through ExitMode, whatever the reason string.
        /// </summary>
        void I_GlobalState.Interrupt(string reason)
        {
            ExitMode();
        }

        public enum ControlMode
        {
            FreeLook, MouseControl
        }
    }
}
