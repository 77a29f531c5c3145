/*
 * Loads a level's prefabs from Resources in loadSequence order. When area checking is on, prefabs
 * whose landscape flag differs from the current area's are skipped. A prefab whose context holder
 * returns a context is built through InstantiateMVC. Any other prefab is cloned, kept under its
 * prefab's name and tracked so that Destroy can remove it.
 */
using UnityEngine;

[System.Serializable]
public class LevelComponent
{
    /// <summary>
    /// Inactive entries, and entries with an empty URI, are skipped without loading anything.
    /// </summary>
    public bool isActive = true;
    public string levelComponentUri = string.Empty;
    public GameObject levelComponent;
    /// <summary>
    /// Lower values load first.
    /// </summary>
    public int loadSequence = 0;
}

[System.Serializable]
public class LevelComponentLoader
{
    public LevelComponent[] levelComponents;
    /// <summary>
    /// Holds only plain clones; objects built through InstantiateMVC are not tracked here and
    /// Destroy leaves them alone.
    /// </summary>
    private readonly System.Collections.Generic.List<GameObject> _loadedComponents = new System.Collections.Generic.List<GameObject>();

    /// <summary>
    /// Serialized opt-in, but Init overwrites it with the result of its check, so once it turns
    /// false later Init calls skip landscape filtering as well.
    /// </summary>
    public bool checkAreal;

    public void Destroy()
    {
        for (int i = 0; i < _loadedComponents.Count; i++)
        {
            // Unity's null check also skips objects that have already been destroyed elsewhere.
            if (_loadedComponents[i] != null)
                Object.DestroyImmediate(_loadedComponents[i]);
        }
        _loadedComponents.Clear();
    }

    public void Init()
    {
        if (levelComponents != null)
        {
            WMNpcArea area = null;
            // Checking stays on only if it was on and either the player's current node has an NPC
            // area or the debug flag is set. The area lookup runs only when the manager and player
            // both exist.
            checkAreal = checkAreal && ((Game.wmNpcManager != null) && (Game.player != null) && ((area = Game.wmNpcManager.GetAreaByNodeId(Game.player.CurrentNodeId)) != null) || DebugBattleSceneData.IsDebug);

			// Prairie is the fallback, kept whenever checking is on but no area was found, as in
			// debug mode without a world map.
			ENpcAreaLandscape landscape = ENpcAreaLandscape.Prairie;
            if (checkAreal)
            {
                if (area != null)
				    landscape = DebugBattleSceneData.IsDebug ? DebugBattleSceneData.AreaLandscape : area.landscapeType;
            }

            // Array.Sort is not stable, so components with the same loadSequence have no fixed
            // order among themselves.
            System.Array.Sort(levelComponents, CompareLevelComponentsByLoadSequence);

            for (int i = 0, size = levelComponents.Length; i < size; ++i)
            {
                LevelComponent c = levelComponents[i];
                if (c != null)
                {
                    string uri = c.levelComponentUri;
                    if (c.isActive && !string.IsNullOrEmpty(uri))
                    {
                        GameObject go = Resources.Load<GameObject>(uri);
                        // A URI that resolves to no resource is skipped silently.
                        if (go == null)
                            continue;
                        if (checkAreal)
                        {                            
                            var arealFlag = go.GetComponent<ObjectArealFlag>();
                            // Prefabs without an ObjectArealFlag load on every landscape.
                            if (arealFlag != null && arealFlag.landscapeType != landscape)
                                continue;
                        }

                        var contextHolder = go.GetComponent<IBaseHolder>();
                        if (contextHolder != null)
                        {
                            BaseContext ctx;
                            if ((ctx = contextHolder.GetContext()) != null)
                            {
                                ctx.InstantiateMVC();
                                // Once the context builds itself, the prefab itself is not cloned.
                                continue;
                            }
                        }

                        var copy = Object.Instantiate(go);
                        // Keeps the prefab's name instead of the "(Clone)" suffix Unity adds.
                        copy.name = go.name;
                        _loadedComponents.Add(copy);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Orders by ascending loadSequence: an entry with 0 goes before one with 2, and equal values
    /// compare as 0.
    /// </summary>
    private static int CompareLevelComponentsByLoadSequence(LevelComponent a, LevelComponent b)
    {
        if (a.loadSequence > b.loadSequence)
            return 1;
        if (b.loadSequence > a.loadSequence)
            return -1;
        return 0;
    }
}
