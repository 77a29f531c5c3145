// Stands in for the Unity engine: Texture, Texture2D (pixels kept in memory, PNG/JPG encoding), RenderTexture and Sprite.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private readonly TextureFormat m_Format;

        // A blank placeholder (art with no file).
        private Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            m_Format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        public TextureFormat format { get { return m_Format; } }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = Stored(color);
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be width * height");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = Stored(colors[i]);
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be width * height");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = Stored(colors[i]);
        }

        // Pixels are already where they are read from.
        public void Apply() { }

        // Copies a block of the active render target (RenderTexture.active, else the screen) into this texture.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color c = rt != null ? rt.ReadPixel((int)source.x + x, (int)source.y + y) : Color.black;
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        // The format's channels: a texture with no alpha keeps it at 1.
        private Color Stored(Color c)
        {
            Color32 c32 = c;
            Color stored = c32;
            if (m_Format == TextureFormat.RGB24) stored.a = 1f;
            return stored;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = m_Format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            byte[] raw = new byte[(width * channels + 1) * height];
            int p = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[p++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_Pixels[y * width + x];
                    raw[p++] = c.r;
                    raw[p++] = c.g;
                    raw[p++] = c.b;
                    if (alpha) raw[p++] = c.a;
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBE(header, 0, width);
            WriteBE(header, 4, height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(png, "IHDR", header);
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteBE(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteBE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte d in data) crc = Crc(crc, d);
            byte[] tail = new byte[4];
            WriteBE(tail, 0, (int)(crc ^ 0xFFFFFFFF));
            s.Write(tail, 0, 4);
        }

        private static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }

        // Baseline JPEG, one 8x8 block per component (no subsampling), standard tables scaled by quality.
        public byte[] EncodeToJPG(int quality) { return JpegWriter.Encode(this, quality); }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            base.width = width;
            base.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public static RenderTexture active { get; set; }

        // Nothing is drawn into it: it stays cleared.
        internal Color ReadPixel(int x, int y) { return Color.clear; }
    }

    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;

        // A blank placeholder (art with no file): a 1x1 clear texture.
        private Sprite()
        {
            m_Texture = new Texture2D(1, 1);
            m_Rect = new Rect(0f, 0f, 1f, 1f);
            m_Pivot = new Vector2(0.5f, 0.5f);
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }

        // In pixels from the rect's corner, as Unity reports it.
        public Vector2 pivot { get { return m_Pivot; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return s;
        }
    }
}
