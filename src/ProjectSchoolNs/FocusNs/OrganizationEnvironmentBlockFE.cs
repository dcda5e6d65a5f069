/*
 * Gives an environment block a confirm button that opens the build panel on the furniture page,
 * filtered to the panel type that matches the block's tips type. OnInitController requests the
 * button binding and subscribes OnClickConfirm. OnClickConfirm clears the map selection when build
 * mode is off, then starts ClickBlock on the CoroutineManager singleton rather than on this
 * component. ClickBlock switches the main UI to the build panel if needed, then sets the page and
 * the furniture panel type one frame apart.
 */
using System.Collections;
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class OrganizationEnvironmentBlockFE : ComponentFE<UIOrganizationEnvironmentBlock>
    {
        /// <summary>
        /// Key configuration for the confirm button; it starts as a new, non-null reference so Init
        /// always receives an object.
        /// </summary>
        [SerializeField] private KeyConfigRef<ButtonKeyConfig> confirmKCR = new KeyConfigRef<ButtonKeyConfig>();
        private IActionBindHandle<ButtonAB> confirmABH;

        protected override void OnInitController()
        {
            base.OnInitController();

            // The handle must exist before Init and the OnClick subscription, so these three steps
            // stay in this order.
            confirmABH = ReqActionBind<ButtonAB>(true);
            confirmABH.ActionBind.Init(confirmKCR);
            confirmABH.ActionBind.OnClick += OnClickConfirm;
        }

        private void OnClickConfirm()
        {
            // Both branches start the same coroutine; only outside build mode is the map selection
            // cleared first.
            if (UI_BuildMode_BasePanel.IsBuildingMode)
            {
                Singleton<CoroutineManager>.Instance.StartCoroutine(ClickBlock());
            }
            else
            {
                Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
                Singleton<CoroutineManager>.Instance.StartCoroutine(ClickBlock());
            }
        }

        /// <summary>
        /// Each case runs the same steps and differs only in the UIPanelType passed at the end:
        /// Light gives light, Temperatrue gives temperature, CleanCoutner gives hygiene and
        /// Beautiful gives decorate.
        /// </summary>
        private IEnumerator ClickBlock()
        {
            // A tips type with no case here ends the coroutine at once, leaving the UI unchanged.
            switch (component.tipsType)
            {
                case UIOrganizationEnvironmentTips.TipsType.Light:
                {
                    // If the build panel is already the current state, the stack is left alone;
                    // otherwise every state is popped, so the build panel is pushed onto an empty
                    // stack.
                    if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
                    {
                        UI_Main.Instance.PopAllStates();
                        UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);  
                    }

                    // Each yield waits one frame, so SetPage runs the frame after the push and the
                    // panel type is set one frame after that.
                    yield return null;
                    UI_Main.Instance.BuildPanel.SetPage("家具面板");
                    yield return null;
                    // The facility argument is null, so only the panel type is given.
                    UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(null, PlaceableBase.UIPanelType.light);
                    break;
                }
                case UIOrganizationEnvironmentTips.TipsType.Temperatrue:
                {
                    if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
                    {
                        UI_Main.Instance.PopAllStates();
                        UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                    }

                    yield return null;
                    UI_Main.Instance.BuildPanel.SetPage("家具面板");
                    yield return null;
                    UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(null, PlaceableBase.UIPanelType.temperature);
                    break;
                }
                
                case UIOrganizationEnvironmentTips.TipsType.CleanCoutner:
                {
                    if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
                    {
                        UI_Main.Instance.PopAllStates();
                        UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                    }

                    yield return null;
                    UI_Main.Instance.BuildPanel.SetPage("家具面板");
                    yield return null;
                    UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(null, PlaceableBase.UIPanelType.hygiene);
                    break;
                }
                
                case UIOrganizationEnvironmentTips.TipsType.Beautiful:
                {
                    if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
                    {
                        UI_Main.Instance.PopAllStates();
                        UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                    }

                    yield return null;
                    UI_Main.Instance.BuildPanel.SetPage("家具面板");
                    yield return null;
                    UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(null, PlaceableBase.UIPanelType.decorate);
                    break;
                }
            }
        }
    }
}
