/*
 * Base for models built from a context: it holds identity, a parent link, view and context URIs,
 * two state slots with change callbacks, lifecycle callbacks and a transform. Subclasses set up
 * through InitWithContextMain, which copies the URIs, runs their InitWithContext and then records
 * a debug string with LifetimeManager. PrepareDestroy runs OnPrepareDestroy; Destroy fires
 * OnDestroy and clears ids and callbacks, while DestroyViewController clears callbacks but keeps
 * the ids.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class TypedModel<TContext, TModel> : ICoursable
    where TContext : BaseContext
{
    /// <summary>
    /// Static fields are per closed generic type, so each TContext/TModel pair has its own counter.
    /// </summary>
    private static int _nextId;

    /// <summary>
    /// Post-increment: each read returns the current value and advances it, so two reads use up two
    /// ids.
    /// </summary>
    protected static int NextId { get { return _nextId++; } }

    #region Public data

    public int ParentId { get; set; }

    public string Name { get; protected internal set; }

    public string[] ViewUris { get; protected set; }

    public string ContextUri { get; protected set; }
    
    public int Id { get; protected set; }

    public bool IsRemoved { get; set; }

    public OnStateChanged OnPrimaryStateChanged
    {
        get
        {
            return _primaryStateHolder.OnStateChanged;
        }
        set
        {
            _primaryStateHolder.OnStateChanged = value;
        }
    }

    public OnStateChanged OnSecondaryStateChanged
    {
        get
        {
            return _secondaryStateHolder.OnStateChanged;
        }
        set
        {
            _secondaryStateHolder.OnStateChanged = value;
        }
    }

    public OnStateChanged OnPrimaryStateChangedDistinct
    {
        get
        {
            return _primaryStateHolder.OnStateChangedDistinct;
        }
        set
        {
            _primaryStateHolder.OnStateChangedDistinct = value;
        }
    }

    public BaseState PrimaryState
    {
        get
        {
            return _primaryStateHolder.State;
        }
        set
        {
            _primaryStateHolder.State = value;
        }
    }

    public BaseState SecondaryState
    {
        get
        {
            return _secondaryStateHolder.State;
        }
        set
        {
            _secondaryStateHolder.State = value;
        }
    }

    public Action<float, bool> OnHpChanged { get; set; }

    public Action OnDestroy { get; set; }

    public Action OnPrepareDestroy { get; set; }

    public virtual Vector3 Direction { get; set; }
	
    public virtual Vector3 Position { get; set; }

    #endregion

    #region Public methods

    /// <summary>
    /// Resets this generic type's counter, so the next NextId read returns initialId.
    /// </summary>
    public static void InitId(int initialId = 0)
    {
        _nextId = initialId;
    }

    public virtual void SetPosition(Vector3 position)
    {
        Position = position;
    }

    public virtual void SetDirection(Vector3 direction)
    {
        Direction = direction;
    }

    #endregion

    #region Protected methods
    
    protected TModel InitWithContextMain(TContext context)
    {
        ViewUris = context.viewUri;
        ContextUri = context.holderUri;

        TModel result = InitWithContext(context);
        // Runs after InitWithContext so that DebugString sees values the subclass set, such as
        // Name.
        LifetimeManager.SetValue(this, DebugString());

        return result;
    }

    protected abstract TModel InitWithContext(TContext context);

    public virtual void Destroy()
    {
        if (OnDestroy != null)
        {
            // Fired once and then cleared, so a later Destroy or DestroyViewController won't call
            // it again.
            OnDestroy();
            OnDestroy = null;
        }

        // -1 marks the model as detached and without an id.
        ParentId = -1;
        Id = -1;

        OnPrimaryStateChanged = null;
        OnSecondaryStateChanged = null;
        OnPrimaryStateChangedDistinct = null;

        OnHpChanged = null;
    }

    public virtual void PrepareDestroy()
    {
        
        if (OnPrepareDestroy != null)
        {
            OnPrepareDestroy();
            OnPrepareDestroy = null;

        }
    }

    public virtual void DestroyViewController()
    {
        if (OnDestroy != null)
        {
            OnDestroy();
            OnDestroy = null;
        }
        
        OnPrimaryStateChanged = null;
        OnSecondaryStateChanged = null;
        OnPrimaryStateChangedDistinct = null;

        OnHpChanged = null;
    }

    public virtual void Update(float dt)
    {
    }

    #endregion

    #region Private data

    /// <summary>
    /// These readonly holders back the state and callback properties, so assigning null to a
    /// callback property clears it inside the holder.
    /// </summary>
    private readonly StateHolder _primaryStateHolder = new StateHolder();
    private readonly StateHolder _secondaryStateHolder = new StateHolder();

    #endregion

    protected virtual string DebugString()
    {
        return Name;
    }
}
