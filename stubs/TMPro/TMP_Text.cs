// Stand-in for TextMesh Pro: TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro, text info and enums (text kept, SetText formatting, estimated sizes; nothing drawn).
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum HorizontalAlignmentOptions { Left = 0x1, Center = 0x2, Right = 0x4, Justified = 0x8, Flush = 0x10, Geometry = 0x20 }
    public enum VerticalAlignmentOptions { Top = 0x100, Middle = 0x200, Bottom = 0x400, Baseline = 0x800, Geometry = 0x1000, Capline = 0x2000 }

    /// <summary>A horizontal and a vertical option together.</summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101, Top = 0x102, TopRight = 0x104, TopJustified = 0x108,
        Left = 0x201, Center = 0x202, Right = 0x204, Justified = 0x208,
        BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404, BottomJustified = 0x408,
        BaselineLeft = 0x801, Baseline = 0x802, BaselineRight = 0x804,
        MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004,
        CaplineLeft = 0x2001, Capline = 0x2002, CaplineRight = 0x2004,
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public class TMP_FontAsset : ScriptableObject
    {
        public System.Collections.Generic.List<TMP_FontAsset> fallbackFontAssetTable = new System.Collections.Generic.List<TMP_FontAsset>();

        /// <summary>Drops glyphs added at runtime; there are none here.</summary>
        public void ClearFontAssetData(bool setAtlasSizeToZero = false) { }
    }

    public class TMP_SpriteAsset : ScriptableObject { }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
    }

    /// <summary>What the text would render: one entry a character, four vertices for each visible one.</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int materialCount = 1;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { vertices = new Vector3[0] } };

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;
        [SerializeField] protected VerticalAlignmentOptions m_VerticalAlignment = VerticalAlignmentOptions.Top;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [NonSerialized] TMP_TextInfo m_TextInfo;
        [NonSerialized] bool m_InfoDirty = true;

        static readonly Regex s_Tag = new Regex("<[^<>]*>");
        static readonly Regex s_Arg = new Regex(@"\{(\d+)(?::(\d+))?\}");

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= "";
                if (m_text == value) return;
                m_text = value;
                m_InfoDirty = true;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; m_InfoDirty = true; SetLayoutDirty(); } }
        public HorizontalAlignmentOptions horizontalAlignment { get => m_HorizontalAlignment; set { m_HorizontalAlignment = value; SetVerticesDirty(); } }

        public TextAlignmentOptions alignment
        {
            get => (TextAlignmentOptions)((int)m_HorizontalAlignment | (int)m_VerticalAlignment);
            set
            {
                m_HorizontalAlignment = (HorizontalAlignmentOptions)((int)value & 0xFF);
                m_VerticalAlignment = (VerticalAlignmentOptions)((int)value & 0xFF00);
                SetVerticesDirty();
            }
        }

        public TextOverflowModes overflowMode { get => m_overflowMode; set { m_overflowMode = value; SetVerticesDirty(); } }
        public bool richText { get => m_isRichText; set { m_isRichText = value; m_InfoDirty = true; SetLayoutDirty(); } }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set { m_maxVisibleCharacters = value; SetVerticesDirty(); } }

        /// <summary>Raised each time the text info is rebuilt, before it would be drawn.</summary>
        [field: NonSerialized] public event Action<TMP_TextInfo> OnPreRenderText;

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || m_InfoDirty) BuildTextInfo();
                return m_TextInfo;
            }
        }

        public void SetText(string sourceText) => SetText(sourceText, true);
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);

        /// <summary>{n} takes argument n as it is, {n:d} with d decimals.</summary>
        static string Format(string format, params float[] args)
        {
            if (format == null) return "";
            return s_Arg.Replace(format, m =>
            {
                int i = int.Parse(m.Groups[1].Value);
                if (i >= args.Length) return m.Value;
                return m.Groups[2].Success
                    ? args[i].ToString("F" + m.Groups[2].Value, CultureInfo.InvariantCulture)
                    : args[i].ToString(CultureInfo.InvariantCulture);
            });
        }

        /// <summary>The text without its rich-text tags.</summary>
        public string GetParsedText() => m_isRichText ? s_Tag.Replace(m_text ?? "", "") : m_text ?? "";

        /// <summary>Rebuilds the text info now and raises OnPreRenderText.</summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // In this stub only the text info is rebuilt and no mesh is generated. TextMesh Pro
            // lays out glyphs and builds the mesh before it raises OnPreRenderText.
            BuildTextInfo();
            OnPreRenderText?.Invoke(m_TextInfo);
        }

        /// <summary>
        /// The body is empty here, so the given mesh is never changed. In TextMesh Pro this pushes
        /// the mesh to the component's renderer.
        /// </summary>
        public virtual void UpdateGeometry(Mesh mesh, int index) { }

        // Character advance as a share of the font size: wide (CJK) glyphs a full em, others about half.
        static float Advance(char c) => c >= 0x2E80 ? 1f : c == ' ' ? 0.25f : 0.55f;

        /// <summary>
        /// Quads come from the estimated advances, with a new line on each newline dropping by 1.2
        /// times the font size. Alignment, wrapping, overflow and maxVisibleCharacters are all
        /// ignored, whereas TextMesh Pro places glyphs from the font asset's metrics. For example,
        /// "ab" at size 36 gives two quads, each 36 high and 19.8 wide.
        /// </summary>
        void BuildTextInfo()
        {
            m_InfoDirty = false;
            m_TextInfo ??= new TMP_TextInfo(this);
            string s = GetParsedText();
            var info = m_TextInfo;
            info.characterCount = s.Length;
            info.characterInfo = new TMP_CharacterInfo[s.Length];
            int visible = 0;
            foreach (char c in s) if (!char.IsWhiteSpace(c)) visible++;
            var verts = new Vector3[visible * 4];
            float x = 0f, line = 0f, size = m_fontSize;
            int v = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                var ci = new TMP_CharacterInfo { character = c, index = i, isVisible = !char.IsWhiteSpace(c) };
                float w = Advance(c) * size;
                if (ci.isVisible)
                {
                    ci.vertexIndex = v;
                    verts[v++] = new Vector3(x, line - size, 0f);
                    verts[v++] = new Vector3(x, line, 0f);
                    verts[v++] = new Vector3(x + w, line, 0f);
                    verts[v++] = new Vector3(x + w, line - size, 0f);
                }
                info.characterInfo[i] = ci;
                if (c == '\n') { x = 0f; line -= size * 1.2f; }
                else x += w;
            }
            info.meshInfo[0].vertices = verts;
        }

        /// <summary>An estimate of the rendered size: lines by the widest one, wrapped at wrapWidth when it is above 0.</summary>
        internal static Vector2 EstimateSize(string s, float fontSize, float wrapWidth)
        {
            float widest = 0f;
            int lines = 0;
            foreach (var l in (s ?? "").Split('\n'))
            {
                float w = 0f;
                foreach (char c in l) w += Advance(c) * fontSize;
                int n = wrapWidth > 0f && w > wrapWidth ? Mathf.CeilToInt(w / wrapWidth) : 1;
                lines += n;
                widest = Mathf.Max(widest, n > 1 ? wrapWidth : w);
            }
            return new Vector2(widest, s == null || s.Length == 0 ? 0f : lines * fontSize * 1.2f);
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        /// <summary>
        /// Preferred sizes are estimates from fixed advances, not from font metrics as in TextMesh
        /// Pro. preferredHeight wraps at the rect width only when word wrapping is on.
        /// </summary>
        public virtual float preferredWidth => EstimateSize(GetParsedText(), m_fontSize, 0f).x;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => EstimateSize(GetParsedText(), m_fontSize, m_enableWordWrapping ? rectTransform.rect.width : 0f).y;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
