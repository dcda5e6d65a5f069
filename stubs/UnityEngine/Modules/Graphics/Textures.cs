// Stand-in for the Unity engine: textures, sprites and their formats (pixels kept in memory, PNG read and written, nothing drawn).
using System;
using System.Linq;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public int anisoLevel { get; set; } = 1;
        /// <summary>
        /// Always 1 in this stub, even for a texture made with a mip chain, where Unity counts
        /// every mip level.
        /// </summary>
        public int mipmapCount => 1;
        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0, m_Height > 0 ? 1f / m_Height : 0);
        /// <summary>
        /// Always IntPtr.Zero here, where Unity gives the graphics API's handle for the texture.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }

    /// <summary>A texture whose pixels are kept as colours, row by row from the bottom.</summary>
    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        public TextureFormat format { get; private set; }
        /// <summary>
        /// Stays true in this stub even after Apply asks to make the texture non-readable, unlike
        /// Unity, which then frees the CPU copy.
        /// </summary>
        public bool isReadable => true;
        public static Texture2D whiteTexture { get; } = Solid(Color.white);
        public static Texture2D blackTexture { get; } = Solid(new Color(0, 0, 0, 1));
        public static Texture2D grayTexture { get; } = Solid(new Color(0.5f, 0.5f, 0.5f, 1));

        private static Texture2D Solid(Color c)
        {
            var t = new Texture2D(4, 4) { name = "Default" };
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); format = textureFormat;
            m_Pixels = new Color[m_Width * m_Height];
        }
        /// <summary>
        /// The format and flags are ignored, so the texture is RGBA32 with the width and height
        /// given.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height) { }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return default;
            // Out-of-range coordinates are always clamped to the edge in this stub, while Unity
            // clamps or repeats them according to the texture's wrap mode.
            x = Math.Clamp(x, 0, m_Width - 1); y = Math.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }
        /// <summary>
        /// Returns the nearest pixel with no blending, unlike Unity, which interpolates between the
        /// four neighbouring pixels; for example, u = 0.99 on a 4-pixel-wide texture reads column
        /// 3.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * m_Width), (int)(v * m_Height));
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public Color32[] GetPixels32(int miplevel = 0) { var r = new Color32[m_Pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i]; return r; }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++) m_Pixels[i] = colors[i]; }
        public void Apply() { }
        /// <summary>
        /// Both arguments are ignored: no mips are built and the pixels stay readable, where Unity
        /// frees them when makeNoLongerReadable is true.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Reinitialize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = new Color[width * height]; return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Reinitialize(width, height); }
        public bool Resize(int width, int height) => Reinitialize(width, height);

        /// <summary>Copies the area from the active render texture (what was blitted into it; clear where nothing was).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++)
                SetPixel(destX + i, destY + j, rt != null ? rt.GetPixel((int)source.x + i, (int)source.y + j) : default);
        }

        /// <summary>Decodes a PNG (8-bit grey, grey+alpha, RGB, RGBA or palette, not interlaced); false for anything else, the texture unchanged.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // Only PNG is read here; JPG data gives false, though Unity's LoadImage also loads
            // JPG.
            var img = Png.Decode(data);
            if (img == null) return false;
            Reinitialize(img.Value.w, img.Value.h);
            Array.Copy(img.Value.pixels, m_Pixels, m_Pixels.Length);
            return true;
        }

        /// <summary>The pixels as an RGBA PNG.</summary>
        public byte[] EncodeToPNG() => Png.Encode(m_Width, m_Height, m_Pixels);
        /// <summary>
        /// Returns PNG bytes and ignores quality, unlike Unity, which writes a JPG.
        /// </summary>
        public byte[] EncodeToJPG(int quality = 75) => EncodeToPNG();

        /// <summary>Packs the textures into this one on shelves, left to right then upwards; gives each one's rect in 0..1 of the atlas.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048, bool makeNoLongerReadable = false)
        {
            int w = 1;
            foreach (var t in textures) w = Math.Max(w, t.width + padding);
            w = Math.Min(maximumAtlasSize, Math.Max(w, (int)Math.Ceiling(Math.Sqrt(Sum(textures, padding)))));
            var pos = new (int x, int y)[textures.Length];
            int x = 0, y = 0, rowH = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                var t = textures[i];
                if (x > 0 && x + t.width > w) { x = 0; y += rowH + padding; rowH = 0; }
                pos[i] = (x, y);
                x += t.width + padding; rowH = Math.Max(rowH, t.height);
            }
            // A texture that falls past the maximum size is cut off where it crosses the edge,
            // unlike Unity, which scales the textures down so that all of them fit.
            int h = Math.Min(maximumAtlasSize, y + rowH);
            Reinitialize(w, Math.Max(1, h));
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                var t = textures[i];
                for (int j = 0; j < t.height; j++) for (int k = 0; k < t.width; k++) SetPixel(pos[i].x + k, pos[i].y + j, t.GetPixel(k, j));
                rects[i] = new Rect((float)pos[i].x / m_Width, (float)pos[i].y / m_Height, (float)t.width / m_Width, (float)t.height / m_Height);
            }
            return rects;
        }
        private static double Sum(Texture2D[] ts, int pad) { double a = 0; foreach (var t in ts) a += (t.width + pad) * (double)(t.height + pad); return a; }
    }

    /// <summary>A small PNG reader and writer for the textures (zlib streams from the runtime).</summary>
    internal static class Png
    {
        private static readonly byte[] s_Sig = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static (int w, int h, Color[] pixels)? Decode(byte[] data)
        {
            if (data == null || data.Length < 33 || !data.AsSpan(0, 8).SequenceEqual(s_Sig)) return null;
            int w = 0, h = 0, depth = 0, type = 0, pos = 8;
            byte[] palette = null, alpha = null;
            var idat = new System.IO.MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = BE(data, pos); string kind = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4); int at = pos + 8;
                if (len < 0 || at + len > data.Length) return null;
                if (kind == "IHDR") { w = BE(data, at); h = BE(data, at + 4); depth = data[at + 8]; type = data[at + 9]; if (data[at + 12] != 0) return null; }
                else if (kind == "PLTE") palette = data.AsSpan(at, len).ToArray();
                else if (kind == "tRNS") alpha = data.AsSpan(at, len).ToArray();
                else if (kind == "IDAT") idat.Write(data, at, len);
                else if (kind == "IEND") break;
                pos = at + len + 4;
            }
            int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (depth != 8 || channels == 0 || w <= 0 || h <= 0 || (type == 3 && palette == null)) return null;
            byte[] raw;
            try
            {
                idat.Position = 0;
                using var z = new System.IO.Compression.ZLibStream(idat, System.IO.Compression.CompressionMode.Decompress);
                var o = new System.IO.MemoryStream(); z.CopyTo(o); raw = o.ToArray();
            }
            catch (Exception) { return null; }
            int stride = w * channels;
            if (raw.Length < h * (stride + 1)) return null;
            var prev = new byte[stride]; var cur = new byte[stride];
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                for (int i = 0; i < stride; i++)
                {
                    int x = raw[y * (stride + 1) + 1 + i], a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    cur[i] = (byte)(x + f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c, _ => 0 });
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels; byte r, g, bl, al = 255;
                    switch (type)
                    {
                        case 0: r = g = bl = cur[o]; break;
                        case 4: r = g = bl = cur[o]; al = cur[o + 1]; break;
                        case 3: int k = cur[o]; if (k * 3 + 2 >= palette.Length) return null; r = palette[k * 3]; g = palette[k * 3 + 1]; bl = palette[k * 3 + 2]; if (alpha != null && k < alpha.Length) al = alpha[k]; break;
                        default: r = cur[o]; g = cur[o + 1]; bl = cur[o + 2]; if (type == 6) al = cur[o + 3]; break;
                    }
                    px[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);
                }
                (prev, cur) = (cur, prev);
            }
            return (w, h, px);
        }

        internal static byte[] Encode(int w, int h, Color[] pixels)
        {
            var raw = new byte[h * (w * 4 + 1)];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[(h - 1 - y) * w + x]; int o = y * (w * 4 + 1) + 1 + x * 4;
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                }
            var z = new System.IO.MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var o2 = new System.IO.MemoryStream(); o2.Write(s_Sig);
            // Colour type 6 (RGBA, 8 bits per channel) is written whatever the texture's format,
            // while Unity leaves out the alpha channel for RGB24 textures.
            var hdr = new byte[13]; WriteBE(hdr, 0, w); WriteBE(hdr, 4, h); hdr[8] = 8; hdr[9] = 6;
            Chunk(o2, "IHDR", hdr); Chunk(o2, "IDAT", z.ToArray()); Chunk(o2, "IEND", Array.Empty<byte>());
            return o2.ToArray();
        }

        private static int BE(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
        private static void WriteBE(byte[] d, int i, int v) { d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v; }
        private static void Chunk(System.IO.Stream s, string kind, byte[] body)
        {
            var head = new byte[8]; WriteBE(head, 0, body.Length); System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
            s.Write(head); s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (var b in head.AsSpan(4).ToArray().Concat(body)) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
            var tail = new byte[4]; WriteBE(tail, 0, (int)~crc); s.Write(tail);
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false) => tex.LoadImage(data, markNonReadable);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
    }

    public class Texture2DArray : Texture
    {
        private readonly Color[][] m_Slices;
        public int depth { get; }
        public TextureFormat format { get; }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear = false)
        {
            m_Width = width; m_Height = height; this.depth = depth; format = textureFormat;
            dimension = TextureDimension.Tex2DArray;
            m_Slices = new Color[depth][];
            for (int i = 0; i < depth; i++) m_Slices[i] = new Color[width * height];
        }
        public void SetPixels(Color[] colors, int arrayElement, int miplevel = 0) => Array.Copy(colors, m_Slices[arrayElement], Math.Min(colors.Length, m_Slices[arrayElement].Length));
        public Color[] GetPixels(int arrayElement, int miplevel = 0) => (Color[])m_Slices[arrayElement].Clone();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Texture3D : Texture
    {
        private readonly Color[] m_Pixels;
        public int depth { get; }
        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain) { m_Width = width; m_Height = height; this.depth = depth; dimension = TextureDimension.Tex3D; m_Pixels = new Color[width * height * depth]; }
        private int Index(int x, int y, int z) => x < 0 || y < 0 || z < 0 || x >= m_Width || y >= m_Height || z >= depth ? -1 : (z * m_Height + y) * m_Width + x;
        public void SetPixel(int x, int y, int z, Color color) { int i = Index(x, y, z); if (i >= 0) m_Pixels[i] = color; }
        public Color GetPixel(int x, int y, int z) { int i = Index(x, y, z); return i >= 0 ? m_Pixels[i] : default; }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        public int volumeDepth { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool IsCreated() => m_Created;
        private bool m_Created;

        /// <summary>A render texture asset as the engine loads it (its width and height set from its data).</summary>
        private RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(RenderTexture other) : this(other.width, other.height, other.depth, other.format) { }

        private Color[] m_Pixels;
        internal Color GetPixel(int x, int y) => m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height ? default : m_Pixels[y * m_Width + x];
        /// <summary>Fills this texture from the source scaled to fit, nearest pixel.</summary>
        internal void CopyFrom(Texture source)
        {
            m_Pixels = new Color[m_Width * m_Height];
            if (source == null || source.width <= 0 || source.height <= 0) return;
            for (int y = 0; y < m_Height; y++) for (int x = 0; x < m_Width; x++)
            {
                int sx = (2 * x + 1) * source.width / (2 * m_Width), sy = (2 * y + 1) * source.height / (2 * m_Height);
                m_Pixels[y * m_Width + x] = source is Texture2D t ? t.GetPixel(sx, sy) : source is RenderTexture r ? r.GetPixel(sx, sy) : default;
            }
        }

        public bool Create() => m_Created = true;
        public void Release() { m_Created = false; m_Pixels = null; }
        public void DiscardContents() { }
        /// <summary>
        /// Always makes a new texture and keeps no pool, unlike Unity, which reuses released
        /// temporaries of a matching size and format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    /// <summary>A part of a texture with a pivot; Create keeps what it is given.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public bool packed => false;
        public Texture2D associatedAlphaSplitTexture => null;

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
                var center = new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0);
                return new Bounds(center, size);
            }
        }

        public Vector2[] uv
        {
            get
            {
                float w = texture != null && texture.width > 0 ? texture.width : 1, h = texture != null && texture.height > 0 ? texture.height : 1;
                return new[] { new Vector2(rect.x / w, rect.y / h), new Vector2((rect.x + rect.width) / w, rect.y / h), new Vector2(rect.x / w, (rect.y + rect.height) / h), new Vector2((rect.x + rect.width) / w, (rect.y + rect.height) / h) };
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        /// <summary>pivot is given relative to rect (0..1) and kept in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            // extrude and meshType are ignored and no tight mesh is built, so every sprite acts as
            // its full rectangle, unlike Unity's Tight mesh type.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 4, R16G16B16A16_SFloat = 48, R32G32B32A32_SFloat = 52 }
    [Flags] public enum TextureCreationFlags { None = 0, MipChain = 1, Crunch = 64 }
}
