/*
 * Makes an IVerticalView a focus container that tracks focus by data index rather than by cell,
 * because a cell may not exist for every index. CheckAndActive is the hub: it rejects out-of-range
 * indices by clearing focus, records the index, makes the view jump there and focuses the
 * FocusElement inside the resulting cell. TryNavigateTo, the focus first, last and target
 * overrides and the dirty-flag refresh in Update all go through it. Axis input and
 * SelectNext/SelectPrevious are handed to NavigateTo. verticalView is fetched in OnInitController,
 * or lazily by HasInteractableElement.
 */
using System.Collections.Generic;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FEC/VerticalViewFEC")]
    [FocusProxyTarget(typeof(IVerticalView))]
    public class VerticalViewFEC : FocusElementContainer
    {
        /// <summary>
        /// Vertical axis binding on LeftAll with its action description hidden.
        /// </summary>
        [SerializeField]
        private KeyConfigRef<AxisKeyConfig> keyConfig = new KeyConfigRef<AxisKeyConfig>()
        {
            KeyConfig = new AxisKeyConfig(AxisActionType.LeftAll)
            {
                DirectionType = CheckDirectionType.Vertical,
                ActionDescriptionInfo = new ActionDescriptionInfo()
                {
                    DisplayType = DisplayType.Hide,
                },
            }
        };

        private IActionBindHandle<AxisAB> axisDirectionHandle;

        /// <summary>
        /// Data index of the focused item. CheckAndActive only stores values in 0..DataCount-1.
        /// </summary>
        private int currentIndex;

        [SerializeField]
        protected bool autoSelectItem = true;

        /// <summary>
        /// When set, OnInitController has the view pass every cell to InitCells, which adds a
        /// FocusElement where one is missing.
        /// </summary>
        [SerializeField]
        protected bool autoAddFocusElement = true;

        protected override bool SupportNavMode => false;

        protected override bool SupportLoopSelection => true;

        public override bool HasInteractableElement
        {
            get
            {
                // Fetched lazily so the property works before OnInitController has run.
                if (verticalView == null)
                {
                    verticalView = GetComponent<IVerticalView>();
                }

                if (verticalView == null)
                {
                    return false;
                }

                return verticalView.DataCount > 0;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // The stored focus is forgotten, so the next enable's clamp lands on index 0.
            if (controllerFocusMode == ControllerFocusMode.KeepOrFirst)
            {
                //OnDisable避免在OnDisableController后再做childrenChange的检查
                //这样会导致OnEnable在启用这个团后，在数据更新后变更至FocusFirst
                currentFocusElement = null;
                currentIndex = 0;
            }
        }

        protected override void OnInitController()
        {
            if (enableInputControl)
            {
                axisDirectionHandle = this.ReqActionBind<AxisAB>(true);
                axisDirectionHandle.ActionBind.Init(keyConfig);
                axisDirectionHandle.ActionBind.SetCallback(OnTrigger);
            }

            verticalView = GetComponent<IVerticalView>();
            // Content updates also call NotifyChildChanged, while cell count changes only mark the
            // dirty flag. Both are settled in Update.
            verticalView.OnUpdateContents += OnUpdateContents;
            verticalView.ListViewContext.OnCellCountChanged += OnCellCountChanged;
            if (autoAddFocusElement)
            {
                verticalView.InitCells(InitCells);
            }
        }

        /// <summary>
        /// Set by content or cell count changes and cleared by CheckAndActive, so several changes
        /// in one frame cost a single re-focus.
        /// </summary>
        private bool childCountDirty;

        private void OnCellCountChanged()
        {
            childCountDirty = true;
        }

        private void OnUpdateContents()
        {
            childCountDirty = true;
            NotifyChildChanged();
        }

        private void Update()
        {
            if (!childCountDirty)
            {
                return;
            }

            childCountDirty = false;
            // Example: with currentIndex 7 and DataCount shrunk to 5, focus moves to index 4. With
            // DataCount 0, the clamp gives -1 and CheckAndActive clears the focus.
            CheckAndActive(Mathf.Clamp(currentIndex, 0, verticalView.DataCount - 1));
        }

        /// <summary>
        /// Objects that are not Components, or that already have a FocusElement anywhere below
        /// them, are left alone. Otherwise a FocusElement is added to the cell's own GameObject.
        /// </summary>
        private void InitCells(IListViewCell cell)
        {
            var component = cell as Component;
            if (component == null)
            {
                return;
            }
            var focusElement = component.GetComponentInChildren<FocusElement>();
            if (!focusElement)
            {
                component.gameObject.AddComponent<FocusElement>();
            }
        }

        private void OnTrigger(AxisEventArgs eventargs)
        {
            NavigateTo(eventargs.Value,  true); 
        }

        public override bool TryNavigateTo(Vector2 dir)
        {
            // When no cell exists for currentIndex, focus is first reset to the cell with the
            // smallest data index, and the step below starts from there. With no cells at all, -1
            // is passed, which only clears focus.
            if (ObjectUtility.IsNull(verticalView.GetCell(currentIndex)))
            {
                //Note:这种情况下Count数和Cell数不一致，YieldingCell可能处于Yielding状态，cell会被FecFator跳过。 这种情况下使用所有Cell中坐标在最上方的Cell作为初始Focus对象。
                using var cellsItem = CollectionPool.GetCollectionScope<List<IListViewCell>>(out var cells);
                verticalView.GetAllCells(cells);
                var topMostIndex = -1;
                for (var i = 0; i < cells.Count; i++)
                {
                    var cell = cells[i];
                    if (topMostIndex < 0 || cell.Index < topMostIndex)
                    {
                        topMostIndex = cell.Index;
                    }
                }
                
                CheckAndActive(topMostIndex);
            }
            // Example with DataCount 5: Up from 0 goes to 4, and Down from 4 goes to 0, only with
            // loopSelection; otherwise the index moves by one. Left, right and blocked moves
            // return false.
            switch (GetDirection(dir))
            {
                case DirectionType.Up:
                {
                    if (loopSelection && currentIndex == 0)
                    {
                        return CheckAndActive(verticalView.DataCount - 1);
                    }
                    else if (currentIndex > 0)
                    {
                        return CheckAndActive(currentIndex - 1);
                    }
                }
                    break;
                case DirectionType.Down:
                {
                    if (loopSelection && currentIndex == verticalView.DataCount - 1)
                    {
                        return CheckAndActive(0);
                    }
                    else if (currentIndex < verticalView.DataCount - 1)
                    {
                        return CheckAndActive(currentIndex + 1);
                    }
                }
                    break;
            }
            return false;
        }

        protected override void OnEnableController()
        {
            // With no data, nothing is focused here. A later content update marks the dirty flag,
            // and Update then focuses the clamped index.
            if (verticalView.DataCount > 0)
            {
                switch (controllerFocusMode)
                {
                    case ControllerFocusMode.KeepOrFirst:
                    case ControllerFocusMode.KeepLast:
                        // The keep modes return to the stored index clamped into range; for
                        // example, index 9 with 6 items becomes 5.
                        if (!CheckAndActive(Mathf.Clamp(currentIndex, 0, verticalView.DataCount - 1)))
                        {
                            currentIndex = 0;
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
            }
        }

        protected override void AddElement(FocusElement focusElement)
        {
        }

        protected override void RemoveElement(FocusElement focusElement)
        {
        }

        protected override bool FocusFirst()
        {
            return CheckAndActive(0);
        }

        protected override bool FocusLast()
        {
            return CheckAndActive(verticalView.DataCount - 1);
        }

        /// <summary>
        /// Finds which cell holds the element. The match is found in GetAllCells, and that cell's
        /// data index is what gets passed on.
        /// </summary>
        protected override bool FocusTarget(FocusElement focusElement)
        {
            // Returns false when the element is not inside a cell, or when that cell is not among
            // the view's current cells.
            var cell = focusElement.GetComponentInParent<IListViewCell>();
            if (ObjectUtility.IsNull(cell))
            {
                return false;
            }

            using var cellsItem = CollectionPool.GetCollectionScope<List<IListViewCell>>(out var cells); 
            verticalView.GetAllCells(cells);
            for (var i = 0; i < cells.Count; i++)
            {
                if (cells[i] == cell)
                {
                    return CheckAndActive(cells[i].Index);
                }
            }
            return false;
        }

        /// <summary>
        /// Steps by calling NavigateTo with a direction chosen from controllerNavMode, and returns
        /// false whatever the outcome. Other nav modes do nothing.
        /// </summary>
        public override bool SelectPrevious()
        {
            switch (controllerNavMode)
            {
                case ControllerNavMode.Vertical:
                    NavigateTo(Vector2.up, false);
                    break;
                case ControllerNavMode.Horizontal:
                    NavigateTo(Vector2.left, false);
                    break;
            }

            return false;
        }

        public override bool SelectNext()
        {
            switch (controllerNavMode)
            {
                case ControllerNavMode.Vertical:
                    NavigateTo(Vector2.down, false);
                    break;
                case ControllerNavMode.Horizontal:
                    NavigateTo(Vector2.right, false);
                    break;
            }

            return false;
        }

        private IVerticalView verticalView;

        /// <summary>
        /// Clearing the dirty flag first means a pending re-focus in Update is dropped once any
        /// focus call has run. Out-of-range indices clear focus and return false without changing
        /// currentIndex. Otherwise the result is true, even when no cell exists yet for the index.
        /// </summary>
        private bool CheckAndActive(int index)
        {
            childCountDirty = false;
            if (index < 0 || index >= verticalView.DataCount)
            {
                SetFocus(null); 
                return false;
            }

            currentIndex = index;

            verticalView.JumpTo(index, autoSelectItem);

            // The cell is looked up after JumpTo has moved the view to the index. If no cell comes
            // back, focus is cleared.
            var component = verticalView.GetCell(index) as Component;
            if (component != null)
            {
                var focusElement = component.GetComponentInChildren<FocusElement>();
                SetFocus(focusElement);
            }
            else
            {
                SetFocus(null);
            }

            return true;
        }
    }
}
