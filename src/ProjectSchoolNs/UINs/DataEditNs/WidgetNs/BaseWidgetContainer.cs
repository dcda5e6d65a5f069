/*
 * Gathers data-editing widgets, tracks whether all of them are correctly configured, and replays
 * registered callbacks to push a data object into them. Widgets join the completion check through
 * Collect, Add or a handle's AddCompletedCheck, and each widget state change recomputes
 * IsConfigured and raises OnConfiguredStateChanged only when that flag flips. The ToHandle and
 * ToRecordHandle builders queue one-shot init callbacks and per-widget reset entries. ResetEdit
 * then runs the queued inits once, clears them, and passes the data to every reset entry of the
 * matching type inside a usage-tracker scope. ResetEditWithTag repeats the reset only for entries
 * carrying one tag, using a fresh tracker.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class BaseWidgetContainer
    {
        /// <summary>
        /// Widgets counted by UpdateState; a widget added twice is counted and subscribed twice.
        /// </summary>
        private List<BaseWidget> baseWidgets = new List<BaseWidget>();

        /// <summary>
        /// Shared tracker whose callbacks switch a widget's Visible flag; RecordHandle registers
        /// widgets here with AddData, and ResetEdit opens a scope on it for each reset pass.
        /// </summary>
        private DataUsageTracker<BaseWidget> widgetUsageTracker = new(
            t => t.Visible = true,
            t => t.Visible = false);
        /// <summary>
        /// 数据编辑的小部件列表
        /// </summary>
        public List<BaseWidget> BaseWidgets => baseWidgets;
        /// <summary>
        /// 数据编辑的小部件使用追踪器
        /// </summary>
        public DataUsageTracker<BaseWidget> WidgetUsageTracker => widgetUsageTracker;

        /// <summary>
        /// Reset entries in registration order; ResetEdit picks only those whose data type matches
        /// its own type argument.
        /// </summary>
        private List<IEditHandle> editHandles = new List<IEditHandle>();
        /// <summary>
        /// Holds Action&lt;TData&gt; from DataHandle.InitWidget and parameterless Action from
        /// Handle.InitWidget; the list is emptied after each ResetEdit, so every entry runs at most
        /// once.
        /// </summary>
        private List<Delegate> initHandles = new List<Delegate>();
        /// <summary>
        /// 已经配置完成的状态改变
        /// </summary>
        public event Action OnConfiguredStateChanged;

        private bool isConfigured;
        /// <summary>
        /// 是否已经配置完成
        /// </summary>
        public bool IsConfigured => isConfigured;

        /// <summary>
        /// 收集指定物体的子类所有的数据序列化GUI的控件
        /// </summary>
        /// <param name="transform">指定物体</param>
        public void Collect(Transform transform)
        {
            // Unity's default GetComponentsInChildren includes the transform's own components and
            // skips inactive objects; calling Collect twice on the same hierarchy registers each
            // widget twice.
            foreach (var dataWidget in transform.GetComponentsInChildren<BaseWidget>())
            {
                dataWidget.OnStateChanged += StateChanged;
                baseWidgets.Add(dataWidget);
            }
        }
        /// <summary>
        /// 添加一个编辑数据的小部件
        /// </summary>
        /// <param name="baseWidget">指定编辑数据的小部件</param>
        /// <typeparam name="T">编辑数据的小部件类型</typeparam>
        /// <returns>返回传入的小部件</returns>
        public T Add<T>(T baseWidget) where T : BaseWidget
        {
            baseWidget.OnStateChanged += StateChanged;
            baseWidgets.Add(baseWidget);
            return baseWidget;
        }

        /// <summary>
        /// Subscribes the widget exactly once, removing any earlier subscription first, without
        /// adding it to BaseWidgets, so its changes trigger a recount but its own state is not
        /// counted by UpdateState.
        /// </summary>
        public T AddChangedCheck<T>(T baseWidget) where T : BaseWidget
        {
            baseWidget.OnStateChanged -= StateChanged;
            baseWidget.OnStateChanged += StateChanged;
            return baseWidget;
        }

        /// <summary>
        /// Handle only configures a widget and its completion check.
        /// </summary>
        public Handle<T> ToHandle<T>(T widget) where T : BaseWidget => new(this, widget);

        /// <summary>
        /// DataHandle adds init callbacks and reset entries that record the widget whenever they
        /// run.
        /// </summary>
        public DataHandle<TData, TWidget> ToHandle<TData, TWidget>(TWidget widget) where TWidget : BaseWidget =>
            new(this, widget);

        /// <summary>
        /// RecordHandle also registers the widget with the shared tracker and allows conditional or
        /// scope-aware resets.
        /// </summary>
        public RecordHandle<TData, TWidget> ToRecordHandle<TData, TWidget>(TWidget widget) where TWidget : BaseWidget =>
            new(this, widget);
        /// <summary>
        /// 刷新UI显示
        /// </summary>
        /// <param name="data">数据</param>
        /// <typeparam name="TData">数据类型</typeparam>
        public void ResetEdit<TData>(TData data)
        {
            // Init callbacks run before any reset entry so a widget is prepared before it is
            // filled; an Action<TData> whose type does not fit TData is skipped here and still
            // removed by the Clear below.
            foreach (var d in initHandles)
            {
                switch (d)
                {
                    case Action<TData> action:
                        action(data);
                        break;
                    case Action action:
                        action();
                        break;
                }
            }

            // Clearing makes InitWidget callbacks one-shot: a second ResetEdit only runs the reset
            // entries.
            initHandles.Clear();
            var scope = widgetUsageTracker.TakeScope();
            // The finally block disposes the scope even when a reset callback throws.
            try
            {
                foreach (var handle in editHandles)
                {
                    // Entries registered for a different data type are ignored in this pass.
                    if (handle is IEditHandle<TData> editHandle)
                    {
                        editHandle.ResetEdit(scope, data);
                    }
                }
            }
            finally
            {
                scope.Dispose();
            }
        }

        /// <summary>
        /// 根据指定标签进行刷新界面显示
        /// </summary>
        /// <param name="data">刷新数据</param>
        /// <param name="tag">刷新的标签</param>
        /// <typeparam name="TData">刷新数据类型</typeparam>
        public void ResetEditWithTag<TData>(TData data, string tag)
        {
            // A local tracker is used so only widgets matching the tag are registered with it,
            // leaving the shared tracker alone.
            var tracker = new DataUsageTracker<BaseWidget>(widget => widget.Visible = true,
                widget => widget.Visible = false);
            using var scope = tracker.TakeScope();
            foreach (var handle in editHandles)
            {
                var ts = handle.Tags;
                // Entries with null or empty Tags are never refreshed by tag;
                // DataHandle.ResetEdit() leaves Tags null, and a ResetEdit call with no tag
                // strings gets an empty array.
                if (ts is { Length: > 0 })
                {
                    for (int i = 0; i < ts.Length; i++)
                    {
                        if (ts[i] != tag)
                        {
                            continue;
                        }

                        // The widget is added even when the entry's data type does not match
                        // TData, in which case it is tracked but not refreshed.
                        tracker.AddData(handle.BaseWidget);
                        if (handle is IEditHandle<TData> h)
                        {
                            h.ResetEdit(scope, data);
                        }

                        // Stops after the first match so a tag listed twice does not register or
                        // refresh the widget twice.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 主动更新配置是否已经配置完成
        /// </summary>
        public bool UpdateState()
        {
            // Starts as configured, so an empty list, or one whose erroring widgets all have an
            // inactive GameObject (activeSelf false), counts as configured.
            var res = true;
            for (var i = 0; i < baseWidgets.Count; i++)
            {
                var baseWidget = baseWidgets[i];
                if (baseWidget.gameObject.activeSelf && baseWidget.State == ConfigState.Error)
                {
                    res = false;
                    break;
                }
            }

            // Returns true only when the result differs from the stored flag, e.g. the first call
            // with no errors turns false into true and returns true, while a repeat call returns
            // false.
            if (isConfigured == res)
            {
                return false;
            }

            isConfigured = res;
            return true;
        }

        /// <summary>
        /// Handler for each subscribed widget's OnStateChanged; it raises OnConfiguredStateChanged
        /// only on a flip, not on every widget change.
        /// </summary>
        private void StateChanged()
        {
            if (UpdateState())
            {
                OnConfiguredStateChanged?.Invoke();
            }
        }
        /// <summary>
        /// Reset entry for one widget; which delegate runs depends on which fields the builder
        /// filled.
        /// </summary>
        private class EditHandle<TData, TWidget> : IEditHandle<TData> where TWidget : BaseWidget
        {
            public string[] Tags { get; set;}
            public TWidget Widget;
            public BaseWidget BaseWidget => Widget;
            public Action<TData, TWidget> OnResetEdit;

            public Action<DataUsageTracker<BaseWidget>.DataScope, TData, TWidget> OnResetEditWithScope;

            public Func<TData, bool> Condition;
            public void ResetEdit(DataUsageTracker<BaseWidget>.DataScope scope, TData data)
            {
                // Priority: with a Condition, the widget is recorded and OnResetEdit called only
                // when it returns true, and a false result skips both; without one, OnResetEdit
                // records and runs unconditionally; otherwise OnResetEditWithScope receives the
                // scope and records on its own. An entry with none of these does nothing.
                if (Condition != null)
                {
                    if (!Condition(data))
                    {
                        return;
                    }
                    scope.Record(Widget);
                    OnResetEdit?.Invoke(data, Widget);
                    return;
                }
                if (OnResetEdit != null)
                {
                    scope.Record(Widget);
                    OnResetEdit(data, Widget);
                    return;
                }
                OnResetEditWithScope?.Invoke(scope, data, Widget);
            }
        }
        /// <summary>
        /// Builder for widgets filled from data of type TData; each struct copy refers to the same
        /// container and widget.
        /// </summary>
        public struct DataHandle<TData, TWidget> where TWidget : BaseWidget
        {
            private TWidget widget;

            private BaseWidgetContainer container;
            
            internal DataHandle(BaseWidgetContainer container, TWidget widget)
            {
                this.container = container;
                this.widget = widget;
            }

            public DataHandle<TData, TWidget> InitWidget(Action<TData, TWidget> handle)
            {
                // A lambda in a struct cannot capture this, so the widget is copied to a local
                // first; the callback waits for the next ResetEdit<TData> and is then discarded.
                var w = widget;
                container.initHandles.Add((Action<TData>)(data => handle?.Invoke(data, w)));
                return this;
            }

            /// <summary>
            /// The entry records the widget on every reset but, unlike RecordHandle, does not add
            /// it to the shared tracker's data.
            /// </summary>
            public Handle<TWidget> ResetEdit(Action<TData, TWidget> onResetEdit,params string[] tags)
            {
                container.editHandles.Add(
                    new EditHandle<TData, TWidget>()
                    {
                        Tags =  tags, Widget = widget, OnResetEdit = onResetEdit
                    });
                return new Handle<TWidget>(container, widget);
            }
            /// <summary>
            /// Adds an entry with no callbacks and null Tags: it matches ResetEdit by type but
            /// performs nothing.
            /// </summary>
            public Handle<TWidget> ResetEdit()
            {
                container.editHandles.Add(
                    new EditHandle<TData, TWidget>()
                    {
                        Widget = widget
                    });
                return new Handle<TWidget>(container, widget);
            }
        }
        /// <summary>
        /// Last step of the builder chain for one widget; its methods return this copy for
        /// chaining.
        /// </summary>
        public struct Handle<TWidget> where TWidget : BaseWidget
        {
            private TWidget widget;

            private BaseWidgetContainer container;
            
            internal Handle(BaseWidgetContainer container, TWidget widget)
            {
                this.container = container;
                this.widget = widget;
            }
            
            public Handle<TWidget> Optional()
            {
                widget.IsOptional = true;
                return this;
            }

            public Handle<TWidget> InitWidget(Action<TWidget> handle)
            {
                // The widget is copied for the same struct-capture reason; a parameterless Action
                // runs at the next ResetEdit of any data type.
                var w = widget;
                container.initHandles.Add((Action)(() => handle?.Invoke(w)));
                return this;
            }

            public Handle<TWidget> HandleWidget(Action<TWidget> handle)
            {
                // Runs immediately, unlike InitWidget.
                handle?.Invoke(widget);
                return this;
            }

            public void AddCompletedCheck()
            {
                // Adds the widget to BaseWidgets and subscribes it, making its state part of
                // IsConfigured; calling this twice counts the widget twice.
                container.Add(widget);
            }
        }
        /// <summary>
        /// Builder for reset entries whose widget is also registered with the shared usage tracker,
        /// so its visibility goes through the tracker callbacks.
        /// </summary>
        public struct RecordHandle<TData, TWidget> where TWidget : BaseWidget
        {
            private TWidget widget;
            private BaseWidgetContainer container;

            internal RecordHandle(BaseWidgetContainer container, TWidget widget)
            {
                this.container = container;
                this.widget = widget;
            }

            /// <summary>
            /// The callback receives the scope and has to call Record itself if the widget should
            /// be recorded, since EditHandle does not do it for this form.
            /// </summary>
            public Handle<TWidget> ResetEdit(Action<DataUsageTracker<BaseWidget>.DataScope, TData, TWidget> onResetEdit,
                params string[] tags)
            {
                container.widgetUsageTracker.AddData(widget);
                container.editHandles.Add(
                    new EditHandle<TData, TWidget>()
                    {
                        Tags = tags, Widget = widget, OnResetEditWithScope = onResetEdit
                    });

                return new Handle<TWidget>(container, widget);
            }

            /// <summary>
            /// The widget is recorded and onResetEdit is run only when condition returns true for
            /// the data.
            /// </summary>
            public Handle<TWidget> ResetEdit(Func<TData, bool> condition, Action<TData, TWidget> onResetEdit,
                params string[] tags)
            {
                container.widgetUsageTracker.AddData(widget);
                container.editHandles.Add(
                    new EditHandle<TData, TWidget>()
                    {
                        Tags = tags, Widget = widget, Condition = condition, OnResetEdit = onResetEdit
                    });
                return new Handle<TWidget>(container, widget);
            }

            /// <summary>
            /// Condition-only form: a true result just records the widget, with no data written to
            /// it.
            /// </summary>
            public Handle<TWidget> ResetEdit(Func<TData, bool> condition, params string[] tags)
            {
                container.widgetUsageTracker.AddData(widget);
                container.editHandles.Add(
                    new EditHandle<TData, TWidget>()
                    {
                        Tags = tags, Widget = widget, Condition = condition
                    });
                return new Handle<TWidget>(container, widget);
            }
        }

        /// <summary>
        /// This non-generic view lets ResetEditWithTag read tags and the widget without knowing the
        /// data type.
        /// </summary>
        private interface IEditHandle
        {
            string[] Tags { get; }
            BaseWidget BaseWidget {get;}
        }
        private interface IEditHandle<TData> : IEditHandle
        {
            void ResetEdit(DataUsageTracker<BaseWidget>.DataScope scope, TData data);
        }
    }
}
