/*
 * Editor-side holder of the world map node editor object and of the resource paths used for world
 * map prefabs. The static instance is looked up lazily by the editor object's name and cleared in
 * OnDestroy. The static helpers use it, or load prefabs, to list node views, town names and NPC
 * area names; the name arrays are cached after the first successful load. CheckID gives a node a
 * new id when another view under the node root already uses its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Manager of world map mesh.
/// </summary>
[ExecuteInEditMode]
public class WorldMapEditor : MonoBehaviour
{
    #region Common
    public const float RouteMeshThickness = 0.1f;

    public const string DefaultRouteMaterialPath = "Materials/DefaultPathMaterial";
    public const string WMPrefabName = "WorldMapSaved";
    public const string WMPrefabPath = "Database/System/WorldMap/" + WMPrefabName;
    public const string PathPrefabOut = "Assets/Resources/" + WMPrefabPath + ".prefab";
    public const string WMRootPathPrefabOut = "Assets/Resources/Database/System/WorldMap/WorldMapRoot.prefab";

    public const string WMNodeEditorName = "_WorldMapNodeEditor";
    public const string WMNodeEditorPathPrefOut = "Assets/Resources/Database/System/WorldMap/" + WMNodeEditorName + ".prefab";
    public const string WMNodeEditorPath = "Database/System/WorldMap/" + WMNodeEditorName;

    public const string HistoryEventsPrefName = "HistoryEvents";
    public const string HistoryEventsPrefPath = "Database/System/WorldMap/";
    public const string HistoryEventsFullPath = HistoryEventsPrefPath + HistoryEventsPrefName;

    public const string WayCellsPrefabName = "WayCells";
    public const string WayCellsPrefabPath = "Database/System/WorldMap/WayCells";

    [HideInInspector][Header("Common")] public GameObject rootNodeEditor;
    public GameObject wmHarborRootGo;
    public GameObject wmAreaRootGo;

    static WorldMapEditor _instance;

    /// <summary>
    /// Cached after the first successful lookup; returns null while no object named
    /// WMNodeEditorName exists.
    /// </summary>
    public static WorldMapEditor instance
    {
        get
        {
            if (_instance == null)
            {
                var _instanceGO = GameObject.Find(WMNodeEditorName);
                if (_instanceGO != null)
                    _instance = _instanceGO.GetComponent<WorldMapEditor>();
            }

            return _instance;
        }
    }
    #endregion

    #region Const
    public static WorldMapNodeEditorView[] GetWMNodeEditorViewArray()
    {
        // Logs and returns null when the editor or its node root is missing.
        if (WorldMapEditor.instance == null || instance.rootNodeEditor == null)
        {
            Debug.LogError("WorldMapEditor.instance == null");
            return null;
        }
        return instance.rootNodeEditor.GetComponentsInChildren<WorldMapNodeEditorView>();
    }

    static string[] _townNames;

    /// <summary>
    /// Sorted names of town nodes from the saved world map prefab. A missing prefab returns null
    /// without caching, so later calls try again.
    /// </summary>
    public static string[] TownNames()
    {
        if (_townNames != null)
            return _townNames;

        List<string> names = new List<string>();
        var go = Resources.Load(WMPrefabPath, typeof(GameObject)) as GameObject;
        if (go == null)
            return null;
        var holder = go.GetComponent<WorldMapHolder>();
		
		foreach (var node in holder.Context.worldMapNodeList)
		{
			if (node.IsTown)
				names.Add(node.townContext.name);
		}

        names.Sort();

        _townNames = names.ToArray();
        return _townNames;
    }

    static string[] _npcAreasNames;

    /// <summary>
    /// Collects names of area views under the editor prefab's area root, inactive ones included,
    /// then sorts and caches them. Returns null, uncached, when the prefab or root is missing.
    /// </summary>
    public static string[] GetNpcAreasNames()
    {
        if (_npcAreasNames != null)
            return _npcAreasNames;
		
		var go = Preloader.LoadPrefab(WMNodeEditorPath);
        if (go == null)
            return null;
        var _wmNodeEditor = go.GetComponent<WorldMapEditor>();

        if (_wmNodeEditor.wmAreaRootGo == null)
            return null;

        var npcAreas = new List<string>();

        var npcAreasGO = _wmNodeEditor.wmAreaRootGo.GetComponentsInChildren<WMNpcAreaEditorView>(true);
        for (int i = 0, iMax = npcAreasGO.Length; i < iMax; ++i)
        {
            npcAreas.Add(npcAreasGO[i].name);
        }

        npcAreas.Sort();

        _npcAreasNames = npcAreas.ToArray();
        return _npcAreasNames;
    }

    /// <summary>
    /// Compares the node with every other view under the node root. On an id clash it takes the
    /// next id, is renamed to match, e.g. node_12, and loses its links.
    /// </summary>
    public static void CheckID(WorldMapNodeEditorView node)
    {
        GameObject go = instance.rootNodeEditor;
        var children = go.transform.childCount;
        for (int i = 0; i < children; i++)
        {
            WorldMapNodeEditorView nodeEditor = go.transform.GetChild(i).GetComponent<WorldMapNodeEditorView>();
            if (nodeEditor == null)
                continue;
            if (nodeEditor.context.id == node.context.id && !nodeEditor.Equals(node))
            {
                node.context.id = WMNodeManager.GetNextId();
                node.name = "node_" + node.context.id;
                node.nodeLinkList.Clear();
            }
        }
    }
    #endregion

    public List<UnityEngine.Object> additionalScenes;

    public void OnDestroy()
    {
        _instance = null;
    }
}
