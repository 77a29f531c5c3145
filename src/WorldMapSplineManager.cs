/*
 * Keeps a static list of route parts, each pairing a spline between two map nodes with a scene
 * object that draws it, loaded only when asked for. GetPart finds the part linking two nodes in
 * either order and records on the spline whether the match was in its own direction. It also loads
 * and instantiates the drawing object the first time loading is requested. GetPreviousPart picks
 * the part that leads into a given spline. WorldMapWayGraph.FillSplineList fills the list, and
 * Fini empties it along with the drawn objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoutePart
{
    public Spline spline;
    /// <summary>
    /// Null until GetPart is called with loading on and a prefab is found.
    /// </summary>
    public GameObject part;

    public RoutePart (Spline spline)
    {
        this.spline = spline;
    }
}

public static class WorldMapSplineManager
{
    public const string PathToWayParts = "Database/System/WorldMap/WayParts/";

    public static List<RoutePart> routeList = new List<RoutePart>();

    /// <summary>
    /// Collects the parts whose spline ends where the given one begins, and returns null when there
    /// are none. With several, it picks the one whose end direction (t 0.9 to 1) best matches the
    /// given spline's start direction (t 0 to 0.1) by largest dot product, and logs a warning.
    /// </summary>
    public static RoutePart GetPreviousPart(Spline spline)
    {
        List<RoutePart> previousParts = new List<RoutePart> ();

        for (int i = 0, c = routeList.Count; i < c; i++)
        {
            if (routeList[i].spline.targetId == spline.parentId)
            {
                previousParts.Add (routeList [i]);
            }
        }

        RoutePart result = null;
        
        if ( previousParts.Count == 0 ) {
        } else if ( previousParts.Count == 1 ) {
            result = previousParts [0];
        } else {
            Vector3 currentSplineDir1 = spline.Evaluate(0);
            Vector3 currentSplineDir2 = spline.Evaluate(0.1f);
            Vector3 curDir = (currentSplineDir2 - currentSplineDir1).normalized;

            Vector3 tmpEnd1 = previousParts[0].spline.Evaluate(0.9f);
            Vector3 tmpEnd2 = previousParts[0].spline.Evaluate(1);
            Vector3 tmpDir = (tmpEnd2 - tmpEnd1).normalized;

            result = previousParts [0];

            for ( int i = 1; i < previousParts.Count; i++) {

                tmpEnd1 = previousParts[i].spline.Evaluate(0.9f);
                tmpEnd2 = previousParts[i].spline.Evaluate(1);
                Vector3 dir = (tmpEnd2 - tmpEnd1).normalized;
                if ( Vector3.Dot (curDir, dir) > Vector3.Dot (curDir, tmpDir)) {
                    tmpDir = dir;
                    result = previousParts [i];
                }
            }
            Debug.LogWarning ("Found multiple parents for spline " + spline.parentId);
        }
        return result;
    }

    /// <summary>
    /// Linear search where the first match wins. isDirect is set true when id1 is the spline's
    /// parent and id2 its target, and false for the reverse order.
    /// </summary>
    public static RoutePart GetPart (int id1, int id2, bool loadRouteParts = false)
    {
        for (int i = 0, c = routeList.Count; i < c; i++)
        {
            RoutePart part = routeList[i];
            
            if (part.spline.parentId == id1 && part.spline.targetId == id2)
            {
                part.spline.isDirect = true;
                
                if (part.part == null && loadRouteParts)
                {
                    part.part = LoadRoutePart(id1, id2);
                }

                return part;
            }
            
            if (part.spline.parentId == id2 && part.spline.targetId == id1)
            {
                part.spline.isDirect = false;
                
                if (part.part == null && loadRouteParts)
                {
                    part.part = LoadRoutePart(id2, id1);
                }

                return part;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Tries the prefab named in the given order, then the reversed name; the copy is parented
    /// under the scene's route-part root, keeping its local transform. Returns null when neither
    /// name loads.
    /// </summary>
    private static GameObject LoadRoutePart (int from, int to)
    {
        GameObject part1 = Preloader.LoadGameObject(PathToWayParts + "RoutePart_FROM_" + from + "_TO_" + to, false);
        if (part1 == null)
        {
            part1 = Preloader.LoadGameObject(PathToWayParts + "RoutePart_FROM_" + to + "_TO_" + from, false);
        }

        if (part1 != null)
        {
            GameObject part = UnityEngine.Object.Instantiate(part1);
            part.transform.SetParent(WorldMapScene.instance.routePartsRootTr, false);
            return part;
        }

        return null;
    }

    /// <summary>
    /// Destroys the drawn parts under the scene root, if a scene exists, and empties the list.
    /// </summary>
    public static void Fini()
    {
        if (WorldMapScene.instance != null)
            WorldMapScene.instance.routePartsRootTr.DeleteAllChildren();
        
        routeList.Clear();
    }

}
