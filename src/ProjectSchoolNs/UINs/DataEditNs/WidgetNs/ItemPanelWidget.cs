/*
 * Fills one or more pooled containers with item UIs, one per data entry, and offers an edit button
 * that hands the list to a caller-supplied editor. The full SetData stores the item initializer
 * and the list, picks a container preset per entry through an optional style index function, and
 * releases the pooled scopes in a finally block. The edit callback returns new data through a
 * continuation, which rebuilds the panel with the short SetData overload and raises
 * OnValueChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class ItemPanelWidget : BaseWidget
    {
        [SerializeField] private SimpleElementContainerPreset<Transform>[] itemContainerPresets;

        [SerializeField] private Button editBtn;

        private IList list;
        /// <summary>
        /// Kept untyped and cast back in the short SetData overload, which needs the same TItemUI
        /// and TData as the first call.
        /// </summary>
        private Delegate initItemUI;
        private Delegate getStyleIndex;

        public event Action<ItemPanelWidget> OnValueChanged;

        public List<TData> GetData<TData>()
        {
            return list as List<TData>;
        }

        /// <summary>
        /// Reuses the initializer from the last full SetData. If the type arguments differ, the
        /// cast fails and nothing happens. Passing a null edit leaves the existing edit button
        /// listener in place.
        /// </summary>
        public void SetData<TItemUI, TData>(IEnumerable<TData> datas) where TItemUI : Component
        {
            if (this.initItemUI is Action<TItemUI, TData> v)
            {
                SetData(datas, v, null);
            }
        }

        public void SetGetStyleIndexDel<TData>(Func<TData, int> getStyleIndex)
        {
            this.getStyleIndex = getStyleIndex;
        }

        public void SetData<TItemUI, TData>(IEnumerable<TData> datas, Action<TItemUI, TData> initItemUI,
            Action<List<TData>, Action<List<TData>>> edit) where TItemUI : Component
        {
            this.initItemUI = initItemUI;
            var list = datas?.ToList() ?? new List<TData>();
            this.list = list;

            // One init scope per preset, indexed the same way as itemContainerPresets, so a style
            // index selects the container.
            var elementInitScope = itemContainerPresets.Select(t => t.Container.InitVisibleElementByScope()).ToArray();
            try
            {
                foreach (var data in list)
                {
                    var styleIndex = 0;
                    // Without a style function every entry goes to the first preset; the
                    // function's result must be a valid preset index.
                    if (this.getStyleIndex is Func<TData, int> t1)
                    {
                        styleIndex = t1(data);
                    }

                    var item = elementInitScope[styleIndex].TakeOne(true);
                    // Moving each item to the end keeps the on-screen order the same as the list
                    // order.
                    item.SetAsLastSibling();
                    var itemUI = item.GetComponentInChildren<TItemUI>();
                    initItemUI(itemUI, data);
                }

                if (this.editBtn && edit != null)
                {
                    this.editBtn.onClick.RemoveAllListeners();
                    this.editBtn.onClick.AddListener(() =>
                    {
                        // Passes the current list, and the continuation rebuilds the panel with
                        // the new data before notifying listeners.
                        edit(this.list as List<TData>, newDatas =>
                        {
                            SetData<TItemUI, TData>(newDatas);
                            OnValueChanged?.Invoke(this);
                        });
                    });
                }
            }
            catch (Exception e)
            {
                // An item that fails to initialize is logged, and any later entries are skipped,
                // but the finally block still disposes every scope and UpdateState still runs.
                Debug.LogException(e);
            }
            finally
            {
                foreach (var scope in elementInitScope)
                {
                    scope.Dispose();
                }
            }

            UpdateState();
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // Configured and valid only when the list has at least one entry.
            hasBeenConfigured = list.Count > 0;
            return hasBeenConfigured;
        }
    }
}
