/*
 * Adapts a TabControl into a focus container whose focus is the selected tab rather than a tracked
 * child element. OnInitController creates a NavigateAB action bind that steps between tabs, with
 * optional wrap-around. Its CanUseFunc reports whether a step is possible, deferring to a
 * TabSelector when one is present. The bind refreshes its state whenever tab titles or the
 * selection change; those listeners are added on controller enable and removed on controller or
 * component disable. FocusFirst, FocusLast and FocusTarget all map to TabControl selection calls,
 * and element add and remove are ignored.
 */
using System;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FEC/TabControlFEC")]
    [FocusProxyTarget(typeof(TabControl))]
    public class TabControlFEC : FocusElementContainer
    {
        /// <summary>
        /// Key config used when UseNewKeyConfig is false.
        /// </summary>
        [SerializeField]
        private NavigateKeyConfig navigateKeyConfig =
            new NavigateKeyConfig() { KeyType = NavigateKeyType.Nav1 };

        [SerializeField]
        private KeyConfigRef<NavigateKeyConfig> keyConfig = new KeyConfigRef<NavigateKeyConfig>()
        {
            KeyConfig = new NavigateKeyConfig(NavigateKeyType.Nav1)
        };

        /// <summary>
        /// Read only in OnInitController, where it picks keyConfig over navigateKeyConfig.
        /// </summary>
        [SerializeField]
        public bool UseNewKeyConfig;

        [SerializeField]
        [InitComponent(InitComponentAttribute.FindType.Child)]
        private TabControl tabControl;

        /// <summary>
        /// 获取或设置TabControl
        /// </summary>
        public TabControl TabControl
        {
            get => tabControl;
            set => tabControl = value;
        }


        [SerializeField]
        [InitComponent(InitComponentAttribute.FindType.Child)]
        private TabSelector tabSelector;

        private IActionBindHandle<NavigateAB> navigateHandle;

        protected override bool SupportCrossLevelNavMode => false;

        /// <summary>
        /// 获取或设置按键配置
        /// 如果设置该属性，将启用新的按键逻辑。
        /// </summary>
        public KeyConfigRef<NavigateKeyConfig> KeyConfig
        {
            get => keyConfig;
            set
            {
                keyConfig = value;
                UseNewKeyConfig = true;
            }
        }

        protected override bool SupportNavMode => false;

        protected override bool SupportLoopSelection => true;

        /// <summary>
        /// 返回容器是否含有可交互元素
        /// </summary>
        public override bool HasInteractableElement => tabControl && tabControl.TabTitles.Count > 0;

        protected override void OnDisable()
        {
            base.OnDisable();
            // Setting clearSelect makes the next OnEnableController select the first tab.
            if (controllerFocusMode == ControllerFocusMode.KeepOrFirst)
            {
                //OnDisable避免在OnDisableController后再做childrenChange的检查
                //这样会导致OnEnable在启用这个团后，在数据更新后变更至FocusFirst
                clearSelect = true;
            }

            // Listeners are removed here as well as in OnDisableController. Removing a UnityEvent
            // listener that is not present has no effect.
            if (tabControl)
            {
                if (navigateHandle?.ActionBind != null)
                {
                    tabControl.OnTabTitleChanged.RemoveListener(navigateHandle.ActionBind.NotifyStateChanged);
                    tabControl.OnSelectChanged.RemoveListener(navigateHandle.ActionBind.NotifyStateChanged);
                }
            }
        }

        protected override void OnInitController()
        {
            // With input control off, no bind is created and navigateHandle stays null. The
            // listener hookups in enable and disable are then skipped.
            if (!enableInputControl)
            {
                return;
            }
            navigateHandle = this.ReqActionBind<NavigateAB>(true);
            if (UseNewKeyConfig)
            {
                navigateHandle.ActionBind.Init(keyConfig);
            }
            else
            {
                navigateHandle.ActionBind.Init(navigateKeyConfig);
            }

            // OnTrigger performs the tab step. CanUseFunc tells the bind whether a step in a given
            // direction is possible.
            navigateHandle.ActionBind.SetCallback(OnTrigger);
            navigateHandle.ActionBind.CanUseFunc = CanUseFunc;
        }

        /// <summary>
        /// isPositive means next. Without a TabSelector, the answer comes from the TabControl: next
        /// is allowed unless the last tab is selected, and previous unless the first is.
        /// </summary>
        private bool CanUseFunc(bool isPositive)
        {
            if (tabSelector)
            {
                if (isPositive)
                {
                    return tabSelector.CanSelectNext();
                }
                else
                {
                    return tabSelector.CanSelectPrevious();
                }
            }

            if (isPositive)
            {
                return !tabControl.IsSelectLast;
            }
            else
            {
                return !tabControl.IsSelectFirst;
            }
        }

        private void OnTransformChildrenChanged()
        {
            NotifyChildChanged();
        }

        /// <summary>
        /// Positive moves forward. With loopSelection, next from the last tab goes to the first and
        /// previous from the first goes to the last; otherwise TabControl steps by one.
        /// </summary>
        private void OnTrigger(NavigateEventArgs eventargs)
        {
            if (eventargs.IsPositive)
            {
                if (loopSelection && tabControl.IsSelectLast)
                {
                    tabControl.SelectFirstTab();
                }
                else
                {
                    tabControl.SelectNextTab();
                }
            }
            else
            {
                if (loopSelection && tabControl.IsSelectFirst)
                {
                    tabControl.SelectLastTab();
                }
                else
                {
                    tabControl.SelectPreviousTab();
                }
            }
        }

        /// <summary>
        /// Set on component disable in KeepOrFirst mode and consumed by OnEnableController.
        /// </summary>
        private bool clearSelect;

        protected override void OnEnableController()
        {
            // KeepLast and KeepOrFirst leave the selection as it is unless clearSelect was set.
            // First and Last reselect every time the controller is enabled.
            switch (controllerFocusMode)
            {
                case ControllerFocusMode.KeepLast:
                case ControllerFocusMode.KeepOrFirst:
                    if (clearSelect)
                    {
                        clearSelect = false;
                        //如果之前在清除currentFocusElement，恢复为第一个
                        FocusFirst();
                    }

                    break;
                case ControllerFocusMode.First:
                    FocusFirst();
                    break;
                case ControllerFocusMode.Last:
                    FocusLast();
                    break;
            }

            if (tabControl)
            {
                if (navigateHandle?.ActionBind != null)
                {
                    tabControl.OnTabTitleChanged.AddListener(navigateHandle.ActionBind.NotifyStateChanged);
                    tabControl.OnSelectChanged.AddListener(navigateHandle.ActionBind.NotifyStateChanged);
                }
            }
        }

        protected override void OnDisableController()
        {
            if (tabControl)
            {
                if (navigateHandle?.ActionBind != null)
                {
                    tabControl.OnTabTitleChanged.RemoveListener(navigateHandle.ActionBind.NotifyStateChanged);
                    tabControl.OnSelectChanged.RemoveListener(navigateHandle.ActionBind.NotifyStateChanged);
                }
            }

            base.OnDisableController();
        }

        protected override void AddElement(FocusElement focusElement)
        {
        }

        protected override void RemoveElement(FocusElement focusElement)
        {
        }

        /// <summary>
        /// Success means the first tab ended up selected, as read back from TabControl after the
        /// call.
        /// </summary>
        protected override bool FocusFirst()
        {
            tabControl.SelectFirstTab();
            return tabControl.IsSelectFirst;
        }

        protected override bool FocusLast()
        {
            tabControl.SelectLastTab();
            return tabControl.IsSelectLast;
        }

        /// <summary>
        /// Finds the TabTitle that owns the element by searching its parents. Refuses the element
        /// if there is no title or the title belongs to a different TabControl.
        /// </summary>
        protected override bool FocusTarget(FocusElement focusElement)
        {
            var tabBtn = focusElement.GetComponentInParent<TabTitle>();
            if (tabBtn == null)
            {
                return false;
            }

            if (!tabControl.TabTitles.Contains(tabBtn))
            {
                //TabBtn不属于这个TC
                return false;
            }

            tabControl.SelectTab(tabBtn);
            return true;
        }

        /// <summary>
        /// Same stepping as OnTrigger's negative branch. It returns true every time, even at the
        /// first tab without looping.
        /// </summary>
        public override bool SelectPrevious()
        {
            if (loopSelection && tabControl.IsSelectFirst)
            {
                tabControl.SelectLastTab();
            }
            else
            {
                tabControl.SelectPreviousTab();
            }

            return true;
        }

        /// <summary>
        /// Mirror of SelectPrevious for the next tab, also returning true every time.
        /// </summary>
        public override bool SelectNext()
        {
            if (loopSelection && tabControl.IsSelectLast)
            {
                tabControl.SelectFirstTab();
            }
            else
            {
                tabControl.SelectNextTab();
            }

            return true;
        }
    }
}
