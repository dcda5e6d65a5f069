/*
 * Keeps focus in step with the object inspector panel. Panel state changes, the auto-enter setting
 * and static requests from other code set flags. Update uses the dirty flag once, checks whether
 * the inspector is open and closable, then opens either the inspector's focus panel or an overlay,
 * and pushes the virtual sub-container if a repush is pending. ForcePushObjectInspector lets a
 * scene object request a push on enable or disable. The flags are static, so all instances share
 * them.
 */
using UnityEngine;
using System;

using FrameworkNs;
using FrameworkNs.SettingNs;

using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs.FocusNs
{
  public class ForcePushObjectInspector : MonoBehaviour
  {
    public bool OnEnableTrigger;
    public bool OnDisableTrigger;
    public bool TriggerStateDirty;

    private void OnEnable()
    {
      if (!this.OnEnableTrigger)
        return;
      PushObjectInspectorFC.ForcePush(this.TriggerStateDirty);
    }

    private void OnDisable()
    {
      if (!this.OnDisableTrigger)
        return;
      PushObjectInspectorFC.ForcePush(this.TriggerStateDirty);
    }
  }

  public class PushObjectInspectorFC : BasePushPanelFC
  {
    public static bool IsSubState { get; private set; }

    [SerializeField]
    private ObjectInspectorPanel objectInspectorPanel;
    [SerializeField]
    private PushFocusSubContainerFE pushFocusSubContainerFE;

    public static Action OnSubContainerDeactiveCallOnce;
    private static bool disableOnceAutoPush = false;
    private static bool forcePush = false;
    private static bool stateDirty = false;
    private bool needRepush = false;
    private FocusPanel focusPanel;
    private bool canClose = false;
    private bool isOpen;

    public static void DisableOnceAutoPush() => PushObjectInspectorFC.disableOnceAutoPush = true;

    /// <summary>
    /// Without triggerStateDirty, only the flag is set, and it waits for the next panel state
    /// change. ForcePush(true) is handled on the next Update.
    /// </summary>
    public static void ForcePush(bool triggerStateDirty = false)
    {
      PushObjectInspectorFC.forcePush = true;
      if (!triggerStateDirty)
        return;
      PushObjectInspectorFC.stateDirty = true;
    }

    protected override void Awake()
    {
      base.Awake();
      this.focusPanel = this.objectInspectorPanel.GetComponent<FocusPanel>();
      this.objectInspectorPanel.OnStateChanged += new Action(this.OnStateChanged);
      // Invoke-once makes PushOnEnable match the current setting right away.
      Singleton<GameSettingManager>.Instance.GameSettings.InputSettings.AutoEnterSubInspector.AddRawValueChangedCallbackAndInvokeOnce(new SettingPropertyValueChanged<bool>(OnAutoEnterSubInspectorChanged));
    }

    protected override void OnDestroy()
    {
      Singleton<GameSettingManager>.Instance.GameSettings.InputSettings.AutoEnterSubInspector.OnRawValueChanged -= new SettingPropertyValueChanged<bool>(OnAutoEnterSubInspectorChanged);
      base.OnDestroy();
    }

    private void OnAutoEnterSubInspectorChanged(bool cur)
    {
      if(pushFocusSubContainerFE)
        pushFocusSubContainerFE.PushOnEnable = cur;
    }

    protected override void OnSubContainerActive(bool fromStack)
    {
      this.focusPanel.Close();
      this.focusPanel.Open();
      PushObjectInspectorFC.IsSubState = true;
      base.OnSubContainerActive(fromStack);
    }

    protected override void OnSubContainerDeactive(bool toStack)
    {
      // Cleanup runs only on a real exit, not when the sub-container is pushed onto the stack.
      if (!toStack)
      {
        this.focusPanel.Close();
        this.needRepush = false;
        PushObjectInspectorFC.IsSubState = false;
        if (PushObjectInspectorFC.OnSubContainerDeactiveCallOnce != null)
        {
          // The callback is copied and cleared before it runs, so it fires once and can register a
          // new callback for the next exit.
          Action onSubContainerDeactiveCallOnce = PushObjectInspectorFC.OnSubContainerDeactiveCallOnce;
          PushObjectInspectorFC.OnSubContainerDeactiveCallOnce = null;
          onSubContainerDeactiveCallOnce();
        }
      }
      base.OnSubContainerDeactive(toStack);
    }

    private void OnStateChanged() => PushObjectInspectorFC.stateDirty = true;

    private void Update()
    {
      // Because the flag is static, the first instance to update in a frame consumes it.
      if (PushObjectInspectorFC.stateDirty)
      {
        PushObjectInspectorFC.stateDirty = false;
        this.UpdateState();
      }
      this.virtualFocusSubContainer?.UpdateSubContainer(this.focusPanel);
    }

    private void UpdateState()
    {
      // The previous values are kept so transitions can be detected below.
      bool isOpen = this.isOpen;
      this.isOpen = ObjectInspectorPanel.Instance.isOpen;
      if (this.isOpen)
      {
        bool canClose = this.canClose;
        this.canClose = ObjectInspectorPanel.Instance.CanClose();
        if (this.canClose)
        {
          // A closable state is overruled when the current inspector is a CustomInspector that is
          // destroyed or has no CloseWindowBtnFE child. Any other inspector keeps the panel's
          // answer.
          CustomInspector currentInspector = ObjectInspectorPanel.Instance.CurrentInspector as CustomInspector;
          if ((object) currentInspector != null)
          {
            if ((bool) currentInspector)
            {
              CloseWindowBtnFE componentInChildren = currentInspector.GetComponentInChildren<CloseWindowBtnFE>();
              if (componentInChildren == null || !(bool) componentInChildren)
                this.canClose = false;
            }
            else
              this.canClose = false;
          }
        }
        // This applies only if the panel was already open. If canClose goes from true to false, a
        // repush is requested; if it goes from false to true, the request is cancelled.
        if (isOpen && canClose != this.canClose)
          this.needRepush = !this.canClose;
        this.virtualFocusSubContainer.Pop();
        this.focusPanel.Close();
        // A forced push is consumed only while the panel is open; while it is closed, the flag
        // stays pending.
        if (PushObjectInspectorFC.forcePush)
        {
          this.needRepush = true;
          PushObjectInspectorFC.forcePush = false;
        }
        // A closable inspector gets focus through its panel directly, without the overlay or a
        // sub-container push.
        if (this.canClose)
        {
          this.overlayPanel.Close(this.layerType, FocusContainerSubLayerType.Overlay);
          this.focusPanel.Open();
        }
        else
        {
          this.overlayPanel.Open(this.layerType, FocusContainerSubLayerType.Overlay);
          // This cancels one pending repush, a forced one included.
          if (PushObjectInspectorFC.disableOnceAutoPush)
          {
            this.needRepush = false;
            PushObjectInspectorFC.disableOnceAutoPush = false;
          }
          if (this.needRepush)
          {
            this.virtualFocusSubContainer.Push();
            this.needRepush = false;
          }
        }
      }
      else
      {
        // When the inspector is closed, the one-shot flags are cleared and every focus layer is
        // torn down.
        PushObjectInspectorFC.disableOnceAutoPush = false;
        this.needRepush = false;
        this.virtualFocusSubContainer.Pop();
        this.overlayPanel.Close(this.layerType, FocusContainerSubLayerType.Overlay);
        this.focusPanel.Close();
      }
    }
  }
}
