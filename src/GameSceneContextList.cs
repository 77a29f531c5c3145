/*
 * Describes game scenes. Each scene is given either as a scene asset or as a controller prefab,
 * along with a level, a type, a caption and a description. GameSceneContextList wraps an array of
 * these behind an indexer.
 */
using System;
using UnityEngine;

[Serializable]
public class GameSceneContext
{
    [HideInInspector]
    public string Name;
    public ObjectRef sceneAsset;
    public PrefabRef sceneControllerPrefab;
    public int level;
    [HideInInspector]
    public ESceneType type;
    [Tooltip("Station caption")]
    public string caption;

    [Multiline]
    public string description;

    /// <summary>
    /// True when at least one of the two references is set and non-empty.
    /// </summary>
    public bool IsSceneOrPrefabAlive()
    {
        return (sceneAsset != null && !sceneAsset.IsEmpty()) ||
               (sceneControllerPrefab != null && !sceneControllerPrefab.IsEmpty());
    }

    /// <summary>
    /// Prefers the prefab path when it is non-empty; otherwise it reads sceneAsset.Name, so
    /// sceneAsset must be non-null in that case.
    /// </summary>
    public string SceneNameOrPrefabPath
    {
        get
        {
            return sceneControllerPrefab != null && !string.IsNullOrEmpty(sceneControllerPrefab.path)
                ? sceneControllerPrefab.path
                : sceneAsset.Name;
        }
    }

    /// <summary>
    /// Same choice as above, but uses the prefab's Name instead of its path.
    /// </summary>
    public string SceneNameOrPrefabName
    {
        get
        {
            return sceneControllerPrefab != null && !string.IsNullOrEmpty(sceneControllerPrefab.Name) 
                ? sceneControllerPrefab.Name 
                : sceneAsset.Name;
        }
    }
}

[Serializable]
public class GameSceneContextList
{
    public GameSceneContext[] sceneArray;

    /// <summary>
    /// Reads and writes sceneArray directly; an index outside the array throws the usual array
    /// exception.
    /// </summary>
    public GameSceneContext this[int i]
    {
        get => sceneArray[i];
        set => sceneArray[i] = value;
    }
}
