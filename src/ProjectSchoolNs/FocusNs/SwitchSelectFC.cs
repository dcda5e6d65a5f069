/*
 * Focus controller that binds up to two buttons to a focus element container: the negative button
 * selects the previous element and the positive button the next. Each binding is configured either
 * from the older ButtonKeyConfig fields or from the KeyConfigRef fields, depending on
 * UseNewKeyConfig. On enable, each existing binding's interactable state is tied to the container.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/SwitchSelectFC")]
    [FocusProxyTarget(typeof(CommonFEC))]
    public class SwitchSelectFC : FocusController
    {
        [SerializeField]
        [InitComponent]
        protected FocusElementContainer focusElementContainer;

        /// <summary>
        /// Older config, used for the negative binding only while UseNewKeyConfig is false.
        /// </summary>
        [SerializeField]
        protected ButtonKeyConfig negativeButtonKeyConfig = new ();

        [SerializeField]
        protected bool useNegative;

        /// <summary>
        /// By default only the positive binding is created; the negative one stays off until
        /// useNegative is set.
        /// </summary>
        [SerializeField]
        protected bool usePositive = true;

        [SerializeField]
        protected ButtonKeyConfig positiveButtonKeyConfig = new ();

        /// <summary>
        /// Chooses which pair of configs OnInitController reads. Assigning either KeyConfigRef
        /// property sets it to true.
        /// </summary>
        [SerializeField]
        public bool UseNewKeyConfig;

        [SerializeField]
        protected KeyConfigRef<ButtonKeyConfig> negativeKeyConfig = new ()
        {
            KeyConfig = new ButtonKeyConfig()
        };

        [SerializeField]
        protected KeyConfigRef<ButtonKeyConfig> positiveKeyConfig = new ()
        {
            KeyConfig = new (ButtonKeyType.Special2, new I18nText("切换"))
        };

        protected IActionBindHandle<ButtonAB> negativeActionBindHandle;

        protected IActionBindHandle<ButtonAB> positiveActionBindHandle;

        public FocusElementContainer FocusElementContainer
        {
            get => focusElementContainer;
            set => focusElementContainer = value;
        }

        public KeyConfigRef<ButtonKeyConfig> NegativeKeyConfig
        {
            get => negativeKeyConfig;
            set
            {
                // Setting one ref switches both bindings to the ref configs, so the other side's
                // ref is used as well, even if it was never assigned.
                negativeKeyConfig = value;
                UseNewKeyConfig = true;
            }
        }

        public KeyConfigRef<ButtonKeyConfig> PositiveKeyConfig
        {
            get => positiveKeyConfig;
            set
            {
                positiveKeyConfig = value;
                UseNewKeyConfig = true;
            }
        }

        public bool UseNegative
        {
            get => useNegative;
            set => useNegative = value;
        }

        public bool UsePositive
        {
            get => usePositive;
            set => usePositive = value;
        }

        protected override void OnInitController()
        {
            // A handle is requested only when its flag is set, so a disabled side leaves its
            // handle null.
            if (useNegative)
            {
                negativeActionBindHandle = ReqActionBind<ButtonAB>();
                if (UseNewKeyConfig)
                {
                    negativeActionBindHandle.ActionBind.Init(negativeKeyConfig);
                }
                else
                {
                    negativeActionBindHandle.ActionBind.Init(negativeButtonKeyConfig);
                }
                negativeActionBindHandle.ActionBind.SetCallback(OnInternalTriggerNegative);
            }
            if (usePositive)
            {
                positiveActionBindHandle = ReqActionBind<ButtonAB>();
                if (UseNewKeyConfig)
                {
                    positiveActionBindHandle.ActionBind.Init(positiveKeyConfig);
                }
                else
                {
                    positiveActionBindHandle.ActionBind.Init(positiveButtonKeyConfig);
                }
                positiveActionBindHandle.ActionBind.SetCallback(OnInternalTriggerPositive);
            }
        }

        protected override void OnEnableController()
        {
            // The null-conditional calls skip any binding that was never requested because its
            // flag was off.
            negativeActionBindHandle?.ActionBind.SetInteractable(focusElementContainer);
            positiveActionBindHandle?.ActionBind.SetInteractable(focusElementContainer);
        }

        protected virtual void OnInternalTriggerNegative(ButtonEventArgs eventArgs)
        {
            focusElementContainer.SelectPrevious();
        }

        protected virtual void OnInternalTriggerPositive(ButtonEventArgs eventArgs)
        {
            focusElementContainer.SelectNext();
        }

    }
}
