/*
 * Binds a button key that pops a focus sub-container and then raises a serialized UnityEvent. The
 * component holds two key configuration fields, and OnInitController uses keyConfig when
 * UseNewKeyConfig is true and buttonKeyConfig otherwise, so only one of them affects the binding.
 * subContainer has to be assigned before a press, since the trigger calls Pop on it directly.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/PopFocusSubContainerFC")]
    public class PopFocusSubContainerFC : FocusController
    {
        /// <summary>
        /// Used for the binding only while UseNewKeyConfig is false, which is its default.
        /// </summary>
        [SerializeField] 
        private ButtonKeyConfig buttonKeyConfig = new()
        {
            KeyType = ButtonKeyType.Back,
            ActionDescriptionInfo = new ActionDescriptionInfo
            {
                DescI18n = new I18nText("返回")
            }
        };
        
        /// <summary>
        /// Used for the binding only while UseNewKeyConfig is true.
        /// </summary>
        [SerializeField] 
        protected KeyConfigRef<ButtonKeyConfig> keyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Back, new I18nText("返回"))
        };
        
        [SerializeField, InitComponent(InitComponentAttribute.FindType.Child)]
        private FocusSubContainer subContainer;

        [SerializeField]
        protected UnityEvent onTrigger = new();

        //兼容上一个版本设置
        [SerializeField]
        public bool UseNewKeyConfig = false;
        
        private IActionBindHandle<ButtonAB> actionBindHandle;

        public UnityEvent OnTrigger => onTrigger;

        public FocusSubContainer SubContainer
        {
            get => subContainer;
            set => subContainer = value;
        }
        
        protected override void OnInitController()
        {
            actionBindHandle = ReqActionBind<ButtonAB>();
            // The config is chosen once, at init; changing UseNewKeyConfig afterwards does not
            // rebind the key.
            if (UseNewKeyConfig)
            {
                actionBindHandle.ActionBind.Init(keyConfig);
            }
            else
            {
                actionBindHandle.ActionBind.Init(buttonKeyConfig);
            }
            
            actionBindHandle.ActionBind.SetCallback(OnInternalTrigger);
        }

        /// <summary>
        /// Pop runs before the UnityEvent, so listeners already see the sub-container popped.
        /// </summary>
        private void OnInternalTrigger(ButtonEventArgs eventArgs)
        {
            subContainer.Pop();
            OnTrigger?.Invoke();
        }
    }
}
