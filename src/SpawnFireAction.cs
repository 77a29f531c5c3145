/*
 * Spawns a small fire on a given grid cell of a player-train carriage and completes at once.
 */
using UnityEngine;

public class SpawnFireAction : GameAction
{
    public int carriageIndex;
    public int cell;
    public int row;

    private Fire _fire;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.Common;
        }
    }

    protected override void InitializeInternal()
    {
        // On re-initialization the previous fire is dealt damage equal to its BaseHp before a new
        // one spawns.
        if (_fire != null)
        {
            _fire.AcceptDamage(_fire.BaseHp, null);
            _fire = null;
        }

        // The count check keeps carriageIndex in range; index 2 needs at least 3 carriages.
        if (Train.userTrain != null && Train.userTrain.CarriagesCount > carriageIndex)
        {
            var carriage = Train.userTrain.GetCarriage(carriageIndex);
            if (carriage != null)
            {
                _fire = carriage.SpawnFire(carriage.Grid[cell, row].Position, FireType.Small);
            }
        }
        // When no fire was spawned the step disables itself.
        if (_fire == null)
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
}
