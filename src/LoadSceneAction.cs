/// <summary>
/// Clears isEnabled when sceneName is null or empty; otherwise initialization takes no further
/// step. IsComplete always returns false, so completion never comes from this action itself.
/// </summary>
public class LoadSceneAction : GameAction
{
    public string sceneName;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            isEnabled = false;
        }
        else
        {
        }
    }

    public override bool IsComplete
    {
        get
        {
            return false;
        }
    }

    public override void UpdateAction(float dt)
    {
        
    }
}
