/*
 * Base for controllers that bind a model to its view: InitWithModel stores both and subscribes to
 * the model's destroy and prepare-destroy events. Destroy detaches those handlers, and the prepare
 * step removes the view's colliders when a view exists.
 */
using UnityEngine;

public abstract class BaseController <TModel, TView, TContext>
	where TModel : TypedModel<TContext, TModel>
	where TView : BaseView<TModel, TContext>
	where TContext : BaseContext
{
	public BaseController()
	{
		LifetimeManager.SetValue(this, string.Empty);
	}

    public TView View
    {
        get;
        protected set;
    }

    public TModel Model
    {
        get;
        protected set;
    }

    public virtual void InitWithModel(TModel model, TView view, GameObject go)
    {
        Model = model;
        View = view;

        model.OnDestroy += Destroy;
        model.OnPrepareDestroy += OnPrepareDestroyController;
    }

    /// <summary>
    /// Процедура очистки ссылок связанных с контроллером,
    /// происходит непосредственно перед удалением контроллера.
    /// </summary>
    protected virtual void OnDestroyController()
    {
        // Removes the two handlers added in InitWithModel, so the model stops calling this
        // controller; an override must call the base to keep this.
        Model.OnDestroy -= Destroy;
        Model.OnPrepareDestroy -= OnPrepareDestroyController;
    }

	public void Destroy()
	{
		OnDestroyController();
	}

    /// <summary>
    /// Действия, выполняемые перед удалением контроллера.
    /// </summary>
    protected virtual void OnPrepareDestroyController()
    {
        if (View != null)
        {
            View.DestroyColliders<Collider>();
        }
    }
}
