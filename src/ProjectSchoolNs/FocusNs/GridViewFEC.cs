/*
 * Moves focus across an IGridView's cells by data index instead of tracking FocusElement children,
 * which is why AddElement and RemoveElement are empty. currentIndex is the only focus state. Every
 * move goes through CheckAndActive, which validates the index, calls JumpTo, then focuses the
 * first FocusElement under the cell that GetCell returns. Axis input is reoriented for horizontal
 * Scroller layouts before NavigateTo, and TryNavigateTo maps the index to row and column using the
 * group count. Cell-count and content events only set a dirty flag, and the next Update refocuses
 * the clamped current index.
 */
namespace ProjectSchoolNs.FocusNs
{
    using System.Collections.Generic;
    using FrameworkNs.PoolNs;
    using FrameworkNs.UtilitiesNs;
    using InputNs;
    using InputNs.ActionBindNs;
    using InputNs.PresetNs;
    using ProjectSchoolNs.UINs.ListViewNs;
    using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
    using UnityEngine;

    /// <summary>
    /// 网格视图焦点元素容器。
    /// 支持2D网格导航，横向/纵向切换，自动滚动。
    /// </summary>
    [AddComponentMenu("FEC/GridViewFEC")]
    [FocusProxyTarget(typeof(IGridView))]
    public class GridViewFEC : FocusElementContainer
    {
        /// <summary>
        /// Bound only when enableInputControl is true at controller init.
        /// </summary>
        [SerializeField]
        private KeyConfigRef<AxisKeyConfig> keyConfig = new()
        {
            KeyConfig = new AxisKeyConfig(AxisActionType.LeftAll)
            {
                DirectionType = CheckDirectionType.Full,
                ActionDescriptionInfo = new ActionDescriptionInfo { DisplayType = DisplayType.Hide },
            }
        };

        /// <summary>
        /// Passed as JumpTo's second argument on every focus change.
        /// </summary>
        [SerializeField]
        protected bool autoSelectItem = true;

        /// <summary>
        /// When true, each cell passing through InitCells gets a FocusElement if its hierarchy
        /// lacks one.
        /// </summary>
        [SerializeField]
        protected bool autoAddFocusElement = true;

        private IActionBindHandle<AxisAB> axisDirectionHandle;
        /// <summary>
        /// A data index, not a cell or child index. It is reset to 0 on disable only in Last mode.
        /// </summary>
        private int currentIndex;
        private IGridView gridView;
        /// <summary>
        /// Set by cell-count and content events and cleared by CheckAndActive, so an explicit focus
        /// change in the same frame cancels the deferred refocus.
        /// </summary>
        private bool childCountDirty;

        protected override bool SupportNavMode => false;

        protected override bool SupportLoopSelection => false;

