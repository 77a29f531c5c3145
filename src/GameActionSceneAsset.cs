using System;

/// <summary>
/// Names an action scene as the scene description lists it.
/// </summary>
[Serializable]
public class GameActionSceneAsset
{
    [NonLocalizable]
    public string name;
}
