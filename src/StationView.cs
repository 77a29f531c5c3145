/*
 * View for a station model: after the base initialization it adds grid markers for the station
 * grid and, if present, the player grid, and makes the "Ground" child tappable through a Ground
 * object. GetRootGrid maps a grid type to one of the root objects assigned on the view.
 * GridOptions holds serializable per-grid dimensions and settings.
 */
using UnityEngine;

public class StationView : BaseView<Station, StationContext>
{
	public GameObject hangarTrainBone;

	public GameObject crewTrainBone;

	public GameObject marketTrainBone;

	public GameObject hangarSliderBone;

	public GameObject marketSliderBone;

	public GameObject dropColliderBone;

	public CameraPoint[] camPoints;

	public GameObject stationGridRoot;

	public GameObject playerGridRoot;

	public GameObject depotGridRoot;

	public GridOptions[] gridOptions = new GridOptions[3];

	public override void InitView(Station station, StationContext context)
	{
		base.InitView(station, context);
		GridMarker.CreateMarker(station.StationGrid, null);
		if (station.PlayerGrid != null)
		{
			GridMarker.CreateMarker(station.PlayerGrid, null);
			GridMarker.CreateMarker(station.PlayerGrid, null);
		}
		Transform transformInChildren = base.transform.GetTransformInChildren("Ground");
		if (transformInChildren != null)
		{
			// The same Ground instance serves as both the visitable and the dragable item, so taps
			// and drags on the ground reach one object.
			TappableHolder tappableHolder = transformInChildren.gameObject.AddComponent<TappableHolder>();
			Ground ground = new Ground();
			tappableHolder.visitableItem = ground;
			tappableHolder.dragableItem = ground;
		}
	}

	public Transform GetRootGrid(EGridType gridType)
	{
		// Grid types other than the three listed return null, so callers must handle a missing
		// root.
		return gridType switch
		{
			EGridType.StationGrid => stationGridRoot.transform, 
			EGridType.PlayerGrid => playerGridRoot.transform, 
			EGridType.DepotGrid => depotGridRoot.transform, 
			_ => null, 
		};
	}

	private void Update()
	{
	}
}
/// <summary>
/// Serializable settings for one grid, keyed by gridType; StationView starts with an array of
/// three.
/// </summary>
[System.Serializable]
public class GridOptions
{
	public EGridType gridType;

	public int gridColCount;

	public int gridRowCount;

	public int gridColCountGUIValue;

	public int gridRowCountGUIValue;

	public int startCargoColumn;

	public int startCharacterDisabledColumn;

	public bool generateCargoPlaces;
}
