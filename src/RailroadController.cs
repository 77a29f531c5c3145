using UnityEngine;

/// <summary>
/// Binds a Railroad model to its view. It is visitable, but Accept ignores every visitor.
/// </summary>
public class RailroadController : BaseController<Railroad, RailroadView, RailroadContext>, IVisitable
{
    public RailroadController()
    {
    }

    public void Accept( IVisitor visitor, Vector3 hitPoint )
    {
    }
}
