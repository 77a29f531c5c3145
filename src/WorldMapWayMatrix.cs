/*
 * Stores ways under the unordered pair of their end node IDs. Given node contexts, the constructor
 * builds the graph and runs its correction and fill steps, which number the ways and add them
 * here. Without contexts the matrix stays empty and WayGraph is null. Lookups are linear scans.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WorldMapWayMatrix
{
    public List<WayCell> _wayCellList = new List<WayCell> ();
    private readonly WorldMapWayGraph _wayGraph;

    public WorldMapWayMatrix (List<WorldMapNodeContext> wmNodeContextList = null, WorldMapNodeEditorView[] wmNodeEditorViewList = null)
    {
        if (wmNodeContextList == null) {
            return;
        }

        this._wayGraph = new WorldMapWayGraph (wmNodeContextList);
        this._wayGraph.NodeZeroLinkCorrection ();
        if (wmNodeEditorViewList != null) {
            this._wayGraph.FillSplineList (wmNodeEditorViewList);
        }

        this._wayGraph.FillWayList ();
        this._wayGraph.FillWayMatrix (this);
    }

    public WorldMapWayGraph WayGraph
    {
        get
        {
            return _wayGraph;
        }
    }

    /// <summary>
    /// End IDs are sorted so that (9,4) and (4,9) share one cell; a way for a pair that is already
    /// stored is dropped.
    /// </summary>
    public void Add (WorldMapWay way)
    {
        int x = way.nodeIdList [0];
        int y = way.nodeIdList [way.nodeIdList.Count - 1];

        if (x > y) {
            MathHelper.Swap (ref x, ref y);
        }

        WorldMapWay w = Get (x, y);

        if (w == null) {
            this._wayCellList.Add (new WayCell (x, y, way));
        }
    }

    public override string ToString ()
    {
        string result = "" + "\nWay Map Matrix:\n";

        for (int i = 0; i < this._wayCellList.Count; i++) {
            result = result + this._wayCellList [i] + "\n";
        }

        return result;
    }

    /// <summary>
    /// Swaps the arguments the same way Add does, so either order finds the cell; returns null when
    /// none matches.
    /// </summary>
    public WorldMapWay Get (int x, int y)
    {
        if (x > y) {
            MathHelper.Swap (ref x, ref y);
        }
        foreach (WayCell wayCell in this._wayCellList) {
            if (wayCell.x == x && wayCell.y == y)
                return wayCell.way;
        }

        return null;
    }

    /// <summary>
    /// Returns the first stored way with this id, or null.
    /// </summary>
    public WorldMapWay GetById (int id)
    {
        foreach (WayCell wayCell in this._wayCellList) {
            if (wayCell.way.id == id)
                return wayCell.way;
        }

        return null;
    }
}
