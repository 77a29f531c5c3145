/*
 * Focuses a circle of radius on cell Grid[col, row] of user-train carriage carriageIndex. The cell
 * is resolved once during focus setup, which fails when no cell is found. Each update re-applies
 * the cell's position, and CompleteActionInternal reports completion at once.
 */
using UnityEngine;

public class SetCellFocusAction : SetFocusAction
{
    public int carriageIndex;
    public int col;
    public int row;
    public float radius = 150.0f;

    /// <summary>
    /// Protected so that subclasses can measure distances against the focused cell.
    /// </summary>
    protected Cell _cell;
    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override bool InitializeFocusComponent()
    {
        _cell = GetCell();
        if (_cell != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Virtual so that subclasses can choose another cell. It returns null when the train is
    /// missing, the index is not below CarriagesCount, or the carriage is null.
    /// </summary>
    protected virtual Cell GetCell()
    {
        Cell cell = null; 
        if (Train.userTrain != null && Train.userTrain.CarriagesCount > carriageIndex)
        {
            Carriage carriage = Train.userTrain.GetCarriage(carriageIndex);
            if (carriage != null)
            {
                cell = carriage.Grid[col, row];
            }
        }
        return cell;
    }

    protected override void UpdateInternal(float dt)
    {
        float scaleFactor = GetScaleFactor();

        // Logs and skips the focus when setup found no cell.
        if (_cell == null)
        {
            Debug.LogError("SetCellFocus::UpdateInternal-> Cell is null");
            return;
        }
        focusComponent.Set(_cell.Position, radius, scaleFactor);
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }
}
