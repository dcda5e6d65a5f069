// Stand-in for the Unity engine: UnityEngine.RectTransform (anchors, pivot, sizeDelta, anchoredPosition kept as set; rect from the parent's rect).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] float m_PosZ;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public RectTransform() { }

        Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = m_Parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
                var a = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }
        internal override Vector3 GetLocalPosition() { var r = AnchorReference + m_AnchoredPosition; return new Vector3(r.x, r.y, m_PosZ); }
        internal override void SetLocalPosition(Vector3 v) { m_AnchoredPosition = (Vector2)v - AnchorReference; m_PosZ = v.z; Changed(); }
        void Changed() { hasChanged = true; }
        // the rect's size may have changed: tell this object and its children (OnRectTransformDimensionsChange)
        void Resized()
        {
            hasChanged = true;
            if (m_GameObject != null) SendToTree("OnRectTransformDimensionsChange");
        }

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; Resized(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; Resized(); } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; Changed(); } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { if (m_SizeDelta == value) return; m_SizeDelta = value; Resized(); } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; Changed(); } }
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set { var d = value - offsetMin; m_SizeDelta -= d; m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot); Resized(); }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set { var d = value - offsetMax; m_SizeDelta += d; m_AnchoredPosition += Vector2.Scale(d, m_Pivot); Resized(); }
        }
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = m_SizeDelta; sd[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Left || edge == Edge.Right ? 0 : 1;
            bool end = edge == Edge.Right || edge == Edge.Top;
            var amin = m_AnchorMin; var amax = m_AnchorMax; amin[i] = amax[i] = end ? 1f : 0f;
            m_AnchorMin = amin; m_AnchorMax = amax;
            var sd = m_SizeDelta; sd[i] = size; m_SizeDelta = sd;
            var ap = m_AnchoredPosition; ap[i] = end ? -inset - size * (1f - m_Pivot[i]) : inset + size * m_Pivot[i];
            m_AnchoredPosition = ap;
            Resized();
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            // In this stub a null array, or one shorter than four, throws here; Unity logs an
            // error and returns without writing any corners.
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            var m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint3x4(corners[i]);
        }

    }
}
