/*
 * Fetches the way data between node ids from and to at initialization and completes once that way
 * reports IsUnlocked.
 */
using UnityEngine;

public class IsWayEnabledCondition : GameAction
{
    public int from;
    public int to;

    private WayCellData _data;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        _data = Game.wmNodeManager.WaysData.Get(from, to);

        // A missing way entry clears isEnabled instead of leaving the condition waiting.
        if (_data == null)
        {
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        get
        {
            return _data.IsUnlocked;
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
