// Stands in for the Unity engine: Texture, Texture2D (pixels kept in memory, JPG encoding), RenderTexture and Sprite.
using System;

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

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = Stored(color);
        }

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

        // The pixels in the texture's format, bottom row first: RGB24 r,g,b; RGBA32 r,g,b,a; ARGB32 a,r,g,b.
        public byte[] GetRawTextureData()
        {
            int size = m_Format == TextureFormat.RGB24 ? 3 : 4;
            byte[] raw = new byte[m_Pixels.Length * size];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                int at = i * size;
                if (m_Format == TextureFormat.ARGB32) raw[at++] = c.a;
                raw[at++] = c.r;
                raw[at++] = c.g;
                raw[at++] = c.b;
                if (m_Format == TextureFormat.RGBA32) raw[at] = c.a;
            }
            return raw;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int size = m_Format == TextureFormat.RGB24 ? 3 : 4;
            if (data == null || data.Length < m_Pixels.Length * size) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int at = i * size;
                byte a = 255;
                if (m_Format == TextureFormat.ARGB32) a = data[at++];
                byte r = data[at++], g = data[at++], b = data[at++];
                if (m_Format == TextureFormat.RGBA32) a = data[at];
                m_Pixels[i] = new Color32(r, g, b, a);
            }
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
