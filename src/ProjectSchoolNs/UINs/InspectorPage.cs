/*
 * Ties one tab of an inspector to a data object of type T and to the widgets shown on that tab.
 * Widgets found under the tab page receive the data on each open or Refresh, and widget providers
 * create extra widgets under DynamicWidgetParent. Providers are replaced as a set through a
 * HandleScope from NewHandle: callers add providers, and disposing the scope applies them and
 * fills the tab's red point group. Setting new data recycles every current provider, but widgets
 * get the data only on the next Refresh.
 */
namespace ProjectSchoolNs.UINs
{
    using ProjectSchoolNs.RedPointNs;
    using System.Collections.Generic;
    using FrameworkNs.PoolNs;
    using UnityEngine;

    public class InspectorPage<T> : IInspectorPage where T : class
    {
        int index=-1;
        bool isOpen=false;
        bool isVisible = false;
        T data;
        Transform dynamicWidgetParent;

        public CTabTitle TabTitle;
        public List<IDataWidget<T>> Widgets = new();
        List<IInspectorWidgetProvider> inspectorWidgetProviders = new();

        public int Index => index;

        public bool IsOpen => this.isOpen;
        /// <summary>
        /// Setting the value also shows or hides the tab title, and an equal value skips that call.
        /// </summary>
        public bool Visible {
            get => isVisible;
            set
            {
                if (this.isVisible == value)
                {
                    return;
                }

                this.isVisible = value;
                this.TabTitle.Visible = value;
            }
        }
        public Transform DynamicWidgetParent { get => dynamicWidgetParent; set=>this.dynamicWidgetParent = value; }

        public event System.Action<InspectorPage<T>> OnOpened;
        public event System.Action<InspectorPage<T>> OnClosed;

        /// <summary>
        /// The initial open and visible state are read from the tab title, and from then on the
        /// tab's open and close events drive OnOpen and OnClose.
        /// </summary>
        public InspectorPage(int index, CTabTitle tabTitle)
        {
            this.index = index;
            this.TabTitle = tabTitle;
            this.isVisible = tabTitle.Visible;
            this.isOpen = tabTitle.IsOn;
            dynamicWidgetParent=tabTitle.TabPage.transform;
            tabTitle.Events.OnOpened.AddListener(this.OnOpen);
            tabTitle.Events.OnClosed.AddListener(this.OnClose);
        }

        void OnOpen()
        {
            this.isOpen = true;
            this.OnOpened?.Invoke(this);

            // OnOpened is raised before the widgets are refreshed.
            this.Refresh();
        }

        public void Refresh()
        {
            foreach (var widget in this.Widgets)
            {
                widget.SetData(data);
            }
            foreach (var inspectorWidgetProvider in this.inspectorWidgetProviders)
            {
                // For InspectorWidgetProvider, TakeWidget returns early while an instance is held,
                // so repeated refreshes do not create duplicates.
                inspectorWidgetProvider.TakeWidget(this.dynamicWidgetParent);
            }
        }

        void OnClose()
        {
            this.isOpen = false;
            this.OnClosed?.Invoke(this);
        }

        public void Init()
        {
            RefreshWidgets();
        }

        public void RefreshWidgets()
        {
            // The list is rebuilt from the tab page's children, inactive ones included. It has to
            // be rebuilt again after widgets are added under the page or removed from it.
            this.Widgets.Clear();
            this.TabTitle.TabPage.GetComponentsInChildren<IDataWidget<T>>(true, this.Widgets);
        }

        public HandleScope NewHandle()
        {
            return new HandleScope(this);
        }

        public void SetData(T data)
        {
            // Equality is by reference for a class T, so setting the same object keeps the current
            // providers and their widgets.
            if (this.data==data)
            {
                return;
            }

            // Providers of the old data are recycled before the switch, and the new data reaches
            // the widgets only when Refresh runs.
            ClearAllInspectorWidget();
            this.data = data;
        }
        public void ClearAllInspectorWidget()
        {
            foreach (var inspectorWidgetProvider in this.inspectorWidgetProviders)
            {
                inspectorWidgetProvider.RecycleWidget();
            }
            this.inspectorWidgetProviders.Clear();
        }

