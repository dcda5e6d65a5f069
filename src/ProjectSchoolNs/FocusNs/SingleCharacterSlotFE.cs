/*
 * Binds the confirm-type button to opening the character select list of the single-character slot
 * UI that this element proxies.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/SingleCharacterSlotFE")]
    [FocusProxyTarget(typeof(SingleCharacterSlotUI), ComponentField = nameof(component))]
    public class SingleCharacterSlotFE : ComponentFE<SingleCharacterSlotUI>
    {
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> selectCharacterKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("选择人员")) };

        private IActionBindHandle<ButtonAB> selectCharacterButtonHandle;
        
        protected override void OnInitController()
        {
            // Requested with the default argument and never shut down in this class, so it has no
            // Update gating like the relieve bindings in the job slot elements.
            selectCharacterButtonHandle = this.ReqActionBind<ButtonAB>();
            selectCharacterButtonHandle.ActionBind.Init(selectCharacterKeyConfig);
            selectCharacterButtonHandle.ActionBind.SetCallback(OnTriggerSelectCharacter);
        }
        
        private void OnTriggerSelectCharacter()
        {
            component.OpenSelectList();
        }
    }
}
