/*
 * Mirrors whether the copy button is held into the input module's IsPressCopy flag while this
 * free-focus controller runs, and clears that flag on disable so it does not stay set after the
 * controller stops receiving input.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;

namespace ProjectSchoolNs.FocusNs
{
    [UnityEngine.AddComponentMenu("FE/ClassScheduleFreeFocusFC")]
    public class ClassScheduleFreeFocusFC : FreeFocusFC
    {
        /// <summary>
        /// Defaults the copy action to the left-stick press with a description text; because the
        /// field is serialized, the inspector value replaces this default.
        /// </summary>
        [UnityEngine.SerializeField] protected KeyConfigRef<ButtonKeyConfig> copyKeyConfig = new KeyConfigRef<ButtonKeyConfig>
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.LeftStickPress, new I18nText("复制课程"))
        };

        protected IActionBindHandle<ButtonAB> copyHandle;

        protected override void OnInitController()
        {
            base.OnInitController();
            copyHandle = this.ReqActionBind<ButtonAB>(true);
            copyHandle.ActionBind.Init(copyKeyConfig);
            copyHandle.ActionBind.SetHandler(new BaseButtonAB.ClickIH(OnCopyStateChanged));
        }

        protected override void OnDisableController()
        {
            Module<InputModule>.Instance.IsPressCopy = false;
            base.OnDisableController();
        }

        private void OnCopyStateChanged(bool isPress)
        {
            Module<InputModule>.Instance.IsPressCopy = isPress;
        }
    }
}
