/*
 * An editable list that instantiates one prefab per data entry and wires add and remove buttons
 * back into its own copy of the data. The full SetData overload, which the shorter overloads call
 * with default add and remove callbacks, copies the data, rebuilds the item objects and hands each
 * item a property accessor that reads and writes its list entry by index. Add and remove callbacks
 * get a continuation that performs the change. The widget then reindexes items, refreshes the add
 * button, updates its state and raises OnValueChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class ListWidget : BaseWidget
    {
        [SerializeField] private GameObject itemPrefab;
        [SerializeField] private Transform itemContainer;
        [SerializeField] private Button addBtn;

        /// <summary>
        /// Runs parallel to list: itemDatas[i].Index is i, and ItemUI is the object created for
        /// list[i].
        /// </summary>
        private List<ItemData> itemDatas = new();
        private IList list;
        /// <summary>
        /// Optional rule that enables the add button, stored untyped and cast back with the list's
        /// TData.
        /// </summary>
        private Delegate canAdd;

        public event Action<ListWidget> OnValueChanged;

        public void SetCanAdd<TData>(Func<List<TData>, bool> canAdd)
        {
            this.canAdd = canAdd;
        }

        public void SetData<TItem, TData>(IEnumerable<TData> list, Action<TItem, IPropertyAccessor<TData>> initItemUI)
            where TItem : Component, IValidWidget where TData : new()
        {
            // By default the add button appends a new TData(), and removal runs without
            // confirmation.
            SetData(list, (_, doAdd) => { doAdd(new TData()); }, (_, doRemove) => { doRemove(); }, initItemUI);
        }

        public void SetData<TItem, TData>(IEnumerable<TData> list, Action<List<TData>, Action<TData>> onClickAdd,
            Action<TItem, IPropertyAccessor<TData>> initItemUI) where TItem : Component, IValidWidget
        {
            SetData(list, onClickAdd, (_, doRemove) => { doRemove(); }, initItemUI);
        }

        public void SetData<TItem, TData>(IEnumerable<TData> list,
            Action<IPropertyAccessor<TData>, Action> onClickRemove, Action<TItem, IPropertyAccessor<TData>> initItemUI)
            where TItem : Component, IValidWidget where TData : new()
        {
            SetData(list, (_, doAdd) => { doAdd(new TData()); }, onClickRemove, initItemUI);
        }

        public void SetData<TItem, TData>(IEnumerable<TData> list, Action<List<TData>, Action<TData>> onClickAdd,
            Action<IPropertyAccessor<TData>, Action> onClickRemove, Action<TItem, IPropertyAccessor<TData>> initItemUI)
            where TItem : Component, IValidWidget
        {
            // Works on a copy, so edits change this list and not the caller's sequence.
            this.list = list?.ToList() ?? new List<TData>();

            if (this.addBtn)
            {
                // Clearing first keeps repeated SetData calls from stacking several add handlers.
                this.addBtn.onClick.RemoveAllListeners();
                this.addBtn.onClick.AddListener(() =>
                {
                    // The add callback may call the continuation once with a value to append, or
                    // not at all to cancel.
                    onClickAdd?.Invoke(this.list as List<TData>, data =>
                    {
                        var cast = this.list as List<TData>;
                        cast.Add(data);
                        var itemData = new ItemData
                        {
                            Index = cast.Count - 1
                        };
                        itemDatas.Add(itemData);
                        InstantiateItem(itemData);

                        DoCanAdd();
                        UpdateState();

                        OnValueChanged?.Invoke(this);
                    });
                });
            }

            // Destroys the items from an earlier SetData before the rebuild.
            foreach (var data in itemDatas)
            {
                if (data.ItemUI)
                {
                    Destroy(data.ItemUI);
                }
            }

            itemDatas.Clear();

            for (var i = 0; i < this.list.Count; i++)
            {
                var itemData = new ItemData
                {
                    Index = i,
                };
                itemDatas.Add(itemData);
                InstantiateItem(itemData);
            }

            DoCanAdd();
            UpdateState();
            return;

            void InstantiateItem(ItemData itemData)
            {
                itemData.ItemUI = Instantiate(itemPrefab, itemContainer, false);
                itemData.ItemUI.SetActive(true);

                // The accessor looks up Index every time it runs, so after a removal shifts the
                // indices it still reaches the right entry.
                var propertyAccessor = new PropertyAccessor<TData>(() => (TData)this.list[itemData.Index],
                    v =>
                    {
                        this.list[itemData.Index] = v;
                        OnValueChanged?.Invoke(this);
                    });

                var itemUi = itemData.ItemUI.GetComponentInChildren<TItem>();
                if (itemUi)
                {
                    initItemUI?.Invoke(itemUi, propertyAccessor);

                    // A sub-widget state change makes this list re-check its own validity.
                    if (itemData.ItemUI.TryGetComponent<BaseWidget>(out var baseWidget))
                    {
                        baseWidget.OnStateChanged += SubStateChanged;
                    }
                }

                var removeItem = itemData.ItemUI.GetComponentInChildren<RemoveListItem>();
                if (removeItem)
                {
                    removeItem.OnRemove += () =>
                    {
                        // The remove callback decides whether to remove; the entry is removed only
                        // if it calls the continuation.
                        onClickRemove?.Invoke(propertyAccessor, () =>
                        {
                            (this.list as List<TData>).RemoveAt(itemData.Index);

                            this.itemDatas.RemoveAt(itemData.Index);
                            // Renumbers every item. For example, removing index 1 from three items
                            // gives the old third item Index 1.
                            for (var i = 0; i < this.itemDatas.Count; i++)
                            {
                                this.itemDatas[i].Index = i;
                            }

                            if (itemData.ItemUI)
                            {
                                Destroy(itemData.ItemUI);
                                itemData.ItemUI = null;
                            }

                            DoCanAdd();
                            UpdateState();

                            OnValueChanged?.Invoke(this);
                        });
                    };
                }
            }

            // The add button is enabled by the canAdd rule when one is set, otherwise always.
            void DoCanAdd()
            {
                if (!this.addBtn) return;
                if (canAdd is Func<List<TData>, bool> t1)
                {
                    this.addBtn.interactable = t1(this.list as List<TData>);
                }
                else
                {
                    this.addBtn.interactable = true;
                }
            }
        }

        private void SubStateChanged()
        {
            UpdateState();
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            bool isValid;

            // An empty or unset list makes the widget unconfigured and invalid.
            hasBeenConfigured = list is { Count: > 0 };
            isValid = hasBeenConfigured;

            foreach (var itemData in itemDatas)
            {
                // Every item widget on the root of an item's object must also be valid for the
                // list to be valid.
                if (itemData.ItemUI.TryGetComponent<IValidWidget>(out var baseWidget))
                {
                    isValid &= baseWidget.IsValid();
                }
            }

            return isValid;
        }

        public List<TData> GetDatas<TData>()
        {
            return list as List<TData>;
        }

        /// <summary>
        /// Pairs an item's spawned object with its current position in list.
        /// </summary>
        private class ItemData
        {
            public int Index;
            public GameObject ItemUI;
        }
    }
}
