using System;
using UnityEngine;

/// <summary>
/// A texture kept in a save: its size and its pixels as raw bytes, four a pixel (r, g, b, a), row
/// by row from the bottom; format names that layout (RGBA32).
/// </summary>
[Serializable]
public class Texture2DSerialized
{
    public string name;
    public int width;
    public int height;
    public int format;
    public byte[] raw;

    public Texture2DSerialized()
    {
    }

    /// <summary>
    /// A null texture leaves the record empty.
    /// </summary>
    public Texture2DSerialized(Texture2D texture)
    {
        if (texture == null)
        {
            return;
        }

        name = texture.name;
        width = texture.width;
        height = texture.height;
        format = (int)TextureFormat.RGBA32;
        Color32[] pixels = texture.GetPixels32();
        raw = new byte[pixels.Length * 4];
        for (int i = 0; i < pixels.Length; i++)
        {
            raw[i * 4] = pixels[i].r;
            raw[i * 4 + 1] = pixels[i].g;
            raw[i * 4 + 2] = pixels[i].b;
            raw[i * 4 + 3] = pixels[i].a;
        }
    }

    public Texture2DSerialized(Texture2DSerialized other)
    {
        name = other.name;
        width = other.width;
        height = other.height;
        format = other.format;
        raw = other.raw != null ? (byte[])other.raw.Clone() : null;
    }

    /// <summary>
    /// A new texture with the kept pixels, not yet applied; null when no pixels are kept.
    /// </summary>
    public Texture2D GetTexture()
    {
        if (raw == null || width <= 0 || height <= 0 || raw.Length != width * height * 4)
        {
            return null;
        }

        var pixels = new Color32[width * height];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new Color32(raw[i * 4], raw[i * 4 + 1], raw[i * 4 + 2], raw[i * 4 + 3]);
        }

        var texture = new Texture2D(width, height, (TextureFormat)format, false);
        texture.name = name;
        texture.SetPixels32(pixels);
        return texture;
    }
}
