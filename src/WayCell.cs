/*
 * Serializable pair of node ids with the way between them, plus a factory that builds a way view
 * object from a prefab.
 */
using System;
using UnityEngine;

[Serializable]
public class WayCell : System.Object
{
    public int x;
    public int y;

    public WorldMapWay way; 

    public WayCell()
    {
    }

    public WayCell(int x, int y, WorldMapWay way)
    {
        this.x = x;
        this.y = y;
        this.way = way;
    }

    public override string ToString()
    {
        // The way must be non-null here, since its id and text are read.
        string str = "id: " + way.id;
        str += string.Format(", ({0}) - ({1})", x, y);
        str += way;
        return str;
    }

    public static class Factory
    {
        public const string DefaultUri = "Database/System/WorldMap/WayCellView";

        public static WorldMapWayView CreateWayCellView()
        {
            // Loads the prefab at DefaultUri, instantiates a copy and adds a new WorldMapWayView
            // component to it. Returns null if the prefab did not load.
            GameObject obj = Preloader.LoadPrefab(DefaultUri, string.Empty, true);
            if (obj != null)
            {
                GameObject view = GameObject.Instantiate(obj);
                WorldMapWayView wWayCellView = view.AddComponent<WorldMapWayView>();
                return wWayCellView;
            }

            return null;
        }
    }
}
