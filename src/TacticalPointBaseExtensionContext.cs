/// <summary>
/// Base for extension settings. Both loaders return null unless a subclass overrides them.
/// </summary>
public abstract class TacticalPointBaseExtensionContext
{
    protected TacticalPointBaseExtensionContext()
    {
    }

    public virtual TacticalPointBaseLogicExtension LoadExtension()
    {
        return null;
    }

    public virtual TacticalPointBaseViewExtension LoadView()
    {
        return null;
    }
}
