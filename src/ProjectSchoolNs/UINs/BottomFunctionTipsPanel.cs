/*
 * Shows a hideable bar of key hints taken from registered tip providers, and appears only while
 * the focus device is not a gamepad. Providers register and unregister through the static
 * Instance. Each change to the set rebuilds the UI. Only the most recently registered live
 * provider is read, and its tips are sorted so the highest priority comes first. When no provider
 * is left, the bar tweens out. Instance is assigned in Awake and cleared in OnDestroy, so callers
 * must run after this component wakes.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class BottomFunctionTipsPanel : MonoBehaviour
    {
        /// <summary>
        /// Null until Awake runs and null again after OnDestroy; providers call through it without
        /// a check.
        /// </summary>
        public static BottomFunctionTipsPanel Instance => instance;

        [SerializeField] private FunctionTipsElementUI elementPrefab;
        [SerializeField] private Transform elementRoot;
        [SerializeField] private TweenPlayer visableTween;

        /// <summary>
        /// Cached delegate so that each Sort call reuses one instance instead of converting the
        /// method group again.
        /// </summary>
        public static readonly System.Comparison<IFunctionTips> FunctionTipsComparison = SortByPriority;
        private static BottomFunctionTipsPanel instance;
        public static readonly System.Predicate<IFunctionTipsProvider> IsNullCheck = IsNull;

        private SimpleElementContainer<FunctionTipsElementUI> simpleElementContainer;
        /// <summary>
        /// Tracks the last Show or Hide call, not the tween's progress, so RefreshUI can skip work
        /// while the bar is hidden.
        /// </summary>
        private bool isVisable;

        /// <summary>
        /// Order matters: the last entry is the one displayed, so a provider registered later takes
        /// over the bar until it unregisters.
        /// </summary>
        private List<IFunctionTipsProvider> functionTipsProviders = new List<IFunctionTipsProvider>();

        private void Awake()
        {
            instance = this;
            // Hide(true) snaps the tween to its start and disables it, so the bar does not play a
            // hide animation on load.
            Hide(true);
            gameObject.SetActive(!InputUtil.IsGamepad(Singleton<FocusManager>.Instance.InputDeviceType));
            Singleton<FocusManager>.Instance.OnFocusDeviceChanged += OnFocusDeviceChanged;
        }

        private void OnDestroy()
        {
            Singleton<FocusManager>.Instance.OnFocusDeviceChanged -= OnFocusDeviceChanged;
            instance = null;
        }

        private void OnFocusDeviceChanged()
        {
            gameObject.SetActive(!InputUtil.IsGamepad(Singleton<FocusManager>.Instance.InputDeviceType));
            InternalRefreshUI();
        }

        public void RegisterFunctionTips(IFunctionTipsProvider functionTipsProvider)
        {
            // Duplicates are ignored, so a provider enabled twice still needs only one unregister.
            if (functionTipsProviders.Contains(functionTipsProvider))
                return;
            functionTipsProviders.Add(functionTipsProvider);
            InternalRefreshUI();
        }

        public void UnregisterFunctionTips(IFunctionTipsProvider functionTipsProvider)
        {
            // Remove returns false for unknown providers, which avoids a rebuild with nothing
            // changed.
            if (!functionTipsProviders.Remove(functionTipsProvider))
                return;
            InternalRefreshUI();
        }

        public void ClearFunctionTips()
        {
            if (functionTipsProviders.Count <= 0)
                return;
            functionTipsProviders.Clear();
            InternalRefreshUI();
        }

        private void Show()
        {
            isVisable = true;
            visableTween.SetForwardDirectionAndEnabled();
        }

        private void Hide(bool immediate)
        {
            isVisable = false;
            visableTween.SetBackDirectionAndEnabled();
            if (immediate)
            {
                visableTween.normalizedTime = 0;
                visableTween.enabled = false;
            }
        }

        public void RefreshUI()
        {
            if (!isVisable)
                return;
            InternalRefreshUI();
        }

        private void InternalRefreshUI()
        {
            // Drops providers whose IsNull check reports them gone, such as destroyed components
            // that never unregistered, before the last entry is read.
            functionTipsProviders.RemoveAll(IsNullCheck);

            //如果移除后就为空，则说明当前没有提示，则隐藏面板
            if (functionTipsProviders.Count <= 0)
            {
                Hide(false);
                return;
            }

            if (simpleElementContainer == null)
                simpleElementContainer = new SimpleElementContainer<FunctionTipsElementUI>(
                    elementPrefab,
                    elementRoot
                );
            using SimpleElementContainer<FunctionTipsElementUI>.InitElementScope initScope =
                simpleElementContainer.InitVisibleElementByScope();
            {
                {
                    // Only the top of the stack is shown; earlier providers' tips are not merged
                    // in.
                    IFunctionTipsProvider functionTipsProvider =
                        functionTipsProviders[functionTipsProviders.Count - 1];
                    using CollectionPool.Scope<List<IFunctionTips>> scope =
                        CollectionPool.GetCollectionScope(out List<IFunctionTips> functionTipsList);
                    // The pooled list comes back empty from the scope and is returned to the pool
                    // when the method exits.
                    functionTipsProvider.GetFunctions(functionTipsList);
                    // 优先级信息排序
                    functionTipsList.Sort(FunctionTipsComparison);

                    // On a gamepad the list is emptied, so no elements are taken, although Show
                    // still runs below.
                    if (InputUtil.IsGamepad(Singleton<FocusManager>.Instance.InputDeviceType))
                        functionTipsList.Clear();

                    foreach (IFunctionTips functionTips in functionTipsList)
                    {
                        FunctionTipsElementUI tipsElementUI = initScope.TakeOne(false);
                        tipsElementUI.SetFunctionTips(functionTips);
                        tipsElementUI.gameObject.SetActive(true);
                    }

                    Show();
                }
            }
        }

        /// <summary>
        /// Compares y to x, so the sort is descending: priorities 1, 5, 3 come out as 5, 3, 1.
        /// </summary>
        private static int SortByPriority(IFunctionTips x, IFunctionTips y) =>
            Comparer<int>.Default.Compare(
                y.Priority,
                x.Priority);

        private static bool IsNull(IFunctionTipsProvider x) => x.IsNull();
    }
}
