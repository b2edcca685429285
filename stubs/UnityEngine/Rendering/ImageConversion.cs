// Stand-in for the Unity engine (not the engine): ImageConversion, real PNG files. EncodeToPNG writes 8-bit RGBA,
// non-interlaced; LoadImage reads PNG of any standard colour type and bit depth, interlaced or not. A texture's
// row 0 is the bottom of the image, so rows are flipped both ways.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            int w = tex.width, h = tex.height;
            Color32[] px = tex.pixels;
            var raw = new byte[h * (1 + w * 4)];
            int o = 0;
            for (int row = 0; row < h; row++)
            {
                raw[o++] = 0;
                int start = (h - 1 - row) * w;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[start + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            byte[] compressed;
            using (var zs = new MemoryStream())
            {
                using (var z = new ZLibStream(zs, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                compressed = zs.ToArray();
            }
            var ihdr = new byte[13];
            PutUInt(ihdr, 0, (uint)w); PutUInt(ihdr, 4, (uint)h);
            // Colour type 6 (8-bit RGBA) is written for every texture format here, whereas Unity
            // writes a PNG without an alpha channel for RGB24 textures.
            ihdr[8] = 8; ihdr[9] = 6; ihdr[10] = 0; ihdr[11] = 0; ihdr[12] = 0;
            using var ms = new MemoryStream();
            ms.Write(Signature, 0, Signature.Length);
            WriteChunk(ms, "IHDR", ihdr);
            WriteChunk(ms, "IDAT", compressed);
            WriteChunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        // Resizes the texture to the image (format ARGB32, as the engine does for PNG); false if the data isn't a readable PNG.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null) throw new ArgumentNullException(nameof(data));
            Color32[] px;
            int w, h;
            // Only PNG data is decoded here, so JPG data, which Unity's LoadImage also reads,
            // gives false.
            try { if (!DecodePng(data, out w, out h, out px)) return false; }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException || e is EndOfStreamException) { return false; }
            // markNonReadable is ignored here, so the texture stays readable; in Unity, true drops
            // the CPU-side copy of the pixels after loading.
            tex.SetImage(w, h, TextureFormat.ARGB32, px);
            return true;
        }

        static void PutUInt(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static uint GetUInt(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            PutUInt(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc32.Update(Crc32.Update(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            PutUInt(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        static bool DecodePng(byte[] data, out int w, out int h, out Color32[] result)
        {
            w = h = 0; result = null;
            if (data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            int depth = 0, colorType = -1, interlace = 0;
            byte[] palette = null, paletteAlpha = null, trns = null;
            var idat = new MemoryStream();
            bool sawHeader = false, sawEnd = false;
            int pos = 8;
            while (pos + 12 <= data.Length && !sawEnd)
            {
                int len = (int)GetUInt(data, pos);
                if (len < 0 || pos + 12 + len > data.Length) return false;
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                uint crc = Crc32.Update(0xFFFFFFFFu, data, pos + 4, len + 4) ^ 0xFFFFFFFFu;
                if (crc != GetUInt(data, pos + 8 + len)) return false;
                int d = pos + 8;
                switch (type)
                {
                    case "IHDR":
                        if (len < 13) return false;
                        w = (int)GetUInt(data, d); h = (int)GetUInt(data, d + 4);
                        depth = data[d + 8]; colorType = data[d + 9]; interlace = data[d + 12];
                        if (data[d + 10] != 0 || data[d + 11] != 0 || interlace > 1) return false;
                        sawHeader = true;
                        break;
                    case "PLTE": palette = new byte[len]; Array.Copy(data, d, palette, 0, len); break;
                    case "tRNS": trns = new byte[len]; Array.Copy(data, d, trns, 0, len); break;
                    case "IDAT": idat.Write(data, d, len); break;
                    case "IEND": sawEnd = true; break;
                }
                pos += 12 + len;
            }
            if (!sawHeader || w <= 0 || h <= 0 || (long)w * h > 1 << 28) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return false;
            bool depthOk = colorType switch
            {
                0 => depth == 1 || depth == 2 || depth == 4 || depth == 8 || depth == 16,
                3 => depth == 1 || depth == 2 || depth == 4 || depth == 8,
                _ => depth == 8 || depth == 16,
            };
            if (!depthOk || colorType == 3 && palette == null) return false;
            if (colorType == 3 && trns != null) paletteAlpha = trns;

            byte[] raw;
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var outMs = new MemoryStream())
            {
                z.CopyTo(outMs);
                raw = outMs.ToArray();
            }

            int bitsPerPixel = channels * depth;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            int maxSample = (1 << depth) - 1;
            var px = new Color32[w * h];
            (int x0, int y0, int dx, int dy)[] passes = interlace == 1
                ? new[] { (0, 0, 8, 8), (4, 0, 8, 8), (0, 4, 4, 8), (2, 0, 4, 4), (0, 2, 2, 4), (1, 0, 2, 2), (0, 1, 1, 2) }
                : new[] { (0, 0, 1, 1) };
            int at = 0;
            foreach (var (x0, y0, dx, dy) in passes)
            {
                int pw = (w - x0 + dx - 1) / dx, ph = (h - y0 + dy - 1) / dy;
                if (pw <= 0 || ph <= 0) continue;
                int stride = (pw * bitsPerPixel + 7) / 8;
                var prev = new byte[stride];
                var cur = new byte[stride];
                for (int row = 0; row < ph; row++)
                {
                    if (at + 1 + stride > raw.Length) return false;
                    int filter = raw[at++];
                    Array.Copy(raw, at, cur, 0, stride);
                    at += stride;
                    Unfilter(filter, cur, prev, bpp);
                    int y = y0 + row * dy;
                    int destRow = (h - 1 - y) * w;
                    for (int i = 0; i < pw; i++)
                    {
                        int x = x0 + i * dx;
                        px[destRow + x] = Pixel(cur, i, channels, depth, maxSample, colorType, palette, paletteAlpha, trns);
                    }
                    (prev, cur) = (cur, prev);
                }
            }
            result = px;
            return true;
        }

        static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
        {
            int n = cur.Length;
            switch (filter)
            {
                case 0: break;
                case 1: for (int i = bpp; i < n; i++) cur[i] = (byte)(cur[i] + cur[i - bpp]); break;
                case 2: for (int i = 0; i < n; i++) cur[i] = (byte)(cur[i] + prev[i]); break;
                case 3: for (int i = 0; i < n; i++) cur[i] = (byte)(cur[i] + ((i >= bpp ? cur[i - bpp] : 0) + prev[i]) / 2); break;
                case 4:
                    for (int i = 0; i < n; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        cur[i] = (byte)(cur[i] + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c));
                    }
                    break;
                default: throw new InvalidDataException("bad PNG filter type " + filter);
            }
        }

        // The raw value of sample `index` (pixel * channels + channel) of a row.
        static int Sample(byte[] row, int index, int depth)
        {
            if (depth == 8) return row[index];
            if (depth == 16) return row[2 * index] << 8 | row[2 * index + 1];
            int bit = index * depth;
            return row[bit >> 3] >> (8 - depth - (bit & 7)) & ((1 << depth) - 1);
        }

        static Color32 Pixel(byte[] row, int i, int channels, int depth, int maxSample, int colorType, byte[] palette, byte[] paletteAlpha, byte[] trns)
        {
            byte To8(int v) => depth == 16 ? (byte)(v >> 8) : depth == 8 ? (byte)v : (byte)(v * 255 / maxSample);
            int b = i * channels;
            switch (colorType)
            {
                case 0:
                {
                    int g = Sample(row, b, depth);
                    byte a = trns != null && trns.Length >= 2 && g == (trns[0] << 8 | trns[1]) ? (byte)0 : (byte)255;
                    byte v = To8(g);
                    return new Color32(v, v, v, a);
                }
                case 2:
                {
                    int r = Sample(row, b, depth), g = Sample(row, b + 1, depth), bl = Sample(row, b + 2, depth);
                    bool clear = trns != null && trns.Length >= 6 && r == (trns[0] << 8 | trns[1]) && g == (trns[2] << 8 | trns[3]) && bl == (trns[4] << 8 | trns[5]);
                    return new Color32(To8(r), To8(g), To8(bl), clear ? (byte)0 : (byte)255);
                }
                case 3:
                {
                    int k = Sample(row, b, depth);
                    if (3 * k + 2 >= palette.Length) throw new InvalidDataException("PNG palette index out of range");
                    byte a = paletteAlpha != null && k < paletteAlpha.Length ? paletteAlpha[k] : (byte)255;
                    return new Color32(palette[3 * k], palette[3 * k + 1], palette[3 * k + 2], a);
                }
                case 4:
                {
                    byte v = To8(Sample(row, b, depth));
                    return new Color32(v, v, v, To8(Sample(row, b + 1, depth)));
                }
                default:
                    return new Color32(To8(Sample(row, b, depth)), To8(Sample(row, b + 1, depth)), To8(Sample(row, b + 2, depth)), To8(Sample(row, b + 3, depth)));
            }
        }

        static class Crc32
        {
            static readonly uint[] table = Build();
            static uint[] Build()
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                return t;
            }
            internal static uint Update(uint crc, byte[] buf, int offset, int count)
            {
                for (int i = 0; i < count; i++) crc = table[(crc ^ buf[offset + i]) & 0xFF] ^ (crc >> 8);
                return crc;
            }
        }
    }
}
