// Stand-in for the Unity engine: UnityEngine.UI auto layout (ILayoutElement, LayoutElement, layout groups, ContentSizeFitter, LayoutRebuilder, LayoutUtility) with real sizing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's auto layout: property changes mark a layout root, CanvasUpdateRegistry
    /// queues it, and ForceRebuildLayoutImmediate computes sizes children first, then lets groups
    /// and fitters set rects from the root down, width before height. Child alignment, start
    /// corners and child scale are not modelled, so placement always starts at the top-left inside
    /// the padding.
    /// </summary>
    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }
        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    /// <summary>Something that sizes or places rects once the inputs are known (layout groups, fitters).</summary>
    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public static class LayoutUtility
    {
        // size kind: 0 min, 1 preferred, 2 flexible; the highest priority that gives a value >= 0 wins, ties take the largest.
        static float Get(RectTransform rect, int axis, int kind, float fallback)
        {
            if (rect == null) return 0f;
            float best = fallback;
            int bestPriority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                float v = axis == 0
                    ? (kind == 0 ? e.minWidth : kind == 1 ? e.preferredWidth : e.flexibleWidth)
                    : (kind == 0 ? e.minHeight : kind == 1 ? e.preferredHeight : e.flexibleHeight);
                if (v < 0f) continue;
                if (e.layoutPriority > bestPriority) { best = v; bestPriority = e.layoutPriority; }
                else if (e.layoutPriority == bestPriority && v > best) best = v;
            }
            return best;
        }

        public static float GetMinSize(RectTransform rect, int axis) => Get(rect, axis, 0, 0f);
        public static float GetPreferredSize(RectTransform rect, int axis) => Mathf.Max(Get(rect, axis, 0, 0f), Get(rect, axis, 1, 0f));
        public static float GetFlexibleSize(RectTransform rect, int axis) => Get(rect, axis, 2, 0f);
    }

    public static class LayoutRebuilder
    {
        static bool s_Rebuilding;

        /// <summary>Queues the layout root above rect; the queue runs on Canvas.ForceUpdateCanvases (each frame after LateUpdate).
        /// Marks made by a rebuild itself (the rects it resizes) are dropped.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || s_Rebuilding) return;
            var root = rect;
            // Walks up through any parent holding a LayoutGroup, even a disabled one; Unity only
            // climbs through active, enabled layout groups.
            for (var t = rect.parent as RectTransform; t != null && t.GetComponent<LayoutGroup>() != null; t = t.parent as RectTransform) root = t;
            CanvasUpdateRegistry.QueueLayout(root);
        }

        /// <summary>Inputs are computed children first, then sizes and places are set from the root down, width before height.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            bool outer = !s_Rebuilding;
            s_Rebuilding = true;
            try
            {
                for (int axis = 0; axis < 2; axis++)
                {
                    Calculate(layoutRoot, axis);
                    Control(layoutRoot, axis);
                }
            }
            finally { if (outer) s_Rebuilding = false; }
        }

        static IEnumerable<RectTransform> Children(RectTransform rect)
        {
            for (int i = 0; i < rect.childCount; i++)
                if (rect.GetChild(i) is RectTransform c && c.gameObject.activeInHierarchy) yield return c;
        }

        static void Calculate(RectTransform rect, int axis)
        {
            foreach (var c in Children(rect)) Calculate(c, axis);
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                if (axis == 0) e.CalculateLayoutInputHorizontal(); else e.CalculateLayoutInputVertical();
            }
        }

        static void Control(RectTransform rect, int axis)
        {
            // Controllers run in component order; Unity runs self controllers such as
            // ContentSizeFitter first, then the layout groups on the same object.
            foreach (var c in rect.GetComponents<ILayoutController>())
            {
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                if (axis == 0) c.SetLayoutHorizontal(); else c.SetLayoutVertical();
            }
            foreach (var c in Children(rect)) Control(c, axis);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set { m_IgnoreLayout = value; SetDirty(); } }
        public virtual float minWidth { get => m_MinWidth; set { m_MinWidth = value; SetDirty(); } }
        public virtual float minHeight { get => m_MinHeight; set { m_MinHeight = value; SetDirty(); } }
        public virtual float preferredWidth { get => m_PreferredWidth; set { m_PreferredWidth = value; SetDirty(); } }
        public virtual float preferredHeight { get => m_PreferredHeight; set { m_PreferredHeight = value; SetDirty(); } }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set { m_FlexibleWidth = value; SetDirty(); } }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set { m_FlexibleHeight = value; SetDirty(); } }
        public virtual int layoutPriority { get => m_LayoutPriority; set { m_LayoutPriority = value; SetDirty(); } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }

    /// <summary>Base of the layout groups: reports the size its children need and places them.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        readonly Vector2[] m_Total = new Vector2[3]; // min, preferred, flexible: x width, y height

        public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>The active children that take part in the layout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                var rt = rectTransform;
                for (int i = 0; i < rt.childCount; i++)
                {
                    if (!(rt.GetChild(i) is RectTransform c) || !c.gameObject.activeInHierarchy) continue;
                    var le = c.GetComponent<LayoutElement>();
                    // Only a LayoutElement can opt a child out here; Unity honours any
                    // ILayoutIgnorer component.
                    if (le != null && le.isActiveAndEnabled && le.ignoreLayout) continue;
                    list.Add(c);
                }
                return list;
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        public virtual float minWidth => m_Total[0].x;
        public virtual float preferredWidth => m_Total[1].x;
        public virtual float flexibleWidth => m_Total[2].x;
        public virtual float minHeight => m_Total[0].y;
        public virtual float preferredHeight => m_Total[1].y;
        public virtual float flexibleHeight => m_Total[2].y;
        public virtual int layoutPriority => 0;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_Total[0][axis] = totalMin;
            m_Total[1][axis] = totalPreferred;
            m_Total[2][axis] = totalFlexible;
        }

        /// <summary>Places child at pos from the top (axis 1) or left (axis 0) edge with the given size.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); SetDirty(); }
        protected virtual void OnTransformChildrenChanged() { SetDirty(); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }

        void ChildSizes(RectTransform c, int axis, bool control, bool expand, out float min, out float pref, out float flex)
        {
            if (control)
            {
                min = LayoutUtility.GetMinSize(c, axis);
                pref = LayoutUtility.GetPreferredSize(c, axis);
                flex = LayoutUtility.GetFlexibleSize(c, axis);
            }
            else
            {
                min = pref = c.sizeDelta[axis];
                flex = 0f;
            }
            if (expand) flex = Mathf.Max(flex, 1f);
        }

        /// <summary>Sums the children along the group's axis, takes the largest across it.</summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            bool along = isVertical == (axis == 1);
            float min = pad, pref = pad, flex = 0f;
            var children = rectChildren;
            foreach (var c in children)
            {
                ChildSizes(c, axis, control, expand, out var cmin, out var cpref, out var cflex);
                if (along) { min += cmin + spacing; pref += cpref + spacing; flex += cflex; }
                else { min = Mathf.Max(cmin + pad, min); pref = Mathf.Max(cpref + pad, pref); flex = Mathf.Max(cflex, flex); }
            }
            if (along && children.Count > 0) { min -= spacing; pref -= spacing; }
            SetLayoutInputForAxis(min, Mathf.Max(min, pref), flex, axis);
        }

        /// <summary>Gives each child its size (preferred, plus a share of the room left to the flexible ones) and its place from the top-left.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float start = axis == 0 ? padding.left : padding.top;
            float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
            var children = rectChildren;
            if (m_ReverseArrangement) children.Reverse();
            if (isVertical != (axis == 1))
            {
                foreach (var c in children)
                {
                    ChildSizes(c, axis, control, expand, out var cmin, out var cpref, out var cflex);
                    float s = control ? Mathf.Clamp(inner, cmin, cflex > 0 ? inner : cpref) : c.sizeDelta[axis];
                    SetChildAlongAxis(c, axis, start, s);
                }
                return;
            }
            float pref = axis == 0 ? preferredWidth : preferredHeight;
            float flexTotal = axis == 0 ? flexibleWidth : flexibleHeight;
            float extra = flexTotal > 0f ? Mathf.Max(0f, size - pref) / flexTotal : 0f;
            float pos = start;
            foreach (var c in children)
            {
                ChildSizes(c, axis, control, expand, out var cmin, out var cpref, out var cflex);
                // Children always get at least their preferred size, so a group smaller than its
                // preferred size lets them overflow; in that case Unity lerps each child between
                // its min and preferred size.
                float s = cpref + extra * cflex;
                if (control) SetChildAlongAxis(c, axis, pos, s);
                else SetChildAlongAxis(c, axis, pos, s = c.sizeDelta[axis]);
                pos += s + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() => CalcAlongAxis(0, false);
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() => CalcAlongAxis(0, true);
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    /// <summary>Cells of one size, filled row by row from the top-left.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set { m_CellSize = value; SetDirty(); } }
        public Vector2 spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
        public int constraintCount { get => m_ConstraintCount; set { m_ConstraintCount = Mathf.Max(1, value); SetDirty(); } }

        int Columns(int count)
        {
            if (m_Constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
            if (m_Constraint == Constraint.FixedRowCount) return Mathf.Max(1, Mathf.CeilToInt(count / (float)m_ConstraintCount));
            float width = rectTransform.rect.size.x - padding.horizontal + spacing.x;
            return Mathf.Max(1, Mathf.FloorToInt(width / (cellSize.x + spacing.x) + 0.001f));
        }

        public override void CalculateLayoutInputHorizontal()
        {
            int count = rectChildren.Count;
            int cols = m_Constraint == Constraint.Flexible ? Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(count))) : Columns(count);
            float pref = padding.horizontal + (cellSize.x + spacing.x) * cols - spacing.x;
            float min = m_Constraint == Constraint.Flexible ? padding.horizontal + cellSize.x : pref;
            SetLayoutInputForAxis(min, pref, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int count = rectChildren.Count;
            int rows = Mathf.CeilToInt(count / (float)Columns(count));
            float h = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(h, h, -1, 1);
        }

        public override void SetLayoutHorizontal() => SetCells(0);
        public override void SetLayoutVertical() => SetCells(1);

        void SetCells(int axis)
        {
            var children = rectChildren;
            int cols = Columns(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                int cell = axis == 0 ? i % cols : i / cols;
                float start = axis == 0 ? padding.left : padding.top;
                SetChildAlongAxis(children[i], axis, start + (cellSize[axis] + spacing[axis]) * cell, cellSize[axis]);
            }
        }
    }

    /// <summary>Sets the rect's own size to its preferred (or min) size on the chosen axes.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set { m_HorizontalFit = value; SetDirty(); } }

        void Fit(int axis)
        {
            var mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (mode == FitMode.Unconstrained) return;
            var rt = (RectTransform)transform;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        public virtual void SetLayoutHorizontal() => Fit(0);
        public virtual void SetLayoutVertical() => Fit(1);

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);
        }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        /// <summary>
        /// There is no OnDisable here, so disabling the fitter queues no rebuild; Unity marks the
        /// layout for rebuild then.
        /// </summary>
        protected override void OnRectTransformDimensionsChange() { SetDirty(); }
    }

    /// <summary>The layout rebuilds waiting for the next canvas update.</summary>
    public static class CanvasUpdateRegistry
    {
        static readonly List<RectTransform> s_Layout = new List<RectTransform>();

        internal static void QueueLayout(RectTransform root)
        {
            if (!s_Layout.Contains(root)) s_Layout.Add(root);
        }

        internal static void PerformUpdate()
        {
            // Roots are rebuilt in the order they were queued and only layout is done; Unity sorts
            // the layout queue by hierarchy depth and also runs graphic rebuilds in its update.
            var queued = s_Layout.ToArray();
            s_Layout.Clear();
            foreach (var rt in queued)
                if (rt != null) LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
    }
}
