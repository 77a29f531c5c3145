/*
 * Damages a player-train carriage at a given cell, then keeps a fix point listed for that
 * carriage, and completes at once.
 */
using UnityEngine;

public class SpawnFixPointAction : GameAction
{
    public int carriageIndex;
    public int cell;
    public int row;

    private FixPoint _fix;

    protected override void InitializeInternal()
    {
        if (_fix != null)
        {
            // Re-initialization removes the fix point kept from the last run.
            _fix.Destroy();
            _fix = null;
        }

        if (Train.userTrain != null && Train.userTrain.CarriagesCount > carriageIndex)
        {
            var carriage = Train.userTrain.GetCarriage(carriageIndex);
            if (carriage != null)
            {
                // Health is reset first so the hit starts from full: with BaseHp 1000 the 0.3
                // factor deals 300.
                carriage.Hp = carriage.BaseHp;
                carriage.AcceptDamage(0.3f * carriage.BaseHp, false, carriage.Grid[cell, row].Position, null);
                // Keeps only the first fix point the manager lists for this carriage's Id.
                var fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
                foreach (var fixPoint in fixPoints)
                {
                    _fix = fixPoint;
                    break;
                }
            }
        }
        // No fix point found means the step disables itself.
        if (_fix == null)
        {
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        get
        {
            return true;
        }
    }

    public override void UpdateAction(float dt)
    {
    }

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.Common;
        }
    }
}
