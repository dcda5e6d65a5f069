/*
 * Lets a GameItemBlock be used by button input by replaying mouse clicks on it: the confirm bind
 * sends a left click and the contraband bind a right click, each as pointer down, up and click. On
 * enable, the contraband bind is set up only when the block has a right-click handler and its
 * current item is contraband. The confirm bind is set up unless useSameKey is on and the
 * contraband bind is active. Enabled binds are reported to the focus system, and both binds are
 * shut down on disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Zennerix.GameItemSystem;

using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.GameItemNs;

namespace ProjectSchoolNs.FocusNs
{
  [FocusProxyTarget(typeof (GameItemBlock))]
  public sealed class GameItemBlockFE : ComponentFE<GameItemBlock>
  {
	[SerializeField]
	private bool useSameKey = false;

	[SerializeField] private KeyConfigRef<ButtonKeyConfig> confirmKCR = new KeyConfigRef<ButtonKeyConfig>();
	[SerializeField] private KeyConfigRef<ButtonKeyConfig> contrabandKCR = new KeyConfigRef<ButtonKeyConfig>();

	private IActionBindHandle<ButtonAB> confirmABH;
	private IActionBindHandle<ButtonAB> contrabandABH;

	private PointerEventData pointerEventData;

	protected override void OnInitController()
	{
	  base.OnInitController();

	  this.confirmABH = this.ReqActionBind<ButtonAB>(false);
	  this.confirmABH.ActionBind.Init(this.confirmKCR);
	  this.confirmABH.ActionBind.OnClick += new BaseButtonAB.ClickEvent(this.OnClickConfirm);


	  this.contrabandABH = this.ReqActionBind<ButtonAB>(false);
	  this.contrabandABH.ActionBind.Init(this.contrabandKCR);
	  this.contrabandABH.ActionBind.OnClick += new BaseButtonAB.ClickEvent(this.OnClickConsumable);
	}

	protected override void OnEnableController()
	{
	  base.OnEnableController();

	  // The bool cast rejects a destroyed block before its fields are read.
	  if ((bool)this.component && this.component.OnRightDelectClick != null && this.component.currentItem != null && this.component.currentItem.isContraband)
		this.contrabandABH.Setup();

	  // This reduces to useSameKey && contraband enabled. With useSameKey on and a contraband
	  // item, confirm is skipped, so only one bind is live for the shared key.
	  if (this.useSameKey && (!this.useSameKey || this.contrabandABH.ActionBind.IsEnabled))
		return;
	  this.confirmABH.Setup();
	}

	protected override void OnGetActionBinds(ICollection<ActionBind> actionBinds)
	{
	  base.OnGetActionBinds(actionBinds);
	  // Only binds set up in OnEnableController are enabled, so each is reported only when it is
	  // live.
	  if (this.confirmABH.ActionBind.IsEnabled)
		actionBinds.Add(this.confirmABH.ActionBind);
	  if (!this.contrabandABH.ActionBind.IsEnabled)
		return;
	  actionBinds.Add(this.contrabandABH.ActionBind);
	}

	protected override void OnDisableController()
	{
	  this.confirmABH.Shutdown();
	  this.contrabandABH.Shutdown();
	  base.OnDisableController();
	}

	private void OnClickConsumable()
	{
	  // One event object is created lazily and shared by both handlers; clickCount and button are
	  // reset on every use.
	  if (this.pointerEventData == null)
		this.pointerEventData = new PointerEventData(EventSystem.current);
	  this.pointerEventData.clickCount = 1;
	  this.pointerEventData.button = PointerEventData.InputButton.Right;
	  // Nothing is sent if the block has been destroyed.
	  if (!(bool) this.component)
		return;
	  ExecuteEvents.Execute<IPointerDownHandler>(this.component.gameObject, this.pointerEventData, ExecuteEvents.pointerDownHandler);
	  ExecuteEvents.Execute<IPointerUpHandler>(this.component.gameObject, this.pointerEventData, ExecuteEvents.pointerUpHandler);
	  ExecuteEvents.Execute<IPointerClickHandler>(this.component.gameObject, this.pointerEventData, ExecuteEvents.pointerClickHandler);
	}

	private void OnClickConfirm()
	{
	  if (this.pointerEventData == null)
		this.pointerEventData = new PointerEventData(EventSystem.current);
	  this.pointerEventData.clickCount = 1;
	  this.pointerEventData.button = PointerEventData.InputButton.Left;
	  if (!(bool) this.component)
		return;
	  ExecuteEvents.Execute<IPointerDownHandler>(this.component.gameObject, this.pointerEventData, ExecuteEvents.pointerDownHandler);
	  ExecuteEvents.Execute<IPointerUpHandler>(this.component.gameObject, this.pointerEventData, ExecuteEvents.pointerUpHandler);
	  ExecuteEvents.Execute<IPointerClickHandler>(this.component.gameObject, this.pointerEventData, ExecuteEvents.pointerClickHandler);
	}
  }
}
