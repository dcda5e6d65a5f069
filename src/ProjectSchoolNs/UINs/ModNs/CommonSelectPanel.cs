/*
 * Shows a searchable grid of values of any type and lets the user pick one or several of them.
 * Each value is wrapped in a CommonSelectItem that carries its selection flag, plus delegates that
 * adapt the caller's typed callbacks for drawing a cell and for giving its search text. The
 * single-pick SetData either confirms on the first click or, with needConfirm, marks a pick and
 * waits for the confirm button. The multi-pick overload toggles items and returns every selected
 * value on confirm. Each call rebuilds the items and rebinds the confirm button and cell handlers,
 * and confirming closes the panel through PopState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class CommonSelectPanel : UIPanelBase
    {
        [SerializeField] private TMP_Text titleTxt;
        [SerializeField] private GameObject searchInputRoot;
        [SerializeField] private TMP_InputField searchInput;
        [SerializeField] private GridView gridView;
        [SerializeField] private Button confirmBtn;
        [SerializeField] private GameObject confirmBtnRoot;
        [SerializeField] private TMP_Text selectCountTxt;
        [SerializeField] private GameObject selectCountRoot;

        protected override void Awake()
        {
            base.Awake();
            if (searchInput)
            {
                searchInput.onValueChanged.AddListener(OnSearchChanged);
            }
        }

        /// <summary>
        /// Passes the typed text to the grid, which matches items through the GetMatchStringFunc
        /// that SetData sets on each item.
        /// </summary>
        private void OnSearchChanged(string value)
        {
            gridView.SetSearchString(value, true);
        }

        public void SetPanelInfo(string panelname)
        {
            if (titleTxt)
            {
                titleTxt.text = panelname;
            }
        }

        public void SetPlaceholder(string placeholder)
        {
            if (searchInput != null)
            {
                // The placeholder is only updated when it is a TMP_Text; any other placeholder
                // graphic is left unchanged.
                if (searchInput.placeholder is TMP_Text text && text)
                {
                    text.text = placeholder;
                }
            }
        }

        /// <summary>
        /// 设置当前物件选择面板数据
        /// </summary>
        /// <param name="currentSelect">当前选中</param>
        /// <param name="contents">列表内容</param>
        /// <param name="updateUIAction">更新UI事件</param>
        /// <param name="onConfirm">确认事件</param>
        /// <param name="getMatchStringFunc">搜索中取得匹配字符串的回调</param>
        /// <param name="needConfirm"></param>
        /// <typeparam name="TData">数据类型</typeparam>
        public virtual void SetData<TData>(
            TData currentSelect,
            IEnumerable<TData> contents,
            Action<CommonSelectItemUI, TData> updateUIAction,
            Action<TData> onConfirm,
            Func<TData, string> getMatchStringFunc = null,
            bool needConfirm = false)
        {
            // Grid cells only carry untyped item data, so the caller's callback runs only when the
            // data is a TData; null or mismatched data skips drawing.
            Action<CommonSelectItemUI> updateUI = ui =>
            {
                if (ui.Data?.Data is TData data)
                {
                    updateUIAction?.Invoke(ui, data);
                }
            };

            // Data that is not a TData matches against an empty string; when getMatchStringFunc is
            // null, the result is null instead.
            Func<CommonSelectItem, string> matchStringFunc = item =>
            {
                if (item.Data is TData data)
                {
                    return getMatchStringFunc?.Invoke(data);
                }

                return string.Empty;
            };

            if (searchInputRoot)
            {
                // The search box is shown only when the caller supplies a way to get match text.
                searchInputRoot.SetActive(getMatchStringFunc != null);
            }

            // Clears any search text left from an earlier call before the new items are shown.
            gridView.SearchString = null;

            // Contents are copied once into a pooled list, so the enumerable is read only once and
            // its count can size the items list; the list goes back to the pool when the method
            // ends.
            using var tmp = CollectionPool.GetCollectionScope(out List<TData> tmpList);
            tmpList.AddRange(contents);

            var items = new List<CommonSelectItem>(tmpList.Count);
            foreach (var it in tmpList)
            {
                // Selection uses the default equality comparer, so every item equal to
                // currentSelect starts selected, not just the first.
                items.Add(new CommonSelectItem
                {
                    Data = it,
                    IsSelect = EqualityComparer<TData>.Default.Equals(it, currentSelect),
                    UpdateUI = updateUI,
                    GetMatchStringFunc = matchStringFunc,
                });
            }

            // Confirm mode needs both needConfirm and an assigned confirm button; otherwise clicks
            // confirm at once. In confirm mode, clicking the selected item does nothing; any other
            // click clears all flags, selects that item, enables confirm and redraws the grid.
            Action<CommonSelectItemUI> onSelectItem = needConfirm && confirmBtn ? ui =>
            {
                if (ui.Data.IsSelect) return;
                foreach (var item in items)
                {
                    item.IsSelect = false;
                }
                ui.Data.IsSelect = true;
                confirmBtn.interactable = true;
                gridView.UpdateContents(items);
                
                OnSelectItem(ui.Data.Data);
            } : ui =>
            {
                if (ui.Data?.Data is TData data)
                {
                    // The isOpen check stops a click that arrives after the panel has closed from
                    // firing onConfirm again.
                    if (!isOpen) return;
                    onConfirm?.Invoke(data);
                    PopState();
                }
            };
            if (confirmBtnRoot)
            {
                confirmBtnRoot.SetActive(needConfirm);
            }
            if (confirmBtn)
            {
                // SetData can be called again on the same panel, so old listeners bound to earlier
                // item lists are removed first.
                confirmBtn.onClick.RemoveAllListeners();
                confirmBtn.onClick.AddListener(() =>
                {
                    if (!isOpen) return;
                    // The panel is popped before onConfirm runs, which is the reverse of the
                    // click-to-confirm path.
                    PopState();
                    if (items.Find(t => t.IsSelect)?.Data is TData data)
                    {
                        onConfirm?.Invoke(data);
                    }
                });
                // Confirm starts disabled unless currentSelect matched some item.
                confirmBtn.interactable = items.Find(t => t.IsSelect) != null;
            }
            
            // Every cell of type CommonSelectItemUI gets this call's click handler; other cell
            // types are ignored.
            gridView.InitCells(cell =>
            {
                if (cell is CommonSelectItemUI ui)
                {
                    ui.OnSelect = onSelectItem;
                };
            });
            gridView.UpdateContents(items);
            if (selectCountRoot)
            {
                selectCountRoot.SetActive(false);
            }
            // Runs even when currentSelect matched no item, so subclasses always see the starting
            // value.
            OnSelectItem(currentSelect);
        }

        /// <summary>
        /// Subclass hook that receives the starting selection and each newly picked value; the base
        /// does nothing.
        /// </summary>
        protected virtual void OnSelectItem<TData>(TData data)
        {}

        /// <summary>
        /// 设置当前物件选择面板数据
        /// </summary>
        /// <param name="currentSelect">当前选中</param>
        /// <param name="contents">列表内容</param>
        /// <param name="updateUIAction">更新UI事件</param>
        /// <param name="onConfirm">确认事件</param>
        /// <param name="getMatchStringFunc">搜索中取得匹配字符串的回调</param>
        /// <typeparam name="TData">数据类型</typeparam>
        public void SetData<TData>(
            IEnumerable<TData> currentSelect,
            IEnumerable<TData> contents,
            Action<CommonSelectItemUI, TData> updateUIAction,
            Action<IEnumerable<TData>> onConfirm,
            Func<TData, string> getMatchStringFunc = null,
            bool allowEmpty = true,
            bool showSelectCount = true)
        {
            Action<CommonSelectItemUI> updateUI = ui =>
            {
                if (ui.Data?.Data is TData data)
                {
                    updateUIAction?.Invoke(ui, data);
                }
            };

            Func<CommonSelectItem, string> matchStringFunc = item =>
            {
                if (item.Data is TData data)
                {
                    return getMatchStringFunc?.Invoke(data);
                }

                return string.Empty;
            };

            if (searchInputRoot)
            {
                searchInputRoot.SetActive(getMatchStringFunc != null);
            }

            gridView.SearchString = null;

            // The current values go into a pooled hash set for quick lookups, and duplicates
            // collapse into one entry.
            using var tmp = CollectionPool.GetHashSetScope(out HashSet<TData> currentSet);
            currentSet.AddRange(currentSelect);
            
            using var tmp2 = CollectionPool.GetCollectionScope(out List<TData> tmpList);
            tmpList.AddRange(contents);

            var items = new List<CommonSelectItem>(tmpList.Count);
            foreach (var it in tmpList)
            {
                items.Add(new CommonSelectItem
                {
                    Data = it,
                    IsSelect = currentSet.Contains(it),
                    UpdateUI = updateUI,
                    GetMatchStringFunc = matchStringFunc,
                });
            }

            // A click flips the item's flag. For example, with allowEmpty false and one item
            // selected, clicking that item clears it, Any returns false, and confirm is disabled.
            Action<CommonSelectItemUI> onSelectItem = ui =>
            {
                ui.Data.IsSelect = !ui.Data.IsSelect;
                confirmBtn.interactable = allowEmpty || items.Any(t => t.IsSelect);
                gridView.UpdateContents(items);

                if (showSelectCount && selectCountTxt)
                {
                    UpdateSelectCount(items);
                }

                // The subclass hook fires only when an item becomes selected, not when it is
                // cleared.
                if (ui.Data.IsSelect)
                {
                    OnSelectItem(ui.Data.Data);
                }
            };
            if (confirmBtnRoot)
            {
                confirmBtnRoot.SetActive(true);
            }
            if (confirmBtn)
            {
                confirmBtn.onClick.RemoveAllListeners();
                confirmBtn.onClick.AddListener(() =>
                {
                    if (!isOpen) return;
                    PopState();
                    // FindAll takes the selected items at click time, and Select casts each item's
                    // data back to TData when the result is read.
                    onConfirm?.Invoke(items.FindAll(t => t.IsSelect).Select(t => (TData)t.Data));
                });
                // Without allowEmpty, confirm starts disabled when nothing in currentSelect
                // matched an item.
                confirmBtn.interactable = allowEmpty || items.Any(t => t.IsSelect);
            }
            
            gridView.InitCells(cell =>
            {
                if (cell is CommonSelectItemUI ui)
                {
                    ui.OnSelect = onSelectItem;
                };
            });
            gridView.UpdateContents(items);

            if (selectCountRoot)
            {
                selectCountRoot.SetActive(showSelectCount);
            }
            if (showSelectCount && selectCountTxt)
            {
                UpdateSelectCount(items);
            }
        }

        private void UpdateSelectCount(List<CommonSelectItem> items)
        {
            // Counts flags across the full items list, so items hidden by the search filter are
            // still counted.
            var count = items.Count(t => t.IsSelect);
            // The count fills the {0} slot of the localized text.
            var text = I18nMgr.GetFormartText("已选择的数量", "已选择<color=#A8661C><size=28> {0} </size></color>个", count);
            selectCountTxt.text = text;
        }
    }
}
