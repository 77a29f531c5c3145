/// <summary>
/// A button command that is disabled, has an empty caption and does nothing.
/// </summary>
public class EmptyButtonCommand : IButtonCommand
{
    public void Execute()
    {

    }

    public string ButtonCaption
    {
        get { return string.Empty; }
    }

    public bool IsEnabled
    {
        get { return false; }
    }
}
