/*
 * Represents a chain of node IDs between a node and the next town, with its summed spline length
 * and a cursor for stepping along it. The building constructor walks the graph instance from a
 * child node, always following each node's first link, until it reaches a town or a node with no
 * links. Only a chain that ends in a town gets a length. SetCurrentWay sets the walking direction
 * of the first way in a list from the town the train is in and places the cursor; Advance then
 * moves the cursor in that direction.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class WorldMapWay
{
    public bool isWayBetweenTwoTowns;
    /// <summary>
    /// When true, the cursor walks from the end of nodeIdList towards its start.
    /// </summary>
    public bool isReverse;

    public List<int> nodeIdList = new List<int>();

    public int id;

    public float length;

    public WorldMapWay ()
    {

    }
    
    /// <summary>
    /// The first entry is the node the way leaves from, the second the given child; the walk then
    /// adds one node per step.
    /// </summary>
    public WorldMapWay (int startId, int wmNodeContextId)
    {
        int childId = startId;

        nodeIdList.Add (wmNodeContextId);

        for (;;) {

            this.nodeIdList.Add (childId);

            WorldMapNodeContext childNodeContext = WorldMapWayGraph.instance.GetNodeContext (childId);

            if (childNodeContext.IsTown) {
                this.isWayBetweenTwoTowns = true;
                break;
            }

            // A non-town node with no links ends the walk; such a way keeps isWayBetweenTwoTowns
            // false and a length of 0.
            if (childNodeContext.nodeList.Count == 0)
                break;

            childId = childNodeContext.nodeList [0];

        }

        if (isWayBetweenTwoTowns) {

            this.length = 0;
            int count = this.nodeIdList.Count;
            // Length is the sum of the spline lengths of each neighbouring pair; a missing spline
            // adds nothing.
            for (int i = 0; i < count - 1; i++) {
                int nodeId1 = this.nodeIdList [i];
                int nodeId2 = this.nodeIdList [i + 1];

                RoutePart part = WorldMapSplineManager.GetPart (nodeId1, nodeId2, false);

                if ( part != null && part.spline != null ) {
                    length += part.spline.Length ();
                } else if (!Game.IsUnitTestRunning) {
                    Debug.LogError ("Can't find spline " + nodeId1 + ", " + nodeId2);
                }
            }
        }

    }

    public int CurrentNodeId { get; set; }

    public void SetId (int id)
    {
        this.id = id;
    }

    /// <summary>
    /// Moves the cursor one node in the walking direction, or leaves it in place and returns -1 at
    /// the end.
    /// </summary>
    public int Advance ()
    {
        int nextNodeId = GetNexNodeId (this, this.CurrentNodeId);

        if (nextNodeId != -1) {

            this.CurrentNodeId = nextNodeId;
        }

        return nextNodeId;
    }

    /// <summary>
    /// Returns -1 when currentId is not in the list or is already the last node in the walking
    /// direction.
    /// </summary>
    public static int GetNexNodeId (WorldMapWay way, int currentId)
    {
        int nextNodeId = -1;
        int count = way.nodeIdList.Count;

        for (int i = 0; i < count; i++) {

            if (currentId == way.nodeIdList [i]) {

                if (way.isReverse) {
                    if (i != 0)
                        nextNodeId = way.nodeIdList [i - 1];
                } else {
                    if (i != count - 1)
                        nextNodeId = way.nodeIdList [i + 1];
                }

                break;
            }
        }

        return nextNodeId;
    }


    /// <summary>
    /// If the list does not start with the current town the way is walked backwards. The cursor
    /// starts one node in from the town's end, e.g. [2,6,7,9] from town 9 starts at 7.
    /// </summary>
    public static void SetCurrentWay (List<WorldMapWay> newWay, int currentTownId)
    {
        List<WorldMapWay> tmp = newWay;

        if (tmp.Count > 0) {

            WorldMapWay way = tmp [0];

            way.isReverse = way.nodeIdList [0] == currentTownId ? false : true;

            if (way.isReverse) {

                way.CurrentNodeId = way.nodeIdList [way.nodeIdList.Count - 2];
            } else {

                way.CurrentNodeId = way.nodeIdList [1];
            }
        }
    }


    /// <summary>
    /// Prints in walking order with the cursor node in parentheses.
    /// </summary>
    public override string ToString ()
    {
        string result = "[";

        if (isReverse) {
            for (int i = nodeIdList.Count - 1; i >= 0; i--) {
                result += AddNodeInfo (nodeIdList [i], i, isReverse);
            }
        } else {
            for (int i = 0; i < nodeIdList.Count; i++) {
                result += AddNodeInfo (nodeIdList [i], i, isReverse);
            }
        }

        result += "]";

        return result;
    }

    private string AddNodeInfo(int nodeID, int i, bool reversed)
    {
        string str = string.Empty;

        if (CurrentNodeId == nodeID)
        {
            str += "(" + nodeID + ")";
        }
        else
        {
            str += nodeID;
        }

        if ( reversed)
        {
            if (i != 0)
            {
                str += ", ";
            }
        }
        else
        {
            if (i != nodeIdList.Count - 1)
            {
                str += ", ";
            }
        }
        return str;
    }

    /// <summary>
    /// Order matters: the same nodes listed in reverse are not equal.
    /// </summary>
    public bool IsEquals (WorldMapWay way)
    {
        if (nodeIdList.Count != way.nodeIdList.Count) {
            return false;
        }

        for (int i = 0; i < nodeIdList.Count; i++) {

            if (nodeIdList [i] != way.nodeIdList [i]) {
                return false;
            }
        }
        return true;
    }
}
