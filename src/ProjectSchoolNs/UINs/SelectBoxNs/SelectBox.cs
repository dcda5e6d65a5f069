/*
 * Pop-up selection boxes, each registered under an owner object in a static dictionary, so the
 * registry holds at most one box per owner. CreateSelectBox spawns a prefab on the top UI layer
 * and records it. The Get, TryGet, Close, Refresh and GetOrCreate helpers look a box up by its
 * owner. A box closes itself when the left button goes down outside its rect or when its empty
 * button is clicked, and Close removes the registry entry before destroying the object. The
 * generic subclass wraps a table box, sets it up once in Init and passes its selection and cell
 * events on.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CommonUI;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.SelectBoxNs
{
    public abstract class SelectBox : MonoBehaviour, ISelectBox
    {
        public event Action OnClickEmpty;
        public event Action OnClose;

        [SerializeField]
        protected Button emptyBtn;
        [SerializeField]
        RectTransform boxRectTransform;

        /// <summary>
        /// Shared by every SelectBox subclass and keyed by owner, so a second box created for the
        /// same owner replaces the earlier entry without closing it.
        /// </summary>
        protected static Dictionary<object, ISelectBox> boxDict = new Dictionary<object, ISelectBox>();

        /// <summary>
        /// Key under which this box is registered. Only CreateSelectBox sets it, so for a box
        /// placed any other way it stays null and Close leaves the registry untouched.
        /// </summary>
        private object owner;

        protected virtual void Awake()
        {
            if (emptyBtn)
            {
                emptyBtn.onClick.AddListener(ClickEmpty);
            }
        }

        private void ClickEmpty()
        {
            // Closes before raising OnClickEmpty, so handlers find the owner's registry entry
            // already removed and may open a new box for it.
            Close();
            OnClickEmpty?.Invoke();
        }

        private AdaptiveRectTransform adaptiveRectTransform;
        /// <summary>
        /// Looked up on first access and added to the GameObject if absent, then cached in the
        /// field.
        /// </summary>
        public AdaptiveRectTransform AdaptiveRectTransform
        {
            get
            {
                if (adaptiveRectTransform == null && !TryGetComponent(out adaptiveRectTransform))
                {
                    adaptiveRectTransform = gameObject.AddComponent<AdaptiveRectTransform>();
                }
                return adaptiveRectTransform;
            }
        }

        /// <summary>
        /// 设置弹窗的参照目标
        /// </summary>
        public void SetTarget(Transform target)
        {
            // Targets that are not RectTransforms, null included, are ignored and leave the
            // position unchanged.
            if (!(target is RectTransform targetRectTransform))
            {
                return;
            }
            AdaptiveRectTransform.SetTargetByDefault(targetRectTransform);
        }

        /// <summary>
        /// 关闭弹窗
        /// </summary>
        public void Close()
        {
            if (owner != null)
            {
                boxDict.Remove(owner);
            }
            // Unity destroys the object at the end of the frame, so OnClose handlers still run
            // while it exists.
            Destroy(gameObject);
            OnClose?.Invoke();
        }

        /// <summary>
        /// Runs every frame but acts only on the frame the left button goes down: a press inside
        /// the box's rect keeps it open, and any other press closes it.
        /// </summary>
        private void Update()
        {
            if (!Module<InputModule>.Instance.LeftButtonDown)
            {
                return;
            }
            if (boxRectTransform == null)
            {
                boxRectTransform = GetComponent<RectTransform>();
            }
            // Maps the pointer position into the box's local space so it can be tested against
            // rect, whose coordinates are relative to the pivot.
            var pos = boxRectTransform.worldToLocalMatrix.MultiplyPoint(Module<InputModule>.Instance.MousePosition);
            if (boxRectTransform.rect.Contains(pos))
            {
                return;
            }
            Close();
        }

        /// <summary>
        /// Returns null for a null owner. Otherwise it spawns the named prefab on the top UI layer
        /// and records it under the owner.
        /// </summary>
        public static TSelectBox CreateSelectBox<TSelectBox>(object owner, string selectBoxName) where TSelectBox : SelectBox
        {
            if (owner == null)
            {
                return null;
            }
            var selectBox = ObjectTable.GetUIDataInstanceComponment<TSelectBox>(selectBoxName, UILayer.TopUI, null);
            selectBox.owner = owner;
            boxDict[owner] = selectBox;
            return selectBox;
        }

        public static TSelectBox GetSelectBox<TSelectBox>(object owner) where TSelectBox : SelectBox
        {
            if (owner == null)
            {
                return null;
            }
            if (!boxDict.TryGetValue(owner, out var selectBox))
            {
                return null;
            }
            return selectBox as TSelectBox;
        }

        /// <summary>
        /// Fails when the owner is null, has no box, or holds a box of another type.
        /// </summary>
        public static bool TryGetSelectBox<TSelectBox>(object owner, out TSelectBox result) where TSelectBox : SelectBox
        {
            if (owner == null)
            {
                result = null;
                return false;
            }
            if (!boxDict.TryGetValue(owner, out var selectBox))
            {
                result = null;
                return false;
            }
            if (selectBox is TSelectBox selectBox1)
            {
                result = selectBox1;
                return true;
            }
            result = null;
            return false;
        }

        public static bool CloseSelectBox(object owner)
        {
            if (owner == null)
            {
                return false;
            }
            if (!boxDict.TryGetValue(owner, out var selectBox))
            {
                return false;
            }
            // Close also removes the registry entry, so a second call for the same owner returns
            // false.
            selectBox.Close();
            return true;
        }

        public static bool RefreshSelectBox(object owner)
        {
            if (owner == null)
            {
                return false;
            }
            if (!boxDict.TryGetValue(owner, out var selectBox))
            {
                return false;
            }
            selectBox.RefreshBox();
            return true;
        }

        /// <summary>
        /// Returns true only when a new box was created. Example: an owner that already holds a box
        /// of the requested type gets that box back with false. An owner holding a box of another
        /// type has that box closed first, then receives a new one with true.
        /// </summary>
        public static bool GetOrCreateSelectBox<TSelectBox>(object owner, string selectBoxName, out TSelectBox selectBox) where TSelectBox : SelectBox
        {
            if (owner == null)
            {
                selectBox = null;
                return false;
            }
            if (boxDict.TryGetValue(owner, out var sBox))
            {
                if (sBox is TSelectBox tBox)
                {
                    selectBox = tBox;
                    return false;
                }
                sBox.Close();
            }

            selectBox = CreateSelectBox<TSelectBox>(owner, selectBoxName);
            return true;
        }

        public abstract void Init(IReadOnlyList<string> styleNames);
        public abstract void UpdateTitle(string title);
        public abstract void RefreshBox();
    }

    /// <summary>
    /// Wraps a table box whose list cells are TListViewCell and raises its cell and selection
    /// events again for this box's subscribers.
    /// </summary>
    public abstract class SelectBox<TData, TTableBox, TListViewCell> : SelectBox, ISelectBox<TData>
        where TTableBox : UnityEngine.Component, ITableBox<TData>
        where TListViewCell : IListViewCell<IViewData<TData>>
    {
        [SerializeField]
        protected TTableBox tableBox;

        public event Action<TListViewCell> OnInitCell;

        public event Action<IReadOnlyList<TData>> OnSelectItems;

        public event Action<TListViewCell> OnBeforeUpdateContent;

        public event Action<TListViewCell> OnAfterUpdateContent;

        public ITableBox<TData> TableBox => tableBox;

        private bool inited;

        /// <summary>
        /// Runs once per instance. OnInitTableBox must come before tableBox.Init so that drag is
        /// already off and single selection is set when the table box sets up its cells and styles.
        /// </summary>
        public override void Init(IReadOnlyList<string> styleNames)
        {
            if (inited)
            {
                return;
            }
            inited = true;
            OnInitTableBox();
            tableBox.Init(styleNames);
        }

        public override void UpdateTitle(string title)
        {
            tableBox.UpdateTitle(title);
        }

        /// <summary>
        /// With refreshBox false the data is only stored and appears at the next RefreshBox.
        /// </summary>
        public void UpdateContent(IReadOnlyList<TData> datas, bool refreshBox)
        {
            tableBox.UpdateData(datas, refreshBox);
        }

        protected virtual void OnInitTableBox()
        {
            tableBox.ListView.ListViewContext.SelectMode = SelectMode.Single;
            tableBox.TitleContext = new TableBoxTitleContext();
            tableBox.AllowDrag = false;
            tableBox.OnSelectItems += InternalSelectItems;
            tableBox.ListView.ListViewContext.OnBeforeUpdateContent += BeforeUpdateContent;
            tableBox.ListView.ListViewContext.OnAfterUpdateContent += AfterUpdateContent;
            tableBox.ListView.InitCells(InitCell);
        }

        /// <summary>
        /// Cells of other types are skipped, so this event and the other cell events fire only for
        /// TListViewCell instances.
        /// </summary>
        private void AfterUpdateContent(IListViewCell cell)
        {
            if (cell is TListViewCell castCell)
            {
                OnAfterUpdateContent?.Invoke(castCell);
            }
        }

        private void BeforeUpdateContent(IListViewCell cell)
        {
            if (cell is TListViewCell castCell)
            {
                OnBeforeUpdateContent?.Invoke(castCell);
            }
        }

        protected virtual void InitCell(IListViewCell cell)
        {
            if (cell is TListViewCell firstCell)
            {
                OnInitCell?.Invoke(firstCell);
            }
        }

        private void InternalSelectItems(IReadOnlyList<TData> datas)
        {
            OnSelectItems?.Invoke(datas);
        }

        public override void RefreshBox()
        {
            tableBox.RefreshTable();
        }
    }
}
