using UnityEngine;

/// <summary>
/// Component holding a designer-set context, assigned in the inspector and exposed read-only.
/// </summary>
public abstract class BaseHolder<TContext> : MonoBehaviour, IBaseHolder where TContext : BaseContext
{
    [SerializeField] protected TContext context;

    public TContext Context
    {
        get { return context; }
    }

    public BaseContext GetContext()
    {
        return context;
    }
}
