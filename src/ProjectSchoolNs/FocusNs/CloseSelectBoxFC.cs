/*
 * Closes a SelectBox when the Back button fires, like CloseSelectBoxBaseFC. The target is held in
 * its own serialized selectBox field, which the proxy attribute names and the SelectBox property
 * lets other code replace. The key config is stored directly instead of through a KeyConfigRef.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.FocusNs
{
    [UnityEngine.AddComponentMenu("FC/CloseSelectBoxFC")]
    [FocusProxyTarget(typeof(UINs.SelectBoxNs.SelectBox), ComponentField = "selectBox")]
    public class CloseSelectBoxFC : FocusController
    {
        [UnityEngine.SerializeField] private UINs.SelectBoxNs.SelectBox selectBox;

        [UnityEngine.SerializeField] protected ButtonKeyConfig buttonKeyConfig = new ButtonKeyConfig
        {
            KeyType = ButtonKeyType.Back,
            ActionDescriptionInfo = new ActionDescriptionInfo
            {
                DescI18n = new I18nText("关闭选择")
            }
        };

        IActionBindHandle<ButtonAB> buttonHandle;

        public UINs.SelectBoxNs.SelectBox SelectBox
        {
            get => selectBox;
            set => selectBox = value;
        }

        protected override void OnInitController()
        {
            buttonHandle = this.ReqActionBind<ButtonAB>(true);
            buttonHandle.ActionBind.Init(buttonKeyConfig);
            buttonHandle.ActionBind.SetCallback(OnTrigger);
        }

        void OnTrigger()
        {
            // Nothing happens while selectBox is unset, so the property may be assigned after
            // init.
            if (selectBox)
            {
                selectBox.Close();
            }
        }
    }
}
