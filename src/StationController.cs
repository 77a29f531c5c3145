/*
 * Turns the station prefab's grid roots into input targets and hands the view's camera points to
 * StationCameraController. For each root it unions the cell prefabs' box sizes, positioned at each
 * cell's offset from the root, into one bound collider. It then puts the root on the Clickable
 * layer, attaches a TappableHolder that forwards to a CellVisitorAdapter over the matching model
 * grid, and destroys the cell prefabs. The player grid is optional and its holder handles both
 * visit and interact. The station grid root is required and its holder is only visitable.
 */
using UnityEngine;

public class StationController : BaseController<Station, StationView, StationContext>
{
    public override void InitWithModel(Station model, StationView view, GameObject go)
    {
        base.InitWithModel(model, view, go);

        StationCameraController.SetPoints(view.camPoints);

        // init player grid
        if (view.playerGridRoot != null)
        {
            // Requires at least one CellContextHolder with a BoxCollider under the root; an empty
            // grid throws at index 0.
            var cellContexes = view.playerGridRoot.GetComponentsInChildren<CellContextHolder>(true);

            BoxCollider colider = cellContexes[0].GetComponent<BoxCollider>();
            // Bounds are relative to the root's position, matching the collider added to that root
            // below.
            Bounds carryBoun = new Bounds(cellContexes[0].transform.position - view.playerGridRoot.transform.position, colider.size);

            for (int i = 1; i < cellContexes.Length; i++)
            {
                colider = cellContexes[i].GetComponent<BoxCollider>();
                carryBoun.Encapsulate(new Bounds(cellContexes[i].transform.position - view.playerGridRoot.transform.position, colider.size));
            }

            // init right click visitor
            view.playerGridRoot.layer = LayerMask.NameToLayer("Clickable");

            // init bound collider
            BoxCollider carryCollider = view.playerGridRoot.AddComponent<BoxCollider>();
            carryCollider.center = carryBoun.center;
            carryCollider.size = carryBoun.size;

            var tappableHolder = view.playerGridRoot.AddComponent<TappableHolder>();
            var gridVisitor = new CellVisitorAdapter(model.PlayerGrid);
            tappableHolder.visitableItem = gridVisitor;
            tappableHolder.interactableItem = gridVisitor;

            // destroy prefab cells
            int childCount = view.playerGridRoot.transform.childCount;

            for (int i = 0; i < childCount; i++)
            {
                Object.Destroy(view.playerGridRoot.transform.GetChild(i).gameObject);
            }
        }

        // init station grid

        var cellContexes2 = view.stationGridRoot.GetComponentsInChildren<CellContextHolder>(true);

        BoxCollider colider2 = cellContexes2[0].GetComponent<BoxCollider>();
        Bounds carryBoun2 = new Bounds(cellContexes2[0].transform.position - view.stationGridRoot.transform.position, colider2.size);

        for (int i = 1; i < cellContexes2.Length; i++)
        {
            colider2 = cellContexes2[i].GetComponent<BoxCollider>();
            carryBoun2.Encapsulate(new Bounds(cellContexes2[i].transform.position - view.stationGridRoot.transform.position, colider2.size));
        }

        // init right click visitor
        view.stationGridRoot.layer = LayerMask.NameToLayer("Clickable");

        // init bound collider
        BoxCollider carryCollider2 = view.stationGridRoot.AddComponent<BoxCollider>();
        carryCollider2.center = carryBoun2.center;
        carryCollider2.size = carryBoun2.size;

        // Only visitableItem is set, so the station grid has no interact target.
        view.stationGridRoot.AddComponent<TappableHolder>().visitableItem = new CellVisitorAdapter(model.StationGrid);

        // destroy prefab cells
        int childCount2 = view.stationGridRoot.transform.childCount;

        for (int i = 0; i < childCount2; i++)
        {
            Object.Destroy(view.stationGridRoot.transform.GetChild(i).gameObject);
        }
    }
}
