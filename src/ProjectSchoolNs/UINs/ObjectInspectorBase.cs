/*
 * Base for object inspectors that show one object of type T across tabbed pages plus loose data
 * widgets. Init runs once, from Awake or from the show hook: it wraps each CTabTitle in the tab
 * control in an InspectorPage, then gathers every IDataWidget<T> under this object that no page
 * already owns. The IObjectInspector members are implemented explicitly and forward to protected
 * virtual hooks, so callers drive the inspector only through the interface. SetTarget casts the
 * object to T, show activates the GameObject, and hide deactivates it and drops the data. The page
 * selection methods fall back to the first visible page when the requested one is hidden.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public abstract class ObjectInspectorBase<T> : MonoBehaviour, IObjectInspector where T : class
    {
        #region Inspector
        [SerializeField] protected Button closeBtn;
        [SerializeField] private TabControl tabControl;

        #endregion

        /// <summary>
        /// Holds only widgets that belong to no page; RefreshWidget pushes data to these, while
        /// pages handle their own widgets.
        /// </summary>
        protected List<IDataWidget<T>> widgets;
        protected bool isShow;
        protected T data;

        protected InspectorPage<T>[] inspectorPages;

        /// <summary>
        /// Guards Init so pages and widgets are built once, even though both Awake and OnShow can
        /// reach it.
        /// </summary>
        protected bool isInit;

        protected Action onClickClose;

        protected virtual void Awake()
        {
            if (closeBtn)
                closeBtn.onClick.AddListener(OnClickClose);

            Init();
        }

        private void Init()
        {
            if (isInit)
                return;
            isInit = true;
            InitPages();
            InitWidgets();

            OnInit();
        }

        protected virtual void OnInit()
        {
        }

        private void InitPages()
        {
            // Pages are numbered by their position among the CTabTitle entries. The temporary list
            // comes from a pool and goes back when the using block ends.
            using (CollectionPool.GetCollectionScope<List<CTabTitle>>(out var pages))
            {
                foreach (var page in tabControl.TabTitles)
                {
                    if (page is CTabTitle tab)
                    {
                        pages.Add(tab);
                    }
                }

                inspectorPages = new InspectorPage<T>[pages.Count];
                for (int i = 0; i < inspectorPages.Length; i++)
                {
                    var inspectorPage = new InspectorPage<T>(i, pages[i]);
                    inspectorPages[i] = inspectorPage;
                    inspectorPage.Init();
                }
            }
        }

        public InspectorPage<T> GetCurrentPage()
        {
            var pageIndex = tabControl.GetCurrentSelectIndex();
            return inspectorPages[pageIndex];
        }

        public int GetCurrentPageIndex()
        {
            return tabControl.GetCurrentSelectIndex();
        }

        /// <summary>
        /// Before the pages exist the answer is false; otherwise a page counts as selected only if
        /// it reports IsOpen. The index must lie inside the page array.
        /// </summary>
        public bool IsSelectPage(int index)
        {
            if (inspectorPages == null)
                return false;
            return inspectorPages[index].IsOpen;
        }

        /// <summary>
        /// Requesting the page that is already open refreshes it instead of reselecting its tab,
        /// and a hidden page redirects to the first visible one.
        /// </summary>
        public void SelectPage(int index)
        {
            if (inspectorPages == null)
                return;
            var page = inspectorPages[index];
            if (page.Visible)
            {
                if (page.IsOpen)
                    page.Refresh();
                else
                    tabControl.SelectTab(index);
            }
            else
            {
                SelectFirstVisiblePage();
            }
        }

        /// <summary>
        /// Stops at the first visible page; if no page is visible, nothing is selected or
        /// refreshed.
        /// </summary>
        public void SelectFirstVisiblePage()
        {
            for (int i = 0; i < inspectorPages.Length; i++)
            {
                var page = inspectorPages[i];
                if (page.Visible)
                {
                    if (page.IsOpen)
                        page.Refresh();
                    else
                        tabControl.SelectTab(i);
                    return;
                }
            }
        }

        public void KeepSelectOrSelectFirstVisiblePage()
        {
            var index = tabControl.GetCurrentSelectIndex();
            // Falls back to the first visible page when the current tab index yields no page or
            // that page is hidden; otherwise it only refreshes the current page.
            if (!inspectorPages.TryGetValue(index, out var page) || !page.Visible)
            {
                SelectFirstVisiblePage();
            }
            else
            {
                page.Refresh();
            }
        }

        private void InitWidgets()
        {
            if (widgets != null)
                return;

            widgets ??= new List<IDataWidget<T>>();
            widgets.Clear();
            // Passing true also collects widgets on inactive children. Widgets owned by a page are
            // removed afterwards so RefreshWidget does not set them as well as their page.
            GetComponentsInChildren<IDataWidget<T>>(true, widgets);

            foreach (var inspectorPage in inspectorPages)
            {
                foreach (var widget in inspectorPage.Widgets)
                {
                    widgets.Remove(widget);
                }
            }
        }

        protected void RefreshWidget(T data)
        {
            foreach (var widget in widgets)
            {
                widget.SetData(data);
            }
        }

        protected virtual void OnSetData(T data)
        {
            this.data = data;
        }

        protected virtual void OnClickClose()
        {
            onClickClose?.Invoke();
        }

        #region Interface Methods

        protected virtual void OnSetTarget(object target)
        {
            // A target that is not a T arrives as null through the as cast.
            OnSetData(target as T);
        }

        protected virtual void OnShow()
        {
            if (!isInit)
                Init();
        }

        protected virtual void OnHide()
        {
        }

        void IObjectInspector.SetTarget(object target)
        {
            OnSetTarget(target);
        }

        void IObjectInspector.OnShow()
        {
            isShow = true;
            gameObject.SetActive(true);
            OnShow();
        }

        void IObjectInspector.OnHide()
        {
            isShow = false;
            OnHide();

            // The OnHide hook runs while the GameObject is still active; the data is cleared only
            // after deactivation.
            gameObject.SetActive(false);
            data = null;
        }

        void IObjectInspector.SetCloseCallback(Action onClickClose)
        {
            // Without a callback the close button is made non-interactable, which is how a locked
            // close shows in the UI.
            this.onClickClose = onClickClose;
            if (closeBtn)
                closeBtn.interactable = onClickClose != null;
        }

        #endregion
    }
}
