/// <summary>
/// Base for per-type add-ons to a tactical point view: InitViewWithTacticalPointView sets IsInited
/// and then runs the subclass setup, while TacticalPointView calls the update, destroy and
/// selection hooks.
/// </summary>
public abstract class TacticalPointBaseViewExtension
{
    public bool IsInited { get; protected set; }
    public abstract void UpdateView(TacticalPointView view);
    public abstract void OnDestroy(TacticalPointView view);
    public abstract void InnerInitViewWithTacticalPointView(TacticalPointView view);

    public void InitViewWithTacticalPointView(TacticalPointView view)
    {
        IsInited = true;
        InnerInitViewWithTacticalPointView(view);
    }

    public virtual void SetSelection(bool selected)
    {}
}
