/*
 * Adds gamepad control to a multi-member job slot UI. D-pad left opens the character select box
 * and pushes its focus panel as a sub-container; confirm relieves the selected characters and
 * start relieves all of them. Awake hooks the sub-container's activate and deactivate events and
 * installs a custom select-box opener. Opening goes through OpenSelectBox, which subscribes to the
 * box's close event and starts DelayPush. Closing the box, or pressing the D-pad-right control
 * that DelayPush adds, pops the panel again. Update enables the relieve bindings only when there
 * is something to relieve.
 */
using System;
using System.Collections;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/MutiplyJobSlotFE")]
    [FocusProxyTarget(typeof(MutiplyJobSlotUI), ComponentField = nameof(component))]
    public class MutiplyJobSlotFE : ComponentFE<MutiplyJobSlotUI>
    {
        [SerializeField] private PushFocusSubContainerFE pushFocusSubContainerFE;
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> toSelectBoxKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.D_Left, new I18nText("选择人员")) };
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> toJobSlotKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.D_Right, new I18nText("工作槽位")) };
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> relieveSelectCharacterKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("解任人员")) };
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> relieveAllCharacterKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.Start, new I18nText("全部解任")) };
        
        private IActionBindHandle<ButtonAB> toSelectBoxHandle;
        private IActionBindHandle<ButtonAB> relieveAllCharacterButtonHandle;
        private IActionBindHandle<ButtonAB> relieveSelectCharacterButtonHandle;

        /// <summary>
        /// Looked up in DelayPush on the first push and reused by the pop calls in OnCloseSelectBox
        /// and OnTriggerJobSlot.
        /// </summary>
        private IFocusContainer focusContainer;
        /// <summary>
        /// Created on the first push and then kept, so its OnConfirm handler is attached only once.
        /// </summary>
        private ButtonVFC buttonVFC;
        /// <summary>
        /// Set through TryGetComponent's out argument, so it becomes null when the box has no
        /// FocusPanel. It is cleared after each pop.
        /// </summary>
        private FocusPanel focusPanel;

        protected override void Awake()
        {
            base.Awake();
            pushFocusSubContainerFE.SubContainer.OnContainerActive += OnSubContainerActive;
            pushFocusSubContainerFE.SubContainer.OnContainerDeactive += OnSubContainerDeactive;
            // Each character card's CommonListViewCellFE is replaced by a plain FocusElement.
            // Cards without that component are left unchanged.
            component.TableBox.ListView.InitCells((t) =>
            {
                if (t is CharacterListViewCellProxy proxy)
                {
                    var fe = proxy.CharacterCard.GetComponent<CommonListViewCellFE>();
                    if (fe != null)
                    {
                        proxy.CharacterCard.gameObject.AddComponent<FocusElement>();
                        DestroyImmediate(fe);
                    }
                }
            });
            // Routes the UI's own select-box opening through CustomOpenSelectBox, which receives
            // the default open behaviour as its argument.
            component.CustomOpenSelectBox = CustomOpenSelectBox;
        }

        private void CustomOpenSelectBox(Action defaultAction)
        {
            // The container lock covers the default open and the panel change. The finally block
            // releases it even if either step throws.
            FocusManager.Instance.ContainerPPLock.Lock(this);
            try
            {
                defaultAction?.Invoke();
                if (SelectBox.TryGetSelectBox<CharacterSelectBoxV2>(component.GenericData, out var selectBox))
                {
                    if (selectBox.TryGetComponent<FocusPanel>(out focusPanel))
                    {
                        // Toggling enabled off and on, with OpenOnEnable cleared in between, makes
                        // the panel's enable run again with that flag off.
                        focusPanel.enabled = false;
                        focusPanel.OpenOnEnable = false;
                        focusPanel.enabled = true;
                    }
                }
            }
            finally
            {
                FocusManager.Instance.ContainerPPLock.Unlock(this);
            }
        }

        protected override void OnInitController()
        {
            toSelectBoxHandle = this.ReqActionBind<ButtonAB>();
            toSelectBoxHandle.ActionBind.Init(toSelectBoxKeyConfig);
            toSelectBoxHandle.ActionBind.SetCallback(OnTriggerSelectBox);

            // Requested with false and then switched on and off by Update, unlike the select-box
            // binding, which uses the default argument.
            relieveAllCharacterButtonHandle = this.ReqActionBind<ButtonAB>(false);
            relieveAllCharacterButtonHandle.ActionBind.Init(relieveAllCharacterKeyConfig);
            relieveAllCharacterButtonHandle.ActionBind.SetCallback(OnTriggerRelieveAllCharacter);
            
            relieveSelectCharacterButtonHandle = this.ReqActionBind<ButtonAB>(false);
            relieveSelectCharacterButtonHandle.ActionBind.Init(relieveSelectCharacterKeyConfig);
            relieveSelectCharacterButtonHandle.ActionBind.SetCallback(OnTriggerRelieveSelectCharacter);
        }

        private void OnSubContainerDeactive(bool toStack)
        {
            // When deactivation comes from another container being stacked on top, the select box
            // stays open. Any other deactivation closes it.
            if (toStack) return;
            component.CloseSelectBox();
        }

        private void OnSubContainerActive(bool fromStack)
        {
            // Returning from the stack reuses the box that is still open. Only a fresh activation
            // opens the box and pushes it.
            if (fromStack) return;
            OpenSelectBox(true);
        }

        protected override void OnDisableController()
        {
            // Only the two bindings that Update gates are shut down here.
            relieveAllCharacterButtonHandle.Shutdown();
            relieveSelectCharacterButtonHandle.Shutdown();
        }

        private void OnTriggerRelieveAllCharacter()
        {
            if (component.GenericData == null) return;
            component.GenericData.RelieveAllCharacter();
            AudioNs.AudioManager.Instance.PlayOneShot("event:/UI/Panels/Drop");
            // Reopens the box directly rather than through OpenSelectBox, so no new push is
            // started.
            component.OpenSelectBox();
        }

        private void OnTriggerRelieveSelectCharacter()
        {
            if (component.GenericData == null) return;
            // The pooled HashSet is returned to the pool when the method ends, and it removes
            // duplicates. For example, selecting a group holding A and B plus a row holding A
            // yields {A, B}, giving two RelieveCharacter calls.
            using var _ = CollectionPool.GetHashSetScope<CharacterEntity>(out var removeCharacters);
            foreach (var index in component.TableBox.ListView.VerticalViewContext.SelectIndexs)
            {
                IViewData<CharacterEntity> data = component.TableBox.ListView.GetData(index);
                if (data == null) continue;
                // A group row contributes all its members; a single row contributes just its own
                // character.
                if (data.IsGroup)
                {
                    removeCharacters.AddRange(data.Datas);
                }
                else
                {
                    removeCharacters.Add(data.Data);
                }
            }
            // The sound and the reopening happen only when at least one entry was collected.
            if (removeCharacters.Count > 0)
            {
                foreach (var character in removeCharacters)
                {
                    if (character == null) continue;
                    component.GenericData.RelieveCharacter(character);
                }
                AudioNs.AudioManager.Instance.PlayOneShot("event:/UI/Panels/Drop");
                component.OpenSelectBox();
            }
        }

        private void OnTriggerSelectBox()
        {
            if (component.GenericData == null) return;
            OpenSelectBox(true);
        }

        private void OpenSelectBox(bool pushSubContainer)
        {
            component.OpenSelectBox();
            if (SelectBox.TryGetSelectBox<CharacterSelectBoxV2>(component.GenericData, out var selectBox))
            {
                if (selectBox.TryGetComponent<FocusPanel>(out focusPanel))
                {
                    // Removing before adding keeps exactly one OnClose subscription, however many
                    // times the box is opened.
                    selectBox.OnClose -= OnCloseSelectBox;
                    selectBox.OnClose += OnCloseSelectBox;
                }
            }

            // Started even when the box has no FocusPanel. DelayPush then finds a null panel and
            // pushes nothing.
            StartCoroutine(DelayPush(pushSubContainer));
        }

        private void OnCloseSelectBox()
        {
            // Pops the panel that DelayPush pushed, then clears the field so later checks see no
            // panel.
            focusContainer.PopFocusSubContainer(focusPanel);
            focusPanel = null;
        }

        /// <summary>
        /// Waits two frames so the select box and its panel can finish initialising before being
        /// pushed. The panel may already be gone by then, so it is checked again. The D-pad-right
        /// control back to the job slot is created once and added to the panel only if not already
        /// there, since Add returns false for a duplicate. The container is looked up, if still unset,
        /// before the control is initialised with it.
        /// </summary>
        private IEnumerator DelayPush(bool pushSubContainer)
        {
            yield return null;
            yield return null;
            if (pushSubContainer && focusPanel)
            {
                if (buttonVFC == null)
                {
                    buttonVFC = new ButtonVFC(toJobSlotKeyConfig);
                    buttonVFC.OnConfirm += OnTriggerJobSlot;
                }
                if (focusContainer == null)
                {
                    focusContainer = FocusUtil.GetFocusContainer(transform);
                }
                if (focusPanel.FocusSubContainerContext.FocusControllers.Add(buttonVFC))
                {
                    buttonVFC.Init(focusContainer, InputDeviceMask.All);
                }
                // The null-conditional skips the push when FocusUtil found no container.
                focusContainer?.PushFocusSubContainer(focusPanel);
            }
        }

        private void OnTriggerJobSlot()
        {
            // Same pop as closing the box; it is reached through the D-pad-right control added in
            // DelayPush.
            focusContainer.PopFocusSubContainer(focusPanel);
            focusPanel = null;
        }

        private void Update()
        {
            if (!isEnabled) return;
            // A null GenericData makes the lifted comparison null > 0 false, which shuts the
            // binding down. The component check covers a destroyed UI.
            relieveAllCharacterButtonHandle.SetupOrShutdown(component && component.GenericData?.MemberCount > 0);
            // Relieving selected characters needs at least one selected list index.
            relieveSelectCharacterButtonHandle.SetupOrShutdown(component.TableBox.ListView.VerticalViewContext.SelectIndexs.Count > 0);
        }
    }
}
