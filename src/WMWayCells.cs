/*
 * Component holding the map's way views and finding the view that joins two node ids.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Компонент, который представляет карту путей
/// </summary>
public class WMWayCells : MonoBehaviour
{
    public List<WorldMapWayView> wayViews;

    /// <summary>
    /// Linear search that matches the pair in either order, so GetCell(3,5) and GetCell(5,3) return
    /// the same view. Returns null when the list is null or nothing matches.
    /// </summary>
    public WorldMapWayView GetCell(int x, int y)
    {
        if (wayViews != null)
        {
            for (int i = 0; i < wayViews.Count; i++)
            {
                var wayView = wayViews[i];
                if ((x == wayView.from && y == wayView.to) || (y == wayView.from && x == wayView.to))
                {
                    return wayView;
                }
            }
        }

        return null;
    }
}
