/// <summary>
/// Waits for a minigame with the given id to exist. The lookup runs at initialization and again on
/// every update, and the condition completes once that lookup returns non-null.
/// </summary>
public class MiniGameCondition : GameAction
{
    public int minigameId;

    private MiniGame _minigame;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        _minigame = MiniGameManager.instance.GetById(minigameId);
    }

    public override bool IsComplete
    {
        get
        {
            return _minigame != null;
        }
    }

    public override void UpdateAction(float dt)
    {
        _minigame = MiniGameManager.instance.GetById(minigameId);
    }
}
