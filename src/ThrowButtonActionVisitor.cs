/// <summary>
/// Throw targeting mode: entering prepares the throw hover visitor with the actor and the throwable
/// set by the provider. Reset clears the actor's prepared throw before the base reset.
/// </summary>
public class ThrowButtonActionVisitor : BaseButtonActionVisitor
{
	public IThrowable Throwable { get; set; }
	
	public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.ThrowHoverVisitor; } }

	public override void OnEnter()
	{
		HoverVisitorHolder.ThrowHoverVisitor.Prepare(Actor, Throwable);
		HoverVisitorHolder.ThrowHoverVisitor.OnEnter();
	}

	public override void OnExit()
	{
		HoverVisitorHolder.ThrowHoverVisitor.OnExit();
	}

	protected override void Reset()
	{
		Actor.Model.PrepareThrow(null);
		base.Reset();
	}
}
