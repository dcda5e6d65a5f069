/*
 * Closes the SelectBoxBase this controller drives when the Back button fires. The button is bound
 * once in OnInitController from a KeyConfigRef, which defaults to Back with a description text.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;

namespace ProjectSchoolNs.FocusNs
{
    [UnityEngine.AddComponentMenu("FC/CloseSelectBoxBaseFC")]
    [FocusProxyTarget(typeof(SelectBoxBase))]
    public class CloseSelectBoxBaseFC : FocusController<SelectBoxBase>
    {
        [UnityEngine.SerializeField] protected KeyConfigRef<ButtonKeyConfig> buttonKCR = new KeyConfigRef<ButtonKeyConfig>(new ButtonKeyConfig
        {
            KeyType = ButtonKeyType.Back,
            ActionDescriptionInfo = new ActionDescriptionInfo
            {
                DescI18n = new I18nText("关闭选择")
            }
        });

        IActionBindHandle<ButtonAB> buttonHandle;

        protected override void OnInitController()
        {
            buttonHandle = this.ReqActionBind<ButtonAB>(true);
            buttonHandle.ActionBind.Init(buttonKCR);
            buttonHandle.ActionBind.SetCallback(OnTrigger);
        }

        void OnTrigger()
        {
            // Skips the close when no live component is assigned.
            if (component)
            {
                component.Close();
            }
        }
    }
}
