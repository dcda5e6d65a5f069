/*
 * Turns keyboard, mouse and bound input actions into polled flags and C# events for the rest of
 * the game. Each OnUpdate first refreshes the static pointer-over-UI flags and fires the cancel
 * event, then stops if a TMP input field has focus; otherwise it raises the action events for
 * walls, bag, interaction, removal, view and object rotation, floors, time speed, and view move or
 * zoom. Mouse properties read the current mouse on every access and yield false or zero when there
 * is no mouse. The Notify methods let other code raise the same view events by hand.
 * pointerEventData is built in OnCreate and reused by every raycast, so OnCreate has to run before
 * OnUpdate.
 */
using System;
using Cinemachine;
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using ProjectSchoolNs.FocusNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs
{
    [ModuleScene(new[] { -1 })]
    public class InputModule : Module<InputModule>, IUpdatable
    {
        // Reused by every RaycastAll call in UpdateOverUIState, so no new list is allocated per
        // frame.
        private readonly List<RaycastResult> list = new();
        public bool IsPressCancel => InputManager.Instance.PlayerInputControl.StaticBind.Back.IsPressed();
        public bool IsPressControl => InputManager.Instance.PlayerInputControl.StaticBind.Control.IsPressed();

        private bool isPressCopy = false;
        // Reads true while Control is held or while the flag has been set from outside. The setter
        // only changes the flag, and it stays set until it is cleared.
        public bool IsPressCopy { get => InputManager.Instance.PlayerInputControl.StaticBind.Control.IsPressed() || isPressCopy; set => isPressCopy = value; }
        public bool IsPressShift => InputManager.Instance.PlayerInputControl.StaticBind.Shift.IsPressed();
        public bool IsShiftDown => InputManager.Instance.PlayerInputControl.StaticBind.Shift.WasPressedThisFrame();
        public bool IsShiftUp => InputManager.Instance.PlayerInputControl.StaticBind.Shift.WasReleasedThisFrame();

        public bool LeftButtonDown => Mouse.current?.leftButton?.wasPressedThisFrame == true;
        public bool RightButtonDown => Mouse.current?.rightButton?.wasPressedThisFrame == true;
        public bool LeftOrRightButtonDown => LeftButtonDown || RightButtonDown;
        public bool RightOrMiddleButtonDown => RightButtonDown || MiddleButtonDown;
        public bool AnyButtonDown => LeftButtonDown || RightButtonDown || MiddleButtonDown;
        public bool MiddleButtonDown => Mouse.current?.middleButton?.wasPressedThisFrame == true;

        public bool LeftButtonPress => Mouse.current?.leftButton?.isPressed == true;
        public bool RightButtonPress => Mouse.current?.rightButton?.isPressed == true;
        public bool MiddleButtonPress => Mouse.current?.middleButton?.isPressed == true;

        public bool LeftButtonUp => Mouse.current?.leftButton?.wasReleasedThisFrame == true;
        public bool RightButtonUp => Mouse.current?.rightButton?.wasReleasedThisFrame == true;
        public bool MiddleButtonUp => Mouse.current?.middleButton?.wasReleasedThisFrame == true;

        public Vector2 MousePosition => Mouse.current?.position?.ReadValue() ?? Vector2.zero;
        public Vector2 Scroll => Mouse.current?.scroll?.ReadValue() ?? Vector2.zero;

        // Index 0 is left, 1 is right and 2 is middle; any other index gives false. The same
        // mapping is used by IsMouseButtonPress and IsMouseButtonUp.
        public bool IsMouseButtonDown(int button) => button switch
        {
            0 => LeftButtonDown,
            1 => RightButtonDown,
            2 => MiddleButtonDown,
            _ => false
        };

        public bool IsMouseButtonPress(int button) => button switch
        {
            0 => LeftButtonPress,
            1 => RightButtonPress,
            2 => MiddleButtonPress,
            _ => false
        };

        public bool IsMouseButtonUp(int button) => button switch
        {
            0 => LeftButtonUp,
            1 => RightButtonUp,
            2 => MiddleButtonUp,
            _ => false
        };

        // Digit1 to Digit9 are consecutive in the Key enum, so digit 3 maps to Key.Digit1 + 2,
        // which is Digit3. Digit0 comes after Digit9 rather than before Digit1, so it is handled
        // on its own.
        public bool IsPressDigit(int digit)
        {
            if (digit is < 0 or > 9)
                return false;
            if (digit == 0)
                return Keyboard.current[Key.Digit0].isPressed;
            return Keyboard.current[Key.Digit1 + digit - 1].isPressed;
        }

        public event Action OnCancel;

        public event Action<bool> OnRotateObject;
        
        public event Action<bool, float> OnRotateHView;
        public event Action<bool, float> OnRotateVView;
        public event Action<Vector2> OnMoveView;
        public event Action<int> OnZoomView;
        public event Action<bool> OnControlFloor;

        public event Action OnRemoveObject;

        public event Action<int> OnControlTime;

        public event Action OnOpenBag;

        public event Action OnInteract;

        public event Action OnChangeWall;
		// Built in OnCreate and reused by each raycast. Only its positions are rewritten each
		// frame.
		PointerEventData pointerEventData;
		protected override void OnCreate(){
            base.OnCreate();
            pointerEventData = new PointerEventData(EventSystem.current);
		}

		public void OnUpdate(float dt)
        {
            // Runs first so that handlers fired later in this frame read up-to-date IsOnUI and
            // IsOnSceneUI values.
            UpdateOverUIState();
            
            bool isEditingText = IsEditingInputField;
            var inputManager = InputManager.Instance.PlayerInputControl;
            var staticBind = inputManager.StaticBind;
            var dynamicBind = inputManager.DynamicBind;

            // Cancel fires even while a text field is being edited, so Back still works there.
            // Every other action is skipped by the return below.
            if (staticBind.Back.WasPressedThisFrame()) OnCancel?.Invoke();
            if (isEditingText) return;
            
            if (dynamicBind.ChangeWall.WasPressedThisFrame()) OnChangeWall?.Invoke();
            if (dynamicBind.OpenBag.WasPressedThisFrame()) OnOpenBag?.Invoke();
            if (dynamicBind.Interact.WasPressedThisFrame()) OnInteract?.Invoke();
            if (dynamicBind.RemoveObject.WasPressedThisFrame()) OnRemoveObject?.Invoke();

            //视角旋转
            if (dynamicBind.RotateViewLeft.IsPressed())
                OnRotateHView?.Invoke(false, 1);
            else if (dynamicBind.RotateViewRight.IsPressed())
                OnRotateHView?.Invoke(true, 1);
            //物体旋转
            if (dynamicBind.RotateObjectLeft.WasPressedThisFrame()) OnRotateObject?.Invoke(false);
            else if (dynamicBind.RotateObjectRight.WasPressedThisFrame()) OnRotateObject?.Invoke(true);
            
            //楼层控制
            if (dynamicBind.FloorDown.WasPressedThisFrame()) OnControlFloor?.Invoke(false);
            else if (dynamicBind.FloorUp.WasPressedThisFrame()) OnControlFloor?.Invoke(true);

            //时间控制
            if (staticBind.SwitchTimeMode.WasPressedThisFrame()) OnControlTime?.Invoke(0);
            else if (staticBind.TimeSpeed1.WasPressedThisFrame()) OnControlTime?.Invoke(1);
            else if (staticBind.TimeSpeed2.WasPressedThisFrame()) OnControlTime?.Invoke(2);
            else if (staticBind.TimeSpeed4.WasPressedThisFrame()) OnControlTime?.Invoke(4);
            else if (staticBind.TimeSpeed5.WasPressedThisFrame()) OnControlTime?.Invoke(5);

            //视角移动和缩放
            if (staticBind.Control.IsPressed())
            {
                // With Control held, Move zooms only on the frame it is pressed, and only when its
                // vertical part exceeds 0.5 in size. For example, (0.2, 0.9) zooms in by 1, while
                // (0.9, 0.3) does nothing. Without Control, a held Move sends its raw vector every
                // frame.
                if (staticBind.Move.WasPressedThisFrame())
                {
                    var moveInput = staticBind.Move.ReadValue<Vector2>();
                    if (Mathf.Abs(moveInput.y) > 0.5f)
                    {
                        if (moveInput.y > 0)
                            OnZoomView?.Invoke(1);
                        else
                            OnZoomView?.Invoke(-1);
                    }
                }
            }
            else if (staticBind.Move.IsPressed())
            {
                var moveInput = staticBind.Move.ReadValue<Vector2>();
                OnMoveView?.Invoke(moveInput);
            }
        }
        
        // Both flags are static and are rewritten by every OnUpdate through UpdateOverUIState.
        public static bool IsOnUI;
        public static bool IsOnSceneUI;
        
        private void UpdateOverUIState()
        {
            //point is not work for gamepad.
            if (InputUtil.IsGamepad(Singleton<FocusManager>.Instance.InputDeviceType))
            {
                IsOnUI = false;
            }
            else if (EventSystem.current.IsPointerOverGameObject())
                IsOnUI = true;
            else
                IsOnUI = false;
            
            // IsOnSceneUI becomes true only when the first hit that has a live gameObject is
            // tagged SceneUI. Hits [SceneUI panel, button] give true, while [button, SceneUI
            // panel] give false because the loop breaks on the first untagged hit.
            IsOnSceneUI = false;
            Vector2 position = MousePosition;
            pointerEventData.pressPosition = position;
            pointerEventData.position = position;
            EventSystem.current.RaycastAll(pointerEventData, list);
            
            if (list.Count > 0)
                for (int i = 0; i < list.Count; i++)
                    if (list[i].gameObject)
                    {
                        if (!list[i].gameObject.CompareTag("SceneUI"))
                            break;
                        IsOnSceneUI = true;
                        return;
                    }
        }

        // These methods raise the same events as OnUpdate for callers that are not using the bound
        // keys.
        public void NotifyMoveView(Vector2 moveInput) => OnMoveView?.Invoke(moveInput);
        public void NotifyRotateHView(bool isRight, float modify) => OnRotateHView?.Invoke(isRight, modify);
        public void NotifyRotateVView(bool isUp, float modify) => OnRotateVView?.Invoke(isUp, modify);
        // Maps the bool to the +1 or -1 that the keyboard zoom path also sends.
        public void NotifyZoomView(bool isZoomIn) => OnZoomView?.Invoke(isZoomIn ? 1 : -1);
        
        // True only when an EventSystem exists, it has a selected object, and that object carries
        // a TMP_InputField.
        public static bool IsEditingInputField {
            get {
                if (EventSystem.current == null)
                    return false;

                var go = EventSystem.current.currentSelectedGameObject;
                if (!go)
                    return false;

                return go.TryGetComponent<TMP_InputField>(out _);
            }
        }
    }
}
