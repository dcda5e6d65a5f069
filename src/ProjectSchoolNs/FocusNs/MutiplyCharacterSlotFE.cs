/*
 * Binds a Confirm button to open the character slot's selection box, acting as the focus proxy for
 * UI_CharacterSlot_Mutiply through its "component" field.
 */
using UnityEngine;

using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.FocusNs
{
  [AddComponentMenu("FE/MutiplyCharacterSlotFE")]
  [FocusProxyTarget(typeof (UI_CharacterSlot_Mutiply), ComponentField = "component")]
  public class MutiplyCharacterSlotFE : ComponentFE<UI_CharacterSlot_Mutiply>
  {
    [SerializeField]
    protected KeyConfigRef<ButtonKeyConfig> selectCharacterKeyConfig = new KeyConfigRef<ButtonKeyConfig>()
    {
      KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("选择人员"))
    };
    private IActionBindHandle<ButtonAB> selectCharacterButtonHandle;

    protected override void OnInitController()
    {
      this.selectCharacterButtonHandle = this.ReqActionBind<ButtonAB>(true);
      this.selectCharacterButtonHandle.ActionBind.Init(this.selectCharacterKeyConfig);
      this.selectCharacterButtonHandle.ActionBind.SetCallback(new BaseButtonAB.ClickEvent(this.OnTriggerSelectCharacter));
    }

    private void OnTriggerSelectCharacter()
    {
      // Unity's == null also catches a destroyed slot.
      if (this.component == null)
        return;
      this.component.OpenSelectBox();
    }
  }
}
