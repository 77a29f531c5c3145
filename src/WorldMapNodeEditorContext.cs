/*
 * Editor-side settings for a placed world map node: its id, an optional town holder and marker
 * offsets, which WorldMapNodeContext copies when converting the view.
 */
using UnityEngine;

[System.Serializable]
public class WorldMapNodeEditorContext : BaseContext
{
	[HideInInspector]
	public int id;

	public WorldMapTownHolder townHolder;

    [HideInInspector]
    public Vector3 npcViewPos;
    
    [HideInInspector]
    public Vector3 flagViewPos;

    [HideInInspector]
    public Vector3 smokeViewPos;

    [HideInInspector]
    public Vector3 buildingIconPos;
}
