/*
 * Handles carriage drags at the station: the start marks the carriage as dragged and locks the
 * station camera, each move places it at the hit point plus a fixed offset, and the end unlocks
 * the camera, invalidates mass and refreshes crew counts. Subclasses also get helpers for
 * finishing a visit and for confirming moves of carriages under repair.
 */
using UnityEngine;

public class BaseStationDragVisitor : BaseDragVisitor
{
	public ICallbackProvider InputProvider { get; private set; }

	public BaseStationDragVisitor()
	{
	}

	/// <summary>
	/// Must be called before CompleteVisit, which uses InputProvider without a null check.
	/// </summary>
	public void Init(ICallbackProvider inputProvider)
	{
		InputProvider = inputProvider;
	}

	public override void DragStart(StationCarriageController carriage, Vector3 position)
	{
		carriage.IsDragged = true;
		// Camera drag and zoom stay off until DragEnd or CompleteVisit turns them back on, so the
		// pointer moves the carriage rather than the view.
		DisableCameraDrag();
	}

	public override void Drag(StationCarriageController carriage, Vector3 position)
	{
		carriage.SetPosition(position + StationCarriageController.DefaultCarriageOffsetOnDrag);
	}

	public override void DragEnd(StationCarriageController carriage, Vector3 position)
	{
		EnableCameraDrag();
		carriage.Model.InvalidateMass();
		carriage.IsDragged = false;
		// The character panel's minimum button counts are refreshed from the user train's crew and
		// passenger limits only while the UI manager exists.
		if (UIManager.IsAlive)
		{
			UIManager.instance.CharacterPanel.SetMinButtonsCount(Train.userTrain.MaxCrewCount, Train.userTrain.MaxPassengersCount, true);
		}
	}

	/// <summary>
	/// Like DragEnd, but it also clears input offsets and leaves mass and the character panel
	/// untouched.
	/// </summary>
	protected void CompleteVisit(StationCarriageController carriage)
	{
		EnableCameraDrag();
		InputProvider.ResetOffsets();
		carriage.IsDragged = false;
	}

	/// <summary>
	/// Returns true when the current town's repair service holds the carriage and a warning dialog
	/// was opened; the callbacks then run later from the dialog. Returns false, invoking no
	/// callback, when there is no service or it does not hold the carriage.
	/// </summary>
	protected bool CheckMovingRepairedCarriage(StationCarriageController carriage, System.Action onSsuccess, System.Action onFail)
	{
		CarriageRepairService carriageRepairService = Station.Instance.CurrentTown.CarriageRepairService;
		if (carriageRepairService != null && carriageRepairService.IsContainEntity(carriage.Model.UID))
		{
			UIManager.instance.InfoDialog.Show(SystemClassExtension.Localize("Warning", ELCategory.UGUI), SystemClassExtension.Localize("Repair carriage moving", ELCategory.UGUI), SystemClassExtension.Localize("This carriage is currently being repaired. \n If you set this carriage in train the repair will be terminated.\n Money will not be returned", ELCategory.UGUI), SystemClassExtension.Localize("Ok", ELCategory.UGUI), SystemClassExtension.Localize("Cancel", ELCategory.UGUI), null, delegate(bool result, int value)
			{
				// onSsuccess runs only for a true result with value 1; any other answer runs
				// onFail.
				if (result && value == 1)
				{
					if (onSsuccess != null)
					{
						onSsuccess();
					}
				}
				else if (onFail != null)
				{
					onFail();
				}
			});
			return true;
		}
		return false;
	}

	protected void EnableCameraDrag()
	{
		StationCameraController.Instance.SetDragAndZoomEnabled(true);
	}

	protected void DisableCameraDrag()
	{
		StationCameraController.Instance.SetDragAndZoomEnabled(false);
	}
}
