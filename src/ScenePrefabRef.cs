/*
 * Asset reference typed to GameSceneHolder, with all behaviour inherited from AssetRef.
 */
using System;

[Serializable]
public class ScenePrefabRef : AssetRef<GameSceneHolder>
{
    public ScenePrefabRef() { }
}
