/*
 * Binds a Back button to clearing the map selection, and lets this controller become active only
 * while the object inspector is not in its sub-state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using FrameworkNs;

using ProjectSchoolNs.WorldNs;

using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.InputNs.ActionBindNs;

using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs.FocusNs
{
  [AddComponentMenu("FC/CancelObjectInspectorFC")]
  public class CancelObjectInspectorFC : FocusController
  {
	[SerializeField]
	protected KeyConfigRef<ButtonKeyConfig> keyConfig = new KeyConfigRef<ButtonKeyConfig>()
	{
	  KeyConfig = new ButtonKeyConfig(ButtonKeyType.Back, new I18nText("返回"))
	};
	private IActionBindHandle<ButtonAB> buttonHandle;

    /// <summary>
    /// Reads the static flag that PushObjectInspectorFC sets when its sub-container activates and
    /// clears when it fully deactivates.
    /// </summary>
    public override bool CanActive => base.CanActive && !PushObjectInspectorFC.IsSubState;

    protected override void OnInitController()
	{
	  this.buttonHandle = this.ReqActionBind<ButtonAB>(true);
	  this.buttonHandle.ActionBind.Init(this.keyConfig);
	  this.buttonHandle.ActionBind.SetCallback(new BaseButtonAB.ClickEvent(this.OnTrigger));
	}

	private void OnTrigger()
	{
      Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
	}
  }
}
