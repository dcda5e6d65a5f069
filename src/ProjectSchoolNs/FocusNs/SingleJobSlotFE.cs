/*
 * Gives a single job slot UI three button bindings. Confirm opens its select list, left stick
 * press renames the job when the UI has a rename button, and right stick press relieves the
 * current character. The relieve binding is requested with false, switched each frame in Update
 * from whether the current job slot has members, and shut down on disable.
 */
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/SingleJobSlotFE")]
    [FocusProxyTarget(typeof(UI_JobSlotSingleV2), ComponentField = nameof(component))]
    public class SingleJobSlotFE : ComponentFE<UI_JobSlotSingleV2>
    {
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> selectCharacterKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("选择人员")) };
        
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> changeNameKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.LeftStickPress, new I18nText("修改职业名称")) };
        
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> relieveCharacterKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.RightStickPress, new I18nText("解任人员")) };
        
        private IActionBindHandle<ButtonAB> selectCharacterButtonHandle;
        private IActionBindHandle<ButtonAB> changeNameButtonHandle;
        private IActionBindHandle<ButtonAB> relieveCharacterButtonHandle;

        protected override void OnInitController()
        {
            selectCharacterButtonHandle = this.ReqActionBind<ButtonAB>();
            selectCharacterButtonHandle.ActionBind.Init(selectCharacterKeyConfig);
            selectCharacterButtonHandle.ActionBind.SetCallback(OnTriggerSelectCharacter);

            // Uses Unity's object truth test: a missing or destroyed rename button skips this
            // binding and leaves changeNameButtonHandle null.
            if (component.renameButton)
            {
                changeNameButtonHandle = this.ReqActionBind<ButtonAB>();
                changeNameButtonHandle.ActionBind.Init(changeNameKeyConfig);
                changeNameButtonHandle.ActionBind.SetCallback(OnTriggerChangeName);
            }

            relieveCharacterButtonHandle = this.ReqActionBind<ButtonAB>(false);
            relieveCharacterButtonHandle.ActionBind.Init(relieveCharacterKeyConfig);
            relieveCharacterButtonHandle.ActionBind.SetCallback(OnTriggerRelieveCharacter);
        }

        protected override void OnDisableController()
        {
            // Only the relieve binding is shut down here, since it is the one Update switches on.
            relieveCharacterButtonHandle.Shutdown();
        }

        private void OnTriggerRelieveCharacter()
        {
            component.RelieveCharacter();
        }

        private void OnTriggerChangeName()
        {
            component.OnClickChangeName();
        }

        private void OnTriggerSelectCharacter()
        {
            component.OpenSelectList();
        }

        private void Update()
        {
            if (!isEnabled) return;
            // If CurrentJobSlot is null, null > 0 is false and the binding is shut down. One or
            // more members turns it on.
            relieveCharacterButtonHandle.SetupOrShutdown(component && component.CurrentJobSlot?.MemberCount > 0);
        }
    }
}