        /// <summary>
        /// Dispose performs all the changes, so providers added to a scope take effect only when
        /// that scope is disposed.
        /// </summary>
        public struct HandleScope:System.IDisposable
        {
            InspectorPage<T> inspectorPage;
            RedPointDisplay.GroupScope redPointGroupScope;
            List<IInspectorWidgetProvider> newInspectorWidgetProviders;

            public HandleScope(InspectorPage<T> inspectorPage)
            {
                this.inspectorPage = inspectorPage;
                redPointGroupScope = inspectorPage.TabTitle.RedPointDisplay.RefreshGroup();
                newInspectorWidgetProviders=CollectionPool.GetCollection<List<IInspectorWidgetProvider>>();
            }

            public void AddInspectorWidgetProvider(IInspectorWidgetProvider inspectorWidgetProvider)
            {
                this.newInspectorWidgetProviders.Add(inspectorWidgetProvider);
            }

            /// <summary>
            /// Runs from Dispose while the red point group scope is still open, since names are
            /// added to that scope here.
            /// </summary>
            void Apply()
            {
                // Red point names come from every provider in the new set, each counted once,
                // plus from every inspector widget, with empty names dropped.
                using var hashSetScope1 = CollectionPool.GetHashSetScope<IInspectorWidgetProvider>(out var handledInspectorWidgetProviders);
                using var hashSetScope2 = CollectionPool.GetHashSetScope<string>(out var redPointFullNames);

                foreach (var inspectorWidgetProvider in newInspectorWidgetProviders)
                {
                    if (handledInspectorWidgetProviders.Add(inspectorWidgetProvider))
                    {
                        if (inspectorWidgetProvider.RedPointFullNames is not null)
                        {
                            foreach (var redPointFullName in inspectorWidgetProvider.RedPointFullNames)
                            {
                                if (string.IsNullOrEmpty(redPointFullName))
                                {
                                    continue;
                                }

                                redPointFullNames.Add(redPointFullName);
                            }
                        }
                    }
                }
                foreach (var widget in inspectorPage.Widgets)
                {
                    if (widget is IInspectorWidget<T> inspectorScrollWidget)
                    {
                        // Widgets implementing IInspectorWidget<T> add their own names for the
                        // page's current data into the same set, so a name coming from several
                        // sources is added once.
                        inspectorScrollWidget.GetRedPointFullNames(inspectorPage.data, redPointFullNames);
                    }
                }
                foreach (var redPointFullName in redPointFullNames)
                {
                    this.redPointGroupScope.Add(redPointFullName);
                }

                // Old providers missing from the new list have their widgets recycled. For
                // example, old A and B with new A and C recycles only B: A keeps its widget, and C
                // creates one on the next Refresh.
                foreach (var inspectorWidgetProvider in inspectorPage.inspectorWidgetProviders)
                {
                    if (!newInspectorWidgetProviders.Contains(inspectorWidgetProvider))
                    {
                        inspectorWidgetProvider.RecycleWidget();
                    }
                }
                inspectorPage.inspectorWidgetProviders.Clear();
                inspectorPage.inspectorWidgetProviders.AddRange(newInspectorWidgetProviders);
            }
            public void Dispose()
            {
                this.Apply();
                // Apply has to run before the group scope is disposed, and the pooled list is
                // returned only after Apply has read it; the fields are then cleared.
                this.redPointGroupScope.Dispose();
                this.redPointGroupScope = default;
                this.inspectorPage = null;
                CollectionPool.Recycle(newInspectorWidgetProviders);
                this.newInspectorWidgetProviders = null;
            }
        }
    }
}
