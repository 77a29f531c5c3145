/*
 * Holds the node contexts of the map graph and builds the data derived from them. The constructor
 * registers this graph as the static instance, which the WorldMapWay constructor reads.
 * WorldMapWayMatrix calls NodeZeroLinkCorrection, FillSplineList, FillWayList and FillWayMatrix in
 * that order. As a result, dead-end links are turned around and splines are listed before any ways
 * are built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WorldMapWayGraph
{
    public static WorldMapWayGraph instance;

    private readonly List<WorldMapNodeContext> _nodeContextList;

    public WorldMapWayGraph (List<WorldMapNodeContext> nodeContextList)
    {
        instance = this;

        this._nodeContextList = nodeContextList;
    }

    /// <summary>
    /// Numbers every way in the order it is met across all contexts and hands it to the matrix. The
    /// matrix keeps only the first way for each pair of end nodes, but skipped ways still use up an
    /// id.
    /// </summary>
    public void FillWayMatrix (WorldMapWayMatrix wmWayMatrix)
    {
        int i = 0;

        foreach (WorldMapNodeContext wmNodeContext in this._nodeContextList) {
            for (int j = 0; j < wmNodeContext.wayList.Count; j++) {
                WorldMapWay way = wmNodeContext.wayList [j];
                way.SetId (i++);

                wmWayMatrix.Add (way);
            }
        }

        if (SpecialModifiersDebugFlags.Context.ShowWorldMapDebugInfo) {
            Debug.Log (wmWayMatrix.ToString ());
        }
    }

    /// <summary>
    /// Linear search; returns null for an unknown id.
    /// </summary>
    public WorldMapNodeContext GetNodeContext (int id)
    {
        foreach (WorldMapNodeContext wmNodeContext in this._nodeContextList) {
            if (wmNodeContext.id == id)
                return wmNodeContext;
        }
        return null;
    }


    /// <summary>
    /// Returns the first context that links to id and either has more than one link or is a town.
    /// </summary>
    private WorldMapNodeContext GetLinkedNodeContext (int id)
    {
        foreach (WorldMapNodeContext wmNodeContext in this._nodeContextList) {
            if (wmNodeContext.nodeList.Contains (id)) {
                if (wmNodeContext.nodeList.Count > 1)
                    return wmNodeContext;
                if (wmNodeContext.IsTown)
                    return wmNodeContext;
            }
        }
        return null;
    }

    // if last node is not a town node
    // make cross link from node to previous node
    public void NodeZeroLinkCorrection ()
    {
        foreach (WorldMapNodeContext wmNodeContext in this._nodeContextList) {
            if (!wmNodeContext.IsTown && wmNodeContext.HasNotChild ()) {
                // Only the first suitable parent is relinked: it stops pointing at the dead end,
                // and the dead end points back at it.
                WorldMapNodeContext gloablLinkedWmNode = GetLinkedNodeContext (wmNodeContext.id);
                if (gloablLinkedWmNode != null) {
                    gloablLinkedWmNode.nodeList.Remove (wmNodeContext.id);
                    wmNodeContext.nodeList.Add (gloablLinkedWmNode.id);
                }
            }
        }
    }


    /// <summary>
    /// Rebuilds the shared spline list from scratch, with one part for each link of each editor
    /// node.
    /// </summary>
    public void FillSplineList (WorldMapNodeEditorView[] wmNodeEditorViewArray)
    {
        WorldMapSplineManager.routeList.Clear();

        for (int i = 0; i < wmNodeEditorViewArray.Length; i++) {
            WorldMapNodeEditorView wmNodeEditorView = wmNodeEditorViewArray [i];
            for (int j = 0; j < wmNodeEditorView.nodeLinkList.Count; j++) {
                WorldMapSplineManager.routeList.Add (new RoutePart (wmNodeEditorView.nodeLinkList [j].spline));
            }
        }
    }

    public void FillWayList ()
    {
        foreach (WorldMapNodeContext wmNodeContext in this._nodeContextList) {
            wmNodeContext.FillWayList ();
        }
    }

    public void PrintNodeList ()
    {
        string str = "" + "\nFull Node List:\n";

        foreach (WorldMapNodeContext wmNodeContext in this._nodeContextList) {
            str = str + "Id = " + wmNodeContext.id;
            str += "\t";
            str += wmNodeContext.IsTown ? "(T)" : "( )";
            str += ", childNodes: ";
            foreach (int nextNodeId in wmNodeContext.nodeList) {
                str = str + nextNodeId + ", ";
            }
            str += "\n";
        }

        Debug.Log (str);
    }

    public void PrintWayList ()
    {
        Console.WriteLine ("\nWay List:");

        foreach (WorldMapNodeContext wmNodeContext in this._nodeContextList) {
            wmNodeContext.PrintWayList ();
        }
    }
}
