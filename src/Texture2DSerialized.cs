using System;
using UnityEngine;

/// <summary>
/// A texture kept in a save: its size, format and raw pixel data in that format.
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
        format = (int)texture.format;
        raw = texture.GetRawTextureData();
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
        if (raw == null || raw.Length == 0 || width <= 0 || height <= 0)
        {
            return null;
        }

        var texture = new Texture2D(width, height, (TextureFormat)format, false);
        texture.name = name;
        texture.LoadRawTextureData(raw);
        return texture;
    }
}
