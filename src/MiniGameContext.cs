/*
 * Serializable settings for one minigame: its size, difficulty, ambient sound, generation options
 * and its lists of waypoint nodes, obstacles and zones, plus a copy constructor that gives the
 * copy its own list containers.
 */
using UnityEngine;
using System;


using System.Xml.Serialization;


using System.Collections.Generic;


/// <summary>
/// Represents the minigame context which should be saved and loaded.
/// </summary>
[System.Serializable]
public class MiniGameContext : BaseContext {

    public MiniGameContext() {
        width = 1000;
        height = 1000;

        isDynamic = false;
        obstacleOffset = 0;
        difficulty = 0;

        rootNodes = new List<WaypointNode>();
        rootNodesInd = new List<int>();

        allNodes = new List<WaypointNode>();

        obstacles = new List<ObstacleNode>();

        zones = new List<MiniGameZone>();
    }

	/// <summary>
	/// Copies each field declared here from other. ambient is cloned through SoundDesc's
	/// constructor only when present and otherwise keeps its null default, while the library, rules
	/// and enum fields are assigned as they are. Every list of other must be non-null, because the
	/// List copy constructor throws ArgumentNullException on a null source.
	/// </summary>
	public MiniGameContext(MiniGameContext other) {
        name = other.name;
        width = other.width;
        height = other.height;
        isDynamic = other.isDynamic;
        obstacleOffset = other.obstacleOffset;
        difficulty = other.difficulty;

		if(other.ambient != null) {
        	ambient = new SoundDesc(other.ambient);
		}

        useNewGenerator = other.useNewGenerator;
        tacticalPointsLibrary = other.tacticalPointsLibrary;
        levelSelectionKind = other.levelSelectionKind;
		genrationRules = other.genrationRules;

        // Each list is rebuilt from other's elements, so adding or removing entries in one context
        // doesn't change the other context's lists.
        rootNodes = new List<WaypointNode>(other.rootNodes);
        rootNodesInd = new List<int>(other.rootNodesInd);

        allNodes = new List<WaypointNode>(other.allNodes);

        obstacles = new List<ObstacleNode>(other.obstacles);

        zones = new List<MiniGameZone>(other.zones);
    }

    #region Public fields
    public string name = string.Empty;
    public int width = 1000;
    public int height = 1000;
    public bool isDynamic = false;
    public int obstacleOffset = 0;
    public int difficulty = 0;
    public SoundDesc ambient = null;
    public bool useNewGenerator;
    public TPLibraryObjectKeeper tacticalPointsLibrary;
    public ELevelSelectionKind levelSelectionKind;
    public MGGenerationRulesObjectKeeper genrationRules;

    /// <summary>
    /// NonSerialized keeps rootNodes out of Unity serialization, while the lists below are
    /// serialized and only hidden from the Inspector.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public List<WaypointNode> rootNodes = new List<WaypointNode>();

    [HideInInspector]
    public List<int> rootNodesInd = new List<int>();

    [HideInInspector]
    public List<WaypointNode> allNodes = new List<WaypointNode>();

    [HideInInspector]
    public List<ObstacleNode> obstacles = new List<ObstacleNode>();

    public List<MiniGameZone> zones = new List<MiniGameZone>();
    #endregion
}
