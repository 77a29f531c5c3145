/*
 * Focuses a rectangle over user-train carriage carrriageIndex, sized from the carriage grid. It is
 * refreshed every update to follow the carriage position plus offset. Setup succeeds only when the
 * train has more than carrriageIndex carriages.
 */
using UnityEngine;

public class SetCarriageFocus : SetFocusAction
{
    public int      carrriageIndex;
    public Vector3  offset;

    private Carriage _carriage;
    /// <summary>
    /// World size of one grid cell; it turns column and row counts into focus width and height.
    /// </summary>
    public float     cellSize = 100.0f;

    public override GameActionType Actiontype
    {
        get { return GameActionType.CarriageAction; }
    }

    protected override bool InitializeFocusComponent()
    {
        if (Train.userTrain != null && Train.userTrain.CarriagesCount > carrriageIndex)
        {
            _carriage = Train.userTrain.Carriages[carrriageIndex];
            return true;
        }
        return false;
    }

    protected override void UpdateInternal(float dt)
    {
        if (_carriage != null)
        {
            float scaleFactor = GetScaleFactor();
            // For a 4-column, 3-row grid with cellSize 100, the focus is 400 wide and 300 high.
            focusComponent.Set(_carriage.Position + offset, _carriage.Grid.ColumnCount * cellSize, _carriage.Grid.RowCount * cellSize, scaleFactor);
        }
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }
}
