/*
 * Configures a base navigate bind from a pair of button inputs, one for the negative direction and
 * one for the positive. A preset NavigateKeyType picks a fixed pair such as the shoulders or a
 * stick axis, while Custom uses two arbitrary button keys stored in this bind. GetInputActions
 * resolves either case through ButtonAB.GetButtonInputAction each time it is called. Callers can
 * gate each direction through CanUseFunc and can raise OnNavigateStateChanged through
 * NotifyStateChanged. With no other handler, the bind uses an interval-trigger handler.
 */
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public class NavigateAB : BaseNavigateAB
    {
        /// <summary>
        /// Raised only when NotifyStateChanged is called; nothing in this class calls that method
        /// itself.
        /// </summary>
        public event System.Action OnNavigateStateChanged;
        public void NotifyStateChanged()
        {
            OnNavigateStateChanged?.Invoke();
        }
        private NavigateKeyType keyType;
        public NavigateKeyType KeyType => keyType;
        /// <summary>
        /// Set only by the Custom Init and read only when keyType is Custom.
        /// </summary>
        ButtonKeyType negativeKeyType;
        ButtonKeyType positiveKeyType;


        /// <summary>
        /// Receives true when asked about the positive direction and false for the negative one;
        /// when it is unset, both CanUse properties report true.
        /// </summary>
        public System.Func<bool, bool> CanUseFunc { get; set; }
        public bool CanUseNegative
        {
            get
            {
                if (CanUseFunc == null) return true;
                return CanUseFunc.Invoke(false);
            }
        }
        public bool CanUsePositive
        {
            get
            {
                if (CanUseFunc == null) return true;
                return CanUseFunc.Invoke(true);
            }
        }

        public void Init(KeyConfigRef<NavigateKeyConfig> keyConfig)
        {
            Init(keyConfig.GetKeyConfig());
            // Flag comes from the reference and is applied after the config.
            Flag = keyConfig.Flag;
        }
        public void Init(NavigateKeyConfig navigateKeyConfig)
        {
            // Custom configs go to the button-pair Init using NegativeKeyType and PositiveKeyType.
            // Every other key type uses the preset Init, which does not store those two keys, so
            // keys from an earlier Custom Init stay in the fields unused.
            if (navigateKeyConfig.KeyType == NavigateKeyType.Custom)
            {
                Init(navigateKeyConfig.NegativeKeyType, navigateKeyConfig.PositiveKeyType,
                    navigateKeyConfig.ActionDescriptionInfo,
                    navigateKeyConfig.NegativeActionDescriptionInfo, navigateKeyConfig.PositiveActionDescriptionInfo);
            }
            else
            {
                Init(navigateKeyConfig.KeyType, navigateKeyConfig.ActionDescriptionInfo,
                    navigateKeyConfig.NegativeActionDescriptionInfo, navigateKeyConfig.PositiveActionDescriptionInfo);
            }
        }
        public void Init(NavigateKeyType keyType, ActionDescriptionInfo actionDescriptionInfo,
            ActionDescriptionInfo negativeDesc, ActionDescriptionInfo positiveDesc)
        {
            this.keyType = keyType;
            this.actionDescriptionInfo = actionDescriptionInfo;
            // Priority is computed from the bind once key type and main description are set; the
            // two direction descriptions are assigned afterwards.
            this.Priority = ActionBindUtil.GetActionBindDefaultPriority(this);

            this.negativeActionDescriptionInfo = negativeDesc;
            this.positiveActionDescriptionInfo = positiveDesc;
        }
        /// <summary>
        /// For a Custom pair, stores the two button keys; their actions are looked up later in
        /// GetInputActions rather than here.
        /// </summary>
        public void Init(ButtonKeyType negativeActionName, ButtonKeyType positiveActionName, ActionDescriptionInfo actionDescriptionInfo,
            ActionDescriptionInfo negativeDesc, ActionDescriptionInfo positiveDesc)
        {
            this.keyType = NavigateKeyType.Custom;
            this.negativeKeyType = negativeActionName;
            this.positiveKeyType = positiveActionName;
            this.actionDescriptionInfo = actionDescriptionInfo;
            this.negativeActionDescriptionInfo = negativeDesc;
            this.positiveActionDescriptionInfo = positiveDesc;
            this.Priority = ActionBindUtil.GetActionBindDefaultPriority(this);
        }

        protected override void GetInputActions(out InputAction negativeAction, out InputAction positiveAction)
        {
            // Actions are resolved on each call from the stored keys, so they depend on
            // playerInputControl at call time.
            if (keyType == NavigateKeyType.Custom)
            {
                negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, negativeKeyType);
                positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, positiveKeyType);
            }
            else
            {
                GetNavigateInputAction(playerInputControl, keyType, out negativeAction, out positiveAction);
            }
        }

        protected override bool TryGetDefaultInteractionHandler(out IActionBindInteractionHandler<BaseNavigateAB> interactionHandler)
        {
            // When no other handler is chosen, the default is the base interval-trigger handler
            // with fixed Interval and Speed settings.
            interactionHandler = new IntervalTriggerIH()
            {
                Interval = new UnityEngine.Vector2(0.2f, 0.05f),
                Speed = 2f,
            };
            return true;
        }

        /// <summary>
        /// Maps a preset to its two actions: negative is the left or down button and positive the
        /// right or up one. For example, DPadUD gives D_Down and D_Up.
        /// </summary>
        public static void GetNavigateInputAction(PlayerInputControl playerInputControl, NavigateKeyType keyType,
            out InputAction negativeAction, out InputAction positiveAction)
        {
            switch (keyType)
            {
                // Nav1 uses the shoulder buttons and Nav2 the triggers.
                case NavigateKeyType.Nav1:
                    {
                        negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.LeftShoulder);
                        positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.RightShoulder);
                    }
                    break;
                case NavigateKeyType.Nav2:
                    {
                        negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.LeftTrigger);
                        positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.RightTrigger);
                    }
                    break;
                case NavigateKeyType.DPadLR:
                    {
                        negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.D_Left);
                        positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.D_Right);
                    }
                    break;
                case NavigateKeyType.DPadUD:
                    {
                        negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.D_Down);
                        positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.D_Up);
                    }
                    break;
                case NavigateKeyType.LeftStickLR:
                    {
                        negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.LS_Left);
                        positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.LS_Right);
                    }
                    break;
                case NavigateKeyType.LeftStickUD:
                    {
                        negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.LS_Down);
                        positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.LS_Up);
                    }
                    break;
                case NavigateKeyType.RightStickLR:
                    {
                        negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.RS_Left);
                        positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.RS_Right);
                    }
                    break;
                case NavigateKeyType.RightStickUD:
                    {
                        negativeAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.RS_Down);
                        positiveAction = ButtonAB.GetButtonInputAction(playerInputControl, ButtonKeyType.RS_Up);
                    }
                    break;
                // Custom returns nulls here because its actions come from the stored button keys
                // in GetInputActions, never from this preset table.
                case NavigateKeyType.Custom:
                default:
                    {
                        negativeAction = null;
                        positiveAction = null;
                    }
                    break;
            }
        }
    }
}
