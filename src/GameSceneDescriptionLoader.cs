/*
 * Builds a lookup from scene name or prefab path to GameSceneContext out of the description
 * prefab's GameSceneContextListHolder, tagging each entry as a Station or Action scene on the way.
 * Station scenes are added first, so when a key appears in both arrays the station entry is kept
 * and the action one is only logged. The instance then answers context and description queries by
 * key. The static GetAllScenes instead reads the station list straight from the prefab and
 * collects its distinct scene assets.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSceneDescriptionLoader
{
    private readonly Dictionary<string, GameSceneContext> _gameSceneMap = new Dictionary<string, GameSceneContext>();

    public GameSceneDescriptionLoader()
    {
        GameObject descriptionList = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefGameSceneDescription;
        GameSceneContextListHolder contextList = descriptionList.GetComponent<GameSceneContextListHolder>();

        if (contextList != null)
        {
            //Action and Station scenes
            FillSceneList(ESceneType.Station, contextList.stationScenesArray);
            FillSceneList(ESceneType.Action, contextList.actionScenesArray);

            //Npc
            WMNpc.FillDefaultDescriptionList(contextList);
        }
    }

    /// <summary>
    /// Null entries are skipped with a warning, and entries whose scene or prefab is not alive are
    /// skipped silently. The first context for a key wins and later duplicates are only logged.
    /// Assigning type changes the context object itself, not a copy held by the map.
    /// </summary>
    private void FillSceneList(ESceneType type, GameSceneContext[] sceneArray)
    {
        if (sceneArray.Length == 0)
        {
            return;
        }

        for (int i = 0, iLen = sceneArray.Length; i < iLen; i++)
        {
            GameSceneContext sceneContext = sceneArray[i];
            if (sceneContext != null)
            {
                if(sceneContext.IsSceneOrPrefabAlive())
                {
                    // because of i2 localization, we must not use key by scene name
                    // so we need to mark each of the scenes
                    sceneContext.type = type;
                    if (!_gameSceneMap.ContainsKey(sceneContext.SceneNameOrPrefabPath))
                    {
                        _gameSceneMap.Add(sceneContext.SceneNameOrPrefabPath, sceneContext); 
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Scene map already contains " + sceneContext.Name + " Path: " + sceneContext.SceneNameOrPrefabPath);
                    }           
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("Can't load context scene");
            }
        }
    }

    public static List<UnityEngine.Object> GetAllScenes()
    {
        GameObject descriptionList = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefGameSceneDescription;
        GameSceneContext[] stationSceneList = descriptionList.GetComponent<GameSceneContextListHolder>().stationScenesArray;
        List<UnityEngine.Object> result = new List<UnityEngine.Object>();
        for (int i = 0, iLen = stationSceneList.Length; i < iLen; i++)
        {
            // AddUniqueItem changes and returns the same list, so reassigning result keeps the
            // same object. Null assets and repeats are dropped, and first-seen order is kept.
            result = AddUniqueItem(result, stationSceneList[i].sceneAsset.obj);
        }

        return result;
    }

    private static List<UnityEngine.Object> AddUniqueItem(List<UnityEngine.Object> sceneNameList, UnityEngine.Object sceneObject)
    {
        if (sceneObject == null)
        {
            return sceneNameList;
        }

        if (sceneNameList.Contains(sceneObject))
        {
            return sceneNameList;
        }

        sceneNameList.Add(sceneObject);
        return sceneNameList;
    }

    public GameSceneContext GetSceneContext(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            Debug.LogWarning("Can't find description for scene with empty name");
            return null;
        }

        // Missing keys and keys mapped to null both give null with a warning.
        GameSceneContext descriptionAsset = _gameSceneMap.ContainsKey(sceneName) ? _gameSceneMap[sceneName] : null;

        if (descriptionAsset == null)
        {
            Debug.LogWarning("Can't find description for scene: " + sceneName);
            return null;
        }

        return descriptionAsset;
    }

    /// <summary>
    /// Returns an empty string for unknown or empty names and leaves isRunMandatory untouched in
    /// that case. For a known scene it sets the flag to true exactly when the scene was registered
    /// as an Action scene.
    /// </summary>
    public string GetSceneDescription(string sceneName, ref bool isRunMandatory)
    {
        if (string.IsNullOrEmpty(sceneName) || !_gameSceneMap.ContainsKey(sceneName))
        {
            return string.Empty;
        }

        GameSceneContext descriptionAsset = _gameSceneMap[sceneName];
        isRunMandatory = (descriptionAsset.type == ESceneType.Action);

        return descriptionAsset.description;
    }
}