        public override bool HasInteractableElement
        {
            get
            {
                // Fetched lazily because this property can be read before OnInitController. It is
                // true whenever there is data, even if no cells exist yet.
                if (this.gridView == null)
                {
                    this.gridView = this.GetComponent<IGridView>();
                }

                if (this.gridView == null)
                {
                    return false;
                }

                return this.gridView.DataCount > 0;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Only Last mode forgets its position on disable. The other modes keep currentIndex
            // for OnEnableController to restore.
            if (this.controllerFocusMode == ControllerFocusMode.Last)
            {
                this.currentFocusElement = null;
                this.currentIndex = 0;
            }
        }

        protected override void OnInitController()
        {
            if (this.enableInputControl)
            {
                this.axisDirectionHandle = this.ReqActionBind<AxisAB>();
                this.axisDirectionHandle.ActionBind.Init(this.keyConfig);
                this.axisDirectionHandle.ActionBind.SetCallback(this.OnTrigger);
            }

            // An IGridView component is required here; the calls below dereference it without a
            // check.
            this.gridView = this.GetComponent<IGridView>();
            this.gridView.OnUpdateContents += this.OnUpdateContents;
            this.gridView.ListViewContext.OnCellCountChanged += this.OnCellCountChanged;
            if (this.autoAddFocusElement)
            {
                this.gridView.InitCells(this.InitCells);
            }
        }

        private void OnCellCountChanged()
        {
            this.childCountDirty = true;
        }

        private void Update()
        {
            if (!this.childCountDirty)
            {
                return;
            }

            this.childCountDirty = false;
            // Example: focus at 9 and data shrinks to 5 gives index 4. With no data, Clamp(x, 0,
            // -1) returns -1 and CheckAndActive clears focus.
            this.CheckAndActive(Mathf.Clamp(this.currentIndex, 0, this.gridView.DataCount - 1));
        }

        private void OnUpdateContents()
        {
            this.childCountDirty = true;
            this.NotifyChildChanged();
        }

        private void InitCells(IListViewCell cell)
        {
            // Cells that are not Components can't carry a FocusElement and are skipped.
            if (cell is not Component component)
            {
                return;
            }

            if (!component.GetComponentInChildren<FocusElement>())
            {
                component.gameObject.AddComponent<FocusElement>();
            }
        }

        private void OnTrigger(AxisEventArgs eventargs)
        {
            if (this.gridView is Component component &&
                component.TryGetComponent(out FancyScrollView.Scroller scroller) &&
                scroller.ScrollDirection == FancyScrollView.ScrollDirection.Horizontal)
            {
                // Swaps and negates the axes: up (0,1) becomes (-1,0) and right (1,0) becomes
                // (0,-1).
                eventargs.Value = new Vector2(-eventargs.Value.y, -eventargs.Value.x);
            }

            this.NavigateTo(eventargs.Value);
        }

        public override bool TryNavigateTo(Vector2 dir)
        {
            var direction = GetDirection(dir);
            var itemCount = this.gridView.DataCount;

            if (itemCount <= 0)
            {
                return false;
            }

            // When the current index has no cell, focus first jumps to the lowest cell index
            // found. If GetAllCells returns nothing, index stays -1, focus is cleared and the old
            // currentIndex is still used below.
            if (this.gridView.GetCell(this.currentIndex).IsNull())
            {
                using (CollectionPool.GetCollectionScope(out List<IListViewCell> cells))
                {
                    this.gridView.GetAllCells(cells);

                    var index = -1;
                    for (var i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        if (index < 0 || cell.Index < index)
                        {
                            index = cell.Index;
                        }
                    }

                    this.CheckAndActive(index);
                }
            }

            // The group count is at least 1 to keep the division valid. Example: 10 items in
            // groups of 4 gives 3 rows; index 6 is row 1, column 2, and Down clamps 10 to 9.
            var groupCount = Mathf.Max(this.gridView.GridViewContext.GetGroupCount.Invoke(), 1);
            var rows = Mathf.CeilToInt((float)itemCount / groupCount);
            var row = this.currentIndex / groupCount;
            var column = this.currentIndex % groupCount;
            switch (direction)
            {
                case DirectionType.Up:
                    if (row <= 0)
                    {
                        break;
                    }

                    return this.CheckAndActive(Mathf.Clamp(this.currentIndex - groupCount, 0, itemCount - 1));
                case DirectionType.Down:
                    if (row + 1 >= rows)
                    {
                        break;
                    }

                    return this.CheckAndActive(Mathf.Clamp(this.currentIndex + groupCount, 0, itemCount - 1));
                case DirectionType.Left:
                    if (column <= 0)
                    {
                        break;
                    }

                    return this.CheckAndActive(Mathf.Clamp(this.currentIndex - 1, 0, itemCount - 1));
                case DirectionType.Right:
                    if (column + 1 >= groupCount)
                    {
                        break;
                    }

                    return this.CheckAndActive(Mathf.Clamp(this.currentIndex + 1, 0, itemCount - 1));
            }

            // Reached at a grid edge or for any other direction value.
            return false;
        }

        protected override void OnEnableController()
        {
            if (this.gridView.DataCount > 0)
            {
                switch (this.controllerFocusMode)
                {
                    case ControllerFocusMode.KeepOrFirst:
                    case ControllerFocusMode.KeepLast:
                        {
                            // If restoring the remembered index fails, it falls back to the first
                            // item.
                            if (!this.CheckAndActive(Mathf.Clamp(this.currentIndex, 0, this.gridView.DataCount - 1)))
                            {
                                this.currentIndex = 0;
                                this.FocusFirst();
                            }

                            break;
                        }
                    case ControllerFocusMode.First:
                        this.FocusFirst();
                        break;
                    case ControllerFocusMode.Last:
                        this.FocusLast();
                        break;
                }
            }
        }

        /// <summary>
        /// Empty because focus targets come from cells by index, not from registered elements.
        /// </summary>
        protected override void AddElement(FocusElement focusElement)
        {
        }

        protected override void RemoveElement(FocusElement focusElement)
        {
        }

        protected override bool FocusFirst()
        {
            return this.CheckAndActive(0);
        }

        protected override bool FocusLast()
        {
            // With no data this passes -1, which clears focus and returns false.
            return this.CheckAndActive(this.gridView.DataCount - 1);
        }

        protected override bool FocusTarget(FocusElement focusElement)
        {
            // Finds the cell in the GetAllCells list and passes its data index (cell.Index) to
            // CheckAndActive.
            var cell = focusElement.GetComponentInParent<IListViewCell>();
            // Elements outside any list-view cell can't be mapped to an index.
            if (cell.IsNull())
            {
                return false;
            }

            using (CollectionPool.GetCollectionScope(out List<IListViewCell> focusElements))
            {
                this.gridView.GetAllCells(focusElements);

                for (var i = 0; i < focusElements.Count; i++)
                {
                    // Compares references, so only the cell instance itself matches.
                    if (focusElements[i] != cell)
                    {
                        continue;
                    }

                    return this.CheckAndActive(focusElements[i].Index);
                }

                return false;
            }
        }

        public override bool SelectPrevious()
        {
            var itemCount = this.gridView.DataCount;
            if (itemCount <= 0)
            {
                return false;
            }

            // Steps linearly across row boundaries and stays at the ends through clamping. It
            // reports false even when focus moved; SelectNext does the same.
            this.CheckAndActive(Mathf.Clamp(this.currentIndex - 1, 0, itemCount - 1));
            return false;
        }

        public override bool SelectNext()
        {
            var itemCount = this.gridView.DataCount;
            if (itemCount <= 0)
            {
                return false;
            }

            this.CheckAndActive(Mathf.Clamp(this.currentIndex + 1, 0, itemCount - 1));
            return false;
        }

        private bool CheckAndActive(int index)
        {
            // Clearing the flag here makes any explicit focus change supersede a pending refocus
            // from Update.
            this.childCountDirty = false;

            if (index < 0 || index >= this.gridView.DataCount)
            {
                this.SetFocus(null);
                return false;
            }

            this.currentIndex = index;
            // JumpTo runs before GetCell, so the lookup happens after the view has been asked to
            // bring the index into view.
            this.gridView.JumpTo(index, this.autoSelectItem);

            if (this.gridView.GetCell(index) is Component component)
            {
                var focusElement = component.GetComponentInChildren<FocusElement>();
                this.SetFocus(focusElement);
            }
            else
            {
                // With no cell component, focus is cleared but currentIndex is kept and the method
                // still returns true.
                this.SetFocus(null);
            }

            return true;
        }
    }
}
