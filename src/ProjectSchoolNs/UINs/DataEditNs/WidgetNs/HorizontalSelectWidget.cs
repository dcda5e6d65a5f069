/*
 * A single- or multi-choice picker that shows a row of items built from a data array and keeps a
 * typed selection list in step with the item states shown in the view. A SetData overload with a
 * selection must be called first: it fixes the mode, the element type T and the item callback, and
 * builds the item list through RefreshUI. In single-choice mode an extra "empty" item sits at
 * index 0 and stands for "nothing selected". Clicks on items go through OnSelectItem, then
 * SetSelectData, which updates the list, syncs the item flags, refreshes the view and raises
 * OnSelectChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class HorizontalSelectWidget : BaseWidget
    {
        [SerializeField] private bool allowMultipleChoices;

        [SerializeField] private HorizontalSelectView view;

        /// <summary>
        /// View-side item states. In single-choice mode index 0 is the empty item and data item i
        /// sits at i + 1; in multi-choice mode data item i sits at i.
        /// </summary>
        private List<HorizontalSelectItemData> itemDatas = new();
        /// <summary>
        /// Holds a List&lt;T&gt; once SetData has run. Later calls cast it back with the same T, so
        /// every call must use that same element type.
        /// </summary>
        private IList selectDatas;
        private Array database;
        /// <summary>
        /// The item UI initializer, stored untyped and cast back to Action&lt;bool, T,
        /// HorizontalSelectItem&gt; in RefreshUI.
        /// </summary>
        private Delegate initItemDel;

        public bool AllowMultipleChoices => allowMultipleChoices;

        public event Action<HorizontalSelectWidget> OnSelectChanged;

        public List<T> GetSelectDatas<T>()
        {
            return selectDatas as List<T>;
        }

        public T GetSelectData<T>()
        {
            if (selectDatas is List<T> list && list.Count > 0)
            {
                return list[0];
            }

            return default;
        }

        /// <summary>
        /// Clears the selection; in single-choice mode this selects the empty item, and in
        /// multi-choice mode it unselects every item.
        /// </summary>
        private void SetSelectEmpty()
        {
            selectDatas.Clear();
            foreach (var itemData in itemDatas)
            {
                itemData.IsSelect = itemData.IsEmpty;
            }

            view.UpdateContents(itemDatas);

            UpdateState();

            OnSelectChanged?.Invoke(this);
        }

        private void SetSelect<T>(T data)
        {
            SetSelectData(data);
        }

        /// <summary>
        /// Only multi-choice mode can unselect through a click. SetSelectData toggles there, so an
        /// item that is already selected is removed.
        /// </summary>
        private void UnsetSelect<T>(T data)
        {
            if (allowMultipleChoices)
            {
                SetSelectData(data);
            }
        }

        /// <summary>
        /// Single-choice setup. A selectData that is not in datas gives an empty selection, so the
        /// empty item starts selected.
        /// </summary>
        public void SetData<T>(T selectData, IEnumerable<T> datas, Action<bool, T, HorizontalSelectItem> initItemUI)
        {
            var selectList = new List<T>();
            allowMultipleChoices = false;

            var source = datas.ToArray();
            database = source;
            if (source.IndexOf(selectData) >= 0)
            {
                selectList.Add(selectData);
            }

            this.selectDatas = selectList;
            initItemDel = initItemUI;

            RefreshUI<T>();
        }

        /// <summary>
        /// Multi-choice setup. The given selections are copied as they are, without checking that
        /// each one appears in datas.
        /// </summary>
        public void SetData<T>(IList<T> selectDatas, IEnumerable<T> datas,  Action<bool,T,HorizontalSelectItem> initItemUI)
        {
            this.selectDatas = new List<T>(selectDatas);
            allowMultipleChoices = true;

            database = datas.ToArray();
            initItemDel = initItemUI;

            RefreshUI<T>();
        }

        /// <summary>
        /// Swaps the data set but keeps the current mode and initializer. Walking backwards lets
        /// RemoveAt run without skipping entries; OnSelectChanged fires only when a selection was
        /// dropped.
        /// </summary>
        public void SetData<T>(IEnumerable<T> datas)
        {
            var selectChanged = false;
            var selectList = selectDatas as List<T>;
            var source = datas.ToArray();
            for (var i = selectList.Count - 1; i >= 0; i--)
            {
                if (source.IndexOf(selectList[i]) < 0)
                {
                    selectList.RemoveAt(i);
                    selectChanged = true;
                }
            }

            database = source;
            RefreshUI<T>();

            if (selectChanged)
            {
                OnSelectChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// A value missing from the current data clears the whole selection instead of being
        /// ignored.
        /// </summary>
        public void SetSelectData<T>(T selectData)
        {
            var source = database as T[];
            if (!source.Contains(selectData))
            {
                SetSelectEmpty();
                return;
            }

            var selectList = selectDatas as List<T>;
            if(selectList == null) selectDatas = selectList = new List<T>();

            var selectChanged = false;
            if (allowMultipleChoices)
            {
                // Toggle: remove the value if it is present, otherwise add it. Either way the
                // change is reported.
                if (!selectList.Remove(selectData))
                {
                    selectList.Add(selectData);
                }

                selectChanged = true;
            }
            else if (selectList.Count != 1 || !selectList.Contains(selectData))
            {
                // Runs only when the selection is not exactly this one value, so selecting the
                // current item again raises no event.
                selectList.Clear();
                selectList.Add(selectData);
                selectChanged = true;
            }

            if (!selectChanged) return;

            SyncSelectState(selectList, source);

            UpdateState();

            OnSelectChanged?.Invoke(this);
        }

        /// <summary>
        /// Relies on itemDatas matching datas in order. For example, in single-choice mode with
        /// datas [a, b] and selection [b], itemDatas[2] is selected and itemDatas[1] is not.
        /// </summary>
        private void SyncSelectState<T>(List<T> selectList, T[] datas)
        {
            var offset = allowMultipleChoices ? 0 : 1;
            for (var i = 0; i < datas.Length; i++)
            {
                var data = datas[i];
                itemDatas[i + offset].IsSelect = selectList.Contains(data);
            }

            if (!allowMultipleChoices)
            {
                // The empty item is on exactly when nothing is selected.
                itemDatas[0].IsSelect = selectList.Count <= 0;
            }

            view.UpdateContents(itemDatas);
        }

        /// <summary>
        /// Rebuilds every item from the database, then pushes the list to the view. Each
        /// OnSelectStateChanged routes back into SetSelect, UnsetSelect or SetSelectEmpty.
        /// </summary>
        private void RefreshUI<T>()
        {
            var source = database as T[];
            var initItemUI = initItemDel as Action<bool, T, HorizontalSelectItem>;
            var selectList = selectDatas as List<T>;

            itemDatas.Clear();
            if (!allowMultipleChoices)
            {
                itemDatas.Add(new HorizontalSelectItemData
                {
                    IsEmpty = true,
                    IsSelect = selectList.Count <= 0,
                    RefreshUI = (itemData, itemUi) =>
                    {
                        initItemUI?.Invoke(true, default, itemUi);
                    },
                    OnSelectStateChanged = isOn =>
                    {
                        if(isOn) SetSelectEmpty();
                    },
                    OnSelectItem = OnSelectItem,
                });
            }

            for (var i = 0; i < source.Length; i++)
            {
                var data = source[i];
                itemDatas.Add(new HorizontalSelectItemData
                {
                    Data = data,
                    IsEmpty = false,
                    IsSelect = selectList.Contains(data),
                    RefreshUI = (itemData, itemUi) =>
                    {
                        // Reads the value from the item data, which the view may pass back, rather
                        // than from the captured loop variable.
                        var data = default(T);
                        if (itemData.Data is T t) data = t;
                        initItemUI?.Invoke(false, data, itemUi);
                    },
                    OnSelectStateChanged = isOn =>
                    {
                        if (isOn) SetSelect(data);
                        else UnsetSelect(data);
                    },
                    OnSelectItem = OnSelectItem,
                });
            }

            view.UpdateContents(itemDatas);
            
            UpdateState();
        }

        /// <summary>
        /// In single-choice mode a click on an item that is already selected does nothing, so the
        /// selection cannot be cleared by clicking it again.
        /// </summary>
        private void OnSelectItem(HorizontalSelectItemData data)
        {
            if (allowMultipleChoices)
            {
                data.IsSelect = !data.IsSelect;
                data.OnSelectStateChanged?.Invoke(data.IsSelect);
            }
            else
            {
                if (!data.IsSelect)
                {
                    data.IsSelect = true;
                    data.OnSelectStateChanged?.Invoke(data.IsSelect);
                }
            }
        }

        /// <summary>
        /// Valid only when at least one value is selected.
        /// </summary>
        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = selectDatas.Count > 0;
            return hasBeenConfigured;
        }
    }
}
