/*
 * Gives a flag mesh one of two faction materials, chosen from the town government's
 * IsPartOf("U.S.") check, and repaints whenever the town's IsNewFraction marker is raised.
 */
using UnityEngine;

public class CityHallFlag : MonoBehaviour
{
	private WorldMapTown _town;
	private SkinnedMeshRenderer _meshRenderer;

	void Awake()
	{
		_town = _town ?? Game.wmNodeManager.GetTown(Game.wmNodeManager.CurrentNodeId);

		_meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		ChangeFlag();
	}

	public void SetTown(WorldMapTown town)
	{
		_town = town;
		_town.IsNewFraction = true;

		ChangeFlag();
	}

	private void Update()
	{
		// Polls the marker every frame and clears it before repainting, so each change triggers
		// one repaint. SetTown both raises the marker and paints directly, so a newly set town is
		// painted twice.
		if (_town != null)
		{
			if (_town.IsNewFraction)
			{
				_town.IsNewFraction = false;

				ChangeFlag();
			}
		}
	}

	private void ChangeFlag()
	{		
		if (_town == null || _meshRenderer == null)
		{
			return;
		}

		SpecialModifiersGUIContext context = SpecialModifiersGUI.Context;
		_meshRenderer.material = _town.government.IsPartOf("U.S.") ? context.flagMaterialUS : context.flagMaterialConf;
	}

    private void OnDestroy()
    {
        _town = null;
    }
}
