/*
 * Sprite asset reference. The string constructor resolves a "sheet:sprite" path by loading every
 * sprite under the sheet path from Resources.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class SpriteRef : AssetRef<Sprite>
{
    public SpriteRef() { }

    public SpriteRef(SpriteRef reference)
    {
        obj = reference.obj;
        path = reference.path;
    }

    public SpriteRef(string spritePath)
    {
        Sprite sprite = null;

        if (!string.IsNullOrEmpty(spritePath))
        {
            // For "ui/icons:star", data[0] is loaded with LoadAll and data[1] is the sprite name.
            // A path without a colon leaves obj null but still stores the path.
            string[] data = spritePath.Split(new char[] { ':' });
            if (data.Length > 1)
            {
                var sprites = Resources.LoadAll<Sprite>(data[0]);
                foreach (var s in sprites)
                {
                    if (s.name == data[1])
                    {
                        sprite = s;
                        break;
                    }
                }
                // Falls back to the first sprite whose name contains the name part.
                if (sprite == null)
                {
                    foreach (var s in sprites)
                    {
                        if (s.name.Contains(data[1]))
                        {
                            sprite = s;
                            break;
                        }
                    }
                }
            }
        }
        obj = sprite;
        path = spritePath;
    }
}
