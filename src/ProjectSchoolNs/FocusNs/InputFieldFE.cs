/*
 * Drives a legacy or TextMeshPro input field from focus and gamepad input. A confirm binding on
 * this element pushes a private virtual sub-container, activates the field and opens the platform
 * gamepad text input. While editing, the clear, submit and back bindings registered on that
 * sub-container's virtual controller act on the field through the InputFieldInvokeHandle. Entering
 * the sub-container locks device switching and registers this element as the sub-container locker.
 * The back path, the field's own submit event and OnDisable each release the device-change lock
 * with this same element as key.
 */
using System;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/InputFieldFE")]
    [FocusProxyTarget(typeof(InputField), typeof(TMP_InputField))]
    public class InputFieldFE : SelectableFE
    {
        /// <summary>
        /// Serialized by reference so the Inspector can hold either concrete handle subtype;
        /// OnInitController and OnConfirm dereference it directly, so it has to be assigned before
        /// the controller initialises.
        /// </summary>
        [SerializeReference]
        private InputFieldInvokeHandle inputFieldInvokeHandle;
        /// <summary>
        /// This config is bound on the element's own controller; the clear, submit and exit configs
        /// below are bound on virtualFocusController instead.
        /// </summary>
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> enterKeyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("输入"))
        };
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> clearKeyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Special2, new I18nText("清空")),
        };
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> submitKeyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("提交"))
        };
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> exitKeyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Back, new I18nText("返回"))
        };
        
        private IFocusContainer focusContainer;

        /// <summary>
        /// Only confirmHandle is requested from this element itself; the other three come from
        /// virtualFocusController, so they belong to the pushed sub-container.
        /// </summary>
        private IActionBindHandle<ButtonAB> confirmHandle;
        private IActionBindHandle<ButtonAB> clearHandle;
        private IActionBindHandle<ButtonAB> submitHandle;
        private IActionBindHandle<ButtonAB> backHandle;
        
        /// <summary>
        /// Created lazily in OnInitController; the null checks there keep the same instance if
        /// initialisation runs more than once.
        /// </summary>
        private VirtualFocusSubContainer virtualFocusSubContainer;
        private VirtualFocusController virtualFocusController;

        public InputFieldInvokeHandle InputFieldInvokeHandle
        {
            get => inputFieldInvokeHandle;
            // The setter ignores the same instance. During play it releases the old handle's
            // listener before swapping and initialises the new one, so only the current handle
            // forwards onSubmit; in edit mode it only stores the reference.
            set
            {
                if (ReferenceEquals(inputFieldInvokeHandle, value))
                {
                    return;
                }
                if (Application.isPlaying)
                {
                    inputFieldInvokeHandle?.Release();
                }
                inputFieldInvokeHandle = value;
                if (Application.isPlaying)
                {
                    inputFieldInvokeHandle?.Init();
                }
            }
        }
        
        protected override void Awake()
        {
            base.Awake();
            if (!Application.isPlaying)
            {
                return;
            }
            
            // Edit mode returns early, so no listener is attached to the field outside play.
            inputFieldInvokeHandle?.Init();
        }
        
        protected override void OnInitController()
        {
            // The container is looked up from this transform's hierarchy, and the virtual
            // sub-container is initialised against it below.
            focusContainer = FocusUtil.GetFocusContainer(transform);

            if (virtualFocusController == null)
            {
                virtualFocusController = new VirtualFocusController();
            }

            // Copies this element's validMask so the virtual controller uses the same mask.
            virtualFocusController.ValidMask = validMask;
            
            // A submit reported by the field itself leaves the editing state through
            // SubmitCallback.
            inputFieldInvokeHandle.OnSubmit += SubmitCallback;

            if (virtualFocusSubContainer == null)
            {
                virtualFocusSubContainer = new VirtualFocusSubContainer();
            }

            virtualFocusSubContainer.Init(focusContainer);
            virtualFocusSubContainer.FocusSubContainerContext.FocusControllers.Add(virtualFocusController);
            // These handlers keep the device-change lock and the sub-container locker in step with
            // the sub-container's activity.
            virtualFocusSubContainer.OnContainerActive += OnSubContainerActive;
            virtualFocusSubContainer.OnContainerDeactive += OnSubContainerDeactive;
            
            confirmHandle = ReqActionBind<ButtonAB>();
            confirmHandle.ActionBind.Init(enterKeyConfig);
            confirmHandle.ActionBind.SetCallback(OnConfirm);

            clearHandle = virtualFocusController.ReqActionBind<ButtonAB>();
            clearHandle.ActionBind.Init(clearKeyConfig);
            clearHandle.ActionBind.SetCallback(OnClear);

            submitHandle = virtualFocusController.ReqActionBind<ButtonAB>();
            submitHandle.ActionBind.Init(submitKeyConfig);
            submitHandle.ActionBind.SetCallback(OnSubmit);
            
            backHandle = virtualFocusController.ReqActionBind<ButtonAB>();
            backHandle.ActionBind.Init(exitKeyConfig);
            backHandle.ActionBind.SetCallback(OnBack);
        }

        private void SubmitCallback()
        {
            OnBack();
        }
        
        private void OnSubContainerActive(bool fromStack)
        {
            // Locks with this element as key; OnSubContainerDeactive, OnBack and OnDisable unlock
            // with the same key.
            Singleton<FocusManager>.Instance.DeviceChangeLock.Lock(this);
            SingletonSubContainer.SetLocker(this);
        }

        private void OnSubContainerDeactive(bool toStack)
        {
            Singleton<FocusManager>.Instance.DeviceChangeLock.Unlock(this);
            SingletonSubContainer.UnsetLocker(this);
        }
        
        /// <summary>
        /// Hides the gamepad text input and releases both locks even when the sub-container was
        /// never popped, so disabling the element mid-edit does not leave device switching locked.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            
            if (!Application.isPlaying)
            {
                return;
            }

            Framework.DistributeChannel.Current.HideGamepadTextInput();
            
            Singleton<FocusManager>.Instance.DeviceChangeLock.Unlock(this);
            SingletonSubContainer.UnsetLocker(this);
        }

        private void OnClear()
        {
            inputFieldInvokeHandle?.Clear();
        }

        /// <summary>
        /// Builds a left-button pointer event so the field's OnSubmit receives what looks like a
        /// normal left click.
        /// </summary>
        private void OnSubmit()
        {
            var eventData = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
            };
            
            inputFieldInvokeHandle?.Submit(eventData);
        }

        /// <summary>
        /// Order: hide the platform keyboard, stop editing, pop the virtual sub-container, then
        /// unlock device switching.
        /// </summary>
        private void OnBack()
        {
            Framework.DistributeChannel.Current.HideGamepadTextInput();
            
            inputFieldInvokeHandle.DeactivateInputField();
            virtualFocusSubContainer.Pop();
            
            Singleton<FocusManager>.Instance.DeviceChangeLock.Unlock(this);
        }
        
        private void OnConfirm()
        {
            // The sub-container is pushed before the field is activated, so the clear, submit and
            // back bindings are on top while editing.
            virtualFocusSubContainer.Push();
            inputFieldInvokeHandle.ActivateInputField();

            // Default character cap passed to the platform text input when no length-limit
            // validator is found.
            uint maxLimit = 256;

            if (TryGetComponent(out InputFieldValidator inputFieldValidator))
            {
                // Every length-limit validator overwrites maxLimit, so the last one enumerated
                // wins; for example, limits of 50 and then 20 give 20.
                foreach (IInputFieldValidate inputFieldValidate in inputFieldValidator.InputFieldValidates)
                {
                    if (inputFieldValidate is InputFieldValidateLengthLimit validateLengthLimit)
                    {
                        maxLimit = Math.Max(0, (uint) validateLengthLimit.MaxLimit);
                    }
                }
            }
            
            // The platform input starts from the current text; its callback writes the entered
            // string back into the field and submits it with null event data.
            Framework.DistributeChannel.Current.ShowGamepadTextInput(inputFieldInvokeHandle.Text, false,
                true, null, maxLimit, str =>
                {
                    inputFieldInvokeHandle.Text = str;
                    inputFieldInvokeHandle.Submit(null);
                });
        }
    }
}
