/*
 * Focuses the grid cell holding the first tender found on the player train.
 */
using UnityEngine;

public class SetTenderCellFocus : SetCellFocusAction
{
    /// <summary>
    /// For set tender focus of player train
    /// </summary>
    protected override Cell GetCell()
    {
        Cell result = null;
        var train = Train.userTrain;
        if (train != null)
        {
            for (int i = 0; i < train.CarriagesCount; ++i)
            {
                var carriage = train.Carriages[i];
                if (carriage.Tender != null)
                {
                    // Takes the cell under the tender's first slot and stops at the first carriage
                    // with a tender.
                    result = carriage.Grid.GetCellForPos(carriage.Tender.Slots[0].Position);
                    break;
                }
            }
        }

        // Falls back to the base cell when there is no train or no tender.
        return result ?? base.GetCell();
    }
}
