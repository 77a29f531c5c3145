/*
 * TextAsset reference whose copy constructor copies both the loaded object and the path.
 */
using System;

[Serializable]
public class TextAssetRef : AssetRef<UnityEngine.TextAsset>
{
    public TextAssetRef() { }

    public TextAssetRef(TextAssetRef reference)
    {
        this.obj = reference.obj;
        path = reference.path;
    }
}
