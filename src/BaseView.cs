using UnityEngine;

using System;

/// <summary>
/// Binds a scene object to a model; the model's destroy event and Unity's own destruction both end
/// in Destroy.
/// </summary>
public abstract class BaseView<TModel, TContext> : MonoBehaviour
	where TModel : TypedModel<TContext, TModel>
	where TContext : BaseContext
{
	private TModel _model;

	// Set until InitView: a view component removed before it was bound to a model has nothing
	// to tear down.
	protected bool _isDestroyed = true;

	public virtual void InitView(TModel model, TContext context)
	{
		_model = model;
		_isDestroyed = false;
		_model.OnDestroy += Destroy;
		_model.OnPrepareDestroy += OnPrepareDestroy;
		// Registers this view with the lifetime tracker under an empty tag.
		LifetimeManager.SetValue(this, string.Empty);
	}

	public int Index { get; set; }

	public TModel Model
	{
		get { return _model; }
	}

	public virtual void SetEnabled(bool enable)
	{
		transform.parent.position = _model.Position;
		transform.parent.gameObject.SetActive(enable);
	}

	public void OnDestroy()
	{
		if (!_isDestroyed)
		{
			// Destroy sets the flag itself, so Unity-driven teardown also runs the UI cleanup.
			Destroy();
		}
	}

	public virtual void Destroy()
	{
		// Runs on every call, even repeated ones, so overrides must tolerate being called more
		// than once.
		OnDestroyView();

		// Destroy may be called manually or by unity (OnDestroy)
		// We should be sure that some icons are removed in all cases
		if (!_isDestroyed)
		{
			_isDestroyed = true;
			OnDestroyUIInternal();
			// it is not for all objects (e.g. player loco 1d, 
			// because it is a gameObject component of the station itself)
			if (gameObject != null)
			{
				var parent = gameObject.transform.parent;
				// The parent is destroyed too, since views are placed under a holder object;
				// SetEnabled also moves that parent.
				Destroy(gameObject);
				if (parent != null)
				{
					Destroy(parent.gameObject);
				}
			}
		}
	}

	protected virtual void OnDestroyView()
	{
	}

	public void PrepareToDestroy()
	{
		// Detaches from the model so its later destruction no longer removes this view.
		Model.OnDestroy -= Destroy;
		Model.OnPrepareDestroy -= OnPrepareDestroy;
	}

	private void OnPrepareDestroy()
	{
		OnPrepareDestroyInternal();
	}

	protected virtual void OnDestroyUIInternal()
	{
	}

	protected virtual void OnPrepareDestroyInternal()
	{
	}

	public void SetComponentState<T>(bool state) where T : Component
	{
		var components = GetComponentsInChildren<T>(true);
		for (int i = 0; i < components.Length; i++)
		{
			components[i].gameObject.SetActive(state);
		}
	}

	public void DestroyColliders<T>() where T : Component
	{
		if (transform != null)
		{
			var colliders = GetComponentsInChildren<T>();
			for (int i = 0; i < colliders.Length; i++)
			{
				// DestroyImmediate removes the components this frame rather than at frame end.
				UnityEngine.Object.DestroyImmediate(colliders[i]);
			}
		}
	}

	public Transform GetBone(string inBoneName)
	{
		Transform bone = transform.GetTransformInChildren(inBoneName);
		return bone;
	}
}
