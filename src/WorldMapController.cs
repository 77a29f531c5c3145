/*
 * Builds the world map scene once the map model and view are bound. It first removes the node
 * editor object from the hierarchy if present. It then creates a controller and view for every
 * enabled real town, and for every other node, placing the node views under the map view. Finally
 * it instantiates a way-cell prefab for each locked way between two enabled towns and parents it
 * under go.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldMapController : BaseController<WorldMap, WorldMapView, WorldMapContext>
{
    public override void InitWithModel( WorldMap model, WorldMapView view, GameObject go )
    {
        base.InitWithModel( model, view, go );

        // The editor object is logged as an error and destroyed, so its nodes do not appear
        // alongside the ones built below.
        GameObject wmNodeEnv = GameObject.Find( "_WorldMapNodeEditor" );

        if (wmNodeEnv != null)
        {
            Debug.LogError( "You need delete _WorldMapNodeEditor from Hierarchy" );
            GameObject.Destroy( wmNodeEnv );
        }

        foreach (var nodeEntry in Game.wmNodeManager.NodeMap)
        {
            WorldMapNode node = nodeEntry.Value;
            // Real towns get a town view only when enabled. Disabled towns get no view at all.
            if (node.IsRealTown)
            {
                if (node.Town.IsEnabled)
                {
                    WorldMapTown.Factory.Instance.CreateVCFromModel( node.Town, (int) EWorldMapTownView.Default );
                }
            }
            else
            {
                WorldMapNodeView view1;
                WorldMapNodeController controller;
                WorldMapNode.Factory.Instance.CreateViewController( node, out view1, out controller );
                // The factory's parent is recorded before reparenting, so that container can be
                // destroyed once the node view has moved under the map view.
                Transform nodeVCParent = view1.transform.parent;

                view1.transform.parent = view.transform;

                if (nodeVCParent != null)
                {
                    GameObject.Destroy( nodeVCParent.gameObject );
                }
            }
        }


        // If the prefab does not load, no way cells are created and the method ends quietly.
        GameObject wmWayCellsPrefab = Preloader.LoadPrefab( "Database/System/WorldMap/WayCells" );
        if (wmWayCellsPrefab != null)
        {
            WMWayCells wmWayCells = wmWayCellsPrefab.GetComponent<WMWayCells>();
            List<WayCellData> cellDatas = Game.wmNodeManager.WaysData.cellListData;
            for (int i = 0; i < cellDatas.Count; i++)
            {
                WayCellData cellData = cellDatas[i];
                // Unlocked ways are skipped, so cells are built only for ways that are still
                // locked.
                if (cellData.IsUnlocked)
                {
                    continue;
                }

                WorldMapNode nodeFrom = Game.wmNodeManager.GetNode( cellData.from );
                WorldMapNode nodeTo = Game.wmNodeManager.GetNode( cellData.to );

                // Both end towns must be enabled. A missing prefab cell for the pair only logs a
                // warning.
                if (nodeFrom.Town.IsEnabled && nodeTo.Town.IsEnabled)
                {
                    WorldMapWayView prefabCell = wmWayCells.GetCell( cellData.from, cellData.to );

                    if (prefabCell != null)
                    {
                        WorldMapWayView cell = GameObject.Instantiate<WorldMapWayView>( prefabCell );
                        // Cells are parented under go rather than the map view, and each is
                        // initialised with its way data.
                        cell.transform.parent = go.transform;
                        WorldMapWayView viewController = cell.GetComponent<WorldMapWayView>();
                        viewController.InitWay( cellData );
                    }
                    else
                    {
                        Debug.LogWarning( "Can't find wayCellView for way from " + cellData.from + " to " + cellData.to +
                                          "! Create new one" );
                    }
                }
            }
        }
    }
}
