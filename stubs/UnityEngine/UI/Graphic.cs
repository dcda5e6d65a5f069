// Stand-in for the Unity engine: UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Text, VertexHelper, MaskUtilities (state kept, nothing drawn).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps the state of Unity's UI graphics (colour, material, sprite, texture, text) and their
    /// dirty flags, but never passes a mesh to a CanvasRenderer, so nothing is drawn and only the
    /// layout marks reach another system.
    /// </summary>
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    /// <summary>The vertices a graphic would draw; kept so custom mesh code runs.</summary>
    public class VertexHelper : System.IDisposable
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<Vector4> m_Uv0 = new List<Vector4>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Positions.Count;

        public void Clear()
        {
            m_Positions.Clear(); m_Colors.Clear(); m_Uv0.Clear(); m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            m_Positions.Add(position); m_Colors.Add(color); m_Uv0.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2);
        }

        public void Dispose() => Clear();
    }

    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [System.NonSerialized] bool m_VertsDirty;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual Material material { get => m_Material; set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        public virtual void SetVerticesDirty() { if (IsActive()) m_VertsDirty = true; }
        /// <summary>
        /// Does nothing in this stub; Unity's version registers the graphic for a rebuild and
        /// raises its material-dirty callback, so material, sprite and masking changes have no
        /// further effect here.
        /// </summary>
        public virtual void SetMaterialDirty() { }

        /// <summary>At PreRender the mesh is rebuilt through OnPopulateMesh when the vertices changed.</summary>
        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (m_VertsDirty)
            {
                // The mesh built here is thrown away when the helper is disposed; Unity passes it
                // on to the CanvasRenderer and also updates the material at this stage.
                using (var vh = new VertexHelper()) OnPopulateMesh(vh);
                m_VertsDirty = false;
            }
        }

        /// <summary>A quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect;
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, Vector4.zero);
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>Fades are immediate: the renderer takes the target colour at once.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var cr = canvasRenderer;
            if (cr == null) return;
            if (!useAlpha) targetColor.a = cr.GetColor().a;
            cr.SetColor(targetColor);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // Sets the alpha at once and ignores duration and ignoreTimeScale, unlike Unity, which
            // tweens it.
            canvasRenderer?.SetAlpha(alpha);
        }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { SetLayoutDirty(); base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { SetVerticesDirty(); }
        protected override void OnDidApplyAnimationProperties() { SetAllDirty(); }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public virtual void RecalculateMasking() { SetMaterialDirty(); }
    }

    public static class MaskUtilities
    {
        /// <summary>Tells the graphics below mask that the stencil changed.</summary>
        public static void NotifyStencilStateChanged(Component mask)
        {
            foreach (var g in mask.GetComponentsInChildren<MaskableGraphic>()) g.RecalculateMasking();
        }
    }

    /// <summary>
    /// Image has no mesh code of its own, so every type and fill setting draws the base quad; Unity
    /// builds sliced, tiled and filled meshes for these.
    /// </summary>
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [System.NonSerialized] Sprite m_OverrideSprite;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set { m_Type = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => m_FillMethod; set { m_FillMethod = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public float alphaHitTestMinimumThreshold { get; set; }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public virtual void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = s.rect.size;
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => overrideSprite != null ? overrideSprite.rect.width : 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => overrideSprite != null ? overrideSprite.rect.height : 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
        public Rect uvRect { get => m_UVRect; set { m_UVRect = value; SetVerticesDirty(); } }
    }

    /// <summary>The legacy text component: keeps its text; sizes are estimated from the character count.</summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_FontSize = 14;

        public virtual string text
        {
            get => m_Text;
            set { value ??= ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => TMPro.TMP_Text.EstimateSize(m_Text, m_FontSize, 0f).x;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => TMPro.TMP_Text.EstimateSize(m_Text, m_FontSize, rectTransform.rect.width).y;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }
}
