// Stand-in for the Unity engine (not the engine): Texture, Texture2D (a real RGBA pixel array, row 0 at the bottom),
// RenderTexture (a pixel array that only camera clears and blits write into) and Sprite.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, RGB9e5Float = 22, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29,
        ETC_RGB4 = 34, EAC_R = 41, EAC_R_SIGNED = 42, EAC_RG = 43, EAC_RG_SIGNED = 44, ETC2_RGB = 45, ETC2_RGBA1 = 46,
        ETC2_RGBA8 = 47, RG16 = 62, R8 = 63, ETC_RGB4Crunched = 64, ETC2_RGBA8Crunched = 65, RG32 = 72, RGB48 = 73,
        RGBA64 = 74,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
        R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24,
        RG16 = 25, BGRA10101010_XR = 26, BGR101010_XR = 27, R16 = 28,
    }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        internal int w, h;
        internal Color32[] pixels = new Color32[0];

        public virtual int width { get => w; set => throw new InvalidOperationException("Texture.width can't be set on this kind of texture."); }
        public virtual int height { get => h; set => throw new InvalidOperationException("Texture.height can't be set on this kind of texture."); }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual int mipmapCount => 1;
        public Vector2 texelSize => new Vector2(w == 0 ? 0 : 1f / w, h == 0 ? 0 : 1f / h);
        /// <summary>
        /// isReadable is always true in this stub. In Unity it turns false once Apply is called
        /// with makeNoLongerReadable set to true, and after that the CPU pixel reads fail.
        /// </summary>
        public bool isReadable => true;

        internal void Allocate(int width, int height, Color32 fill)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions can't be negative.");
            w = width; h = height;
            pixels = new Color32[width * height];
            if (fill.r != 0 || fill.g != 0 || fill.b != 0 || fill.a != 0) Array.Fill(pixels, fill);
        }

        int Wrap(int i, int size)
        {
            if (size <= 0) return 0;
            if (wrapMode == TextureWrapMode.Repeat) { i %= size; return i < 0 ? i + size : i; }
            if (wrapMode == TextureWrapMode.Mirror) { int p = 2 * size; i %= p; if (i < 0) i += p; return i < size ? i : p - 1 - i; }
            return i < 0 ? 0 : i >= size ? size - 1 : i;
        }
        internal int Index(int x, int y) => Wrap(y, h) * w + Wrap(x, w);
        internal Color32 Texel(int x, int y) => pixels[Index(x, y)];

        // Samples at texture coordinates (0..1, from the bottom left), bilinear unless the filter is Point.
        internal Color32 Sample(float u, float v)
        {
            if (w == 0 || h == 0) return default;
            float sx = u * w - 0.5f, sy = v * h - 0.5f;
            if (filterMode == FilterMode.Point) return Texel((int)Math.Floor(sx + 0.5f), (int)Math.Floor(sy + 0.5f));
            int x0 = (int)Math.Floor(sx), y0 = (int)Math.Floor(sy);
            float fx = sx - x0, fy = sy - y0;
            Color32 a = Texel(x0, y0), b = Texel(x0 + 1, y0), c = Texel(x0, y0 + 1), d = Texel(x0 + 1, y0 + 1);
            byte Mix(byte p, byte q, byte r, byte s)
            {
                double top = p + (q - p) * (double)fx, bottom = r + (s - r) * (double)fx;
                return (byte)Math.Round(top + (bottom - top) * fy);
            }
            return new Color32(Mix(a.r, b.r, c.r, d.r), Mix(a.g, b.g, c.g, d.g), Mix(a.b, b.b, c.b, d.b), Mix(a.a, b.a, c.a, d.a));
        }

        // Fills this texture's pixels with src stretched over them (Graphics.Blit).
        internal void StretchFrom(Texture src)
        {
            if (ReferenceEquals(src, this)) return;
            if (src.w == w && src.h == h) { Array.Copy(src.pixels, pixels, pixels.Length); return; }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = src.Sample((x + 0.5f) / w, (y + 0.5f) / h);
        }
    }

    public class Texture2D : Texture
    {
        static Texture2D white, black, gray, red, normal;
        bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat; this.mipChain = mipChain;
            Allocate(width, height, Masked(default));
        }

        public TextureFormat format { get; private set; }
        public override int mipmapCount => mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) : 1;
        public bool alphaIsTransparency { get; set; }

        public static Texture2D whiteTexture => Builtin(ref white, "UnityWhite", new Color32(255, 255, 255, 255));
        public static Texture2D blackTexture => Builtin(ref black, "UnityBlack", new Color32(0, 0, 0, 0));
        public static Texture2D grayTexture => Builtin(ref gray, "UnityGrey", new Color32(128, 128, 128, 128));
        public static Texture2D redTexture => Builtin(ref red, "UnityRed", new Color32(255, 0, 0, 255));
        public static Texture2D normalTexture => Builtin(ref normal, "UnityNormalMap", new Color32(128, 128, 255, 255));
        static Texture2D Builtin(ref Texture2D slot, string name, Color32 c)
        {
            if (!slot) { slot = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name }; Array.Fill(slot.pixels, c); }
            return slot;
        }

        // Formats without an alpha channel read alpha as 1; one- and two-channel formats drop the others.
        Color32 Masked(Color32 c)
        {
            switch (format)
            {
                case TextureFormat.RGB24: case TextureFormat.RGB565: case TextureFormat.DXT1: case TextureFormat.ETC_RGB4:
                case TextureFormat.ETC2_RGB: case TextureFormat.RGB9e5Float: case TextureFormat.BC6H: case TextureFormat.RGB48:
                case TextureFormat.DXT1Crunched: case TextureFormat.ETC_RGB4Crunched:
                    c.a = 255; break;
                case TextureFormat.R8: case TextureFormat.R16: case TextureFormat.RHalf: case TextureFormat.RFloat:
                case TextureFormat.BC4: case TextureFormat.EAC_R: case TextureFormat.EAC_R_SIGNED:
                    c.g = 0; c.b = 0; c.a = 255; break;
                case TextureFormat.RG16: case TextureFormat.RG32: case TextureFormat.RGHalf: case TextureFormat.RGFloat:
                case TextureFormat.BC5: case TextureFormat.EAC_RG: case TextureFormat.EAC_RG_SIGNED:
                    c.b = 0; c.a = 255; break;
            }
            return c;
        }

        public Color GetPixel(int x, int y) => Texel(x, y);
        /// <summary>
        /// This stub keeps only one level of pixels, so the mipLevel/miplevel argument of GetPixel,
        /// SetPixel, GetPixels, GetPixels32, SetPixels and SetPixels32 is ignored and level 0 is
        /// used. In Unity these calls read or write the requested mip level, even though
        /// mipmapCount reports more than one.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        public Color GetPixelBilinear(float u, float v) => Sample(u, v);
        public void SetPixel(int x, int y, Color color)
        {
            if (w == 0 || h == 0) return;
            pixels[Index(x, y)] = Masked(color);
        }
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);

        public Color[] GetPixels() => pixels.Select(c => (Color)c).ToArray();
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return result;
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the array provided");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * w + x + i] = Masked(colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, w, h, colors);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the array provided");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * w + x + i] = Masked(colors[j * blockWidth + i]);
        }
        void CheckBlock(int x, int y, int bw, int bh)
        {
            if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
                throw new ArgumentException($"Texture2D: block ({x}, {y}, {bw}, {bh}) is out of bounds of the {w}x{h} texture.");
        }

        /// <summary>
        /// The Apply overloads do nothing here: pixels is what Sample, blits and reads use, so
        /// edits show at once. In Unity, Apply uploads the changes to the GPU, rebuilds mipmaps
        /// when asked to, and with makeNoLongerReadable frees the CPU copy.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, mipChain);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format; mipChain = hasMipMap;
            Allocate(width, height, Masked(default));
            return true;
        }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);

        internal void SetImage(int width, int height, TextureFormat newFormat, Color32[] data)
        {
            format = newFormat;
            w = width; h = height; pixels = data;
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Masked(pixels[i]);
        }

        // Copies from the active RenderTexture (the source rectangle in its pixels, from the bottom left) to
        // (destX, destY) here. With no active RenderTexture it reads the screen, which nothing draws into: opaque black.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            int sw = rt ? rt.w : Screen.width, sh = rt ? rt.h : Screen.height;
            int sx = (int)source.x, sy = (int)source.y, bw = (int)source.width, bh = (int)source.height;
            bool clipped = false;
            for (int j = 0; j < bh; j++)
                for (int i = 0; i < bw; i++)
                {
                    int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
                    if (x < 0 || y < 0 || x >= sw || y >= sh || dx < 0 || dy < 0 || dx >= w || dy >= h) { clipped = true; continue; }
                    pixels[dy * w + dx] = Masked(rt ? rt.pixels[y * sw + x] : new Color32(0, 0, 0, 255));
                }
            if (clipped) Debug.LogError($"Trying to read pixel out of bounds (reading {source} into {w}x{h} at {destX},{destY} from a {sw}x{sh} target)");
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> freeTemporaries = new List<RenderTexture>();
        static RenderTexture activeTexture;
        bool created;
        internal bool temporary;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        /// <summary>
        /// The readWrite argument is ignored, and sRGB is always false. In Unity the sRGB flag
        /// follows readWrite and the project's colour space.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.depth = depth; this.format = format;
            Allocate(width, height, default);
        }
        public RenderTexture(RenderTexture other) : this(other.w, other.h, other.depth, other.format) { }

        public override int width { get => w; set { if (value != w) Allocate(value, h, default); } }
        public override int height { get => h; set { if (value != h) Allocate(w, value, default); } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool sRGB => false;

        // The render target that ReadPixels reads (null: the screen).
        public static RenderTexture active { get => activeTexture ? activeTexture : null; set => activeTexture = value; }

        /// <summary>
        /// Create and Release only flip a flag, and the pixels stay intact across Release. In
        /// Unity, Release frees the hardware resources and the contents are lost.
        /// </summary>
        public bool Create() { created = true; return true; }
        public bool IsCreated() => created;
        public void Release() { created = false; }
        /// <summary>
        /// The DiscardContents overloads keep the pixels. In Unity the contents are undefined after
        /// this call.
        /// </summary>
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }
        public void MarkRestoreExpected() { }

        // Temporaries come from a pool; one handed out again is cleared to transparent black.
        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            RenderTexture rt = freeTemporaries.FirstOrDefault(t => t && t.w == width && t.h == height && t.depth == depthBuffer && t.format == format);
            // Unity gives no guarantee about what a reused temporary holds, whereas this stub
            // clears it. The readWrite argument of GetTemporary is ignored here as well.
            if (rt != null) { freeTemporaries.Remove(rt); Array.Clear(rt.pixels); }
            else rt = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer", temporary = true };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.temporary || freeTemporaries.Contains(temp)) return;
            freeTemporaries.Add(temp);
        }

        internal void Fill(Color32 c) => Array.Fill(pixels, c);
        internal static void ResetState() { freeTemporaries.Clear(); activeTexture = null; }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public sealed class Sprite : Object
    {
        Vector2 normalizedPivot;
        Sprite() { }

        // The pivot is given normalized (0..1 of the rect); Sprite.pivot reads it in pixels, as in the engine.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (pixelsPerUnit <= 0) pixelsPerUnit = 1f;
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
            return new Sprite
            {
                texture = texture, rect = rect, normalizedPivot = pivot, pixelsPerUnit = pixelsPerUnit,
                border = border, meshType = meshType, name = texture.name,
            };
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot => new Vector2(normalizedPivot.x * rect.width, normalizedPivot.y * rect.height);
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public SpriteMeshType meshType { get; private set; }
        public bool packed => false;
        public SpritePackingMode packingMode => SpritePackingMode.Rectangle;

        // Local-space box of the sprite: its size in units, offset so that the pivot is at the origin.
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
                Vector3 center = new Vector3((0.5f - normalizedPivot.x) * size.x, (0.5f - normalizedPivot.y) * size.y, 0f);
                return new Bounds(center, new Vector3(size.x, size.y, 0.2f));
            }
        }

        // The full-rect quad: bottom-left, top-left, top-right, bottom-right, two clockwise triangles.
        public Vector2[] vertices
        {
            get
            {
                Bounds b = bounds;
                Vector3 min = b.min, max = b.max;
                return new[] { new Vector2(min.x, min.y), new Vector2(min.x, max.y), new Vector2(max.x, max.y), new Vector2(max.x, min.y) };
            }
        }
        public Vector2[] uv
        {
            get
            {
                float tw = Math.Max(1, texture.width), th = Math.Max(1, texture.height);
                float u0 = rect.xMin / tw, u1 = rect.xMax / tw, v0 = rect.yMin / th, v1 = rect.yMax / th;
                return new[] { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0) };
            }
        }
        /// <summary>
        /// vertices, uv and triangles always describe the full-rect quad, whatever meshType is. In
        /// Unity, Tight builds a mesh that follows the sprite's non-transparent pixels. The extrude
        /// and generateFallbackPhysicsShape arguments of Create are ignored here.
        /// </summary>
        public ushort[] triangles => new ushort[] { 0, 1, 2, 0, 2, 3 };
    }
}
