/*
 * Recycles instances of a view prefab loaded from Resources. GetView reuses the top pooled view if
 * its object still exists and otherwise instantiates a fresh copy of the prefab. Retain
 * deactivates a view and pushes it back for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseObjectPool<TView, TModel, TContext> 
        where TView: BaseView<TModel, TContext>
        where TModel: TypedModel<TContext, TModel>
        where TContext: BaseContext
{
    protected GameObject prefab;
    private readonly Stack<TView> _pool;

    public BaseObjectPool(string prefabPath)
    {
        prefab = Resources.Load(prefabPath, typeof(GameObject)) as GameObject;
        _pool = new Stack<TView>();
    }


    public TView GetView()
    {
        if(_pool.Count > 0)
        {
            TView goodView = _pool.Pop();
            // A popped view whose GameObject was destroyed is dropped and not pushed back. Only
            // one stale entry is discarded per call, after which a new instance is created.
            if(goodView != null && goodView.gameObject != null)
            {
                goodView.gameObject.SetActive(true);
                return goodView;
            }
        }

        // A missing prefab (failed Resources.Load) makes every call that misses the pool log a
        // warning and return null.
        if(prefab != null)
        {
            var _viewGameObject = Object.Instantiate<GameObject>(prefab);
            var view = _viewGameObject.GetComponent<TView>();
            _viewGameObject.SetActive(true);
            return view;
        }
        else
        {
            Debug.LogWarning("Pool don't have prefab!");
            return null;
        }
            
    }

    public void Retain(TView view)
    {
        view.gameObject.SetActive(false);
        _pool.Push(view);
    }

    public void Free()
    {
        if (_pool.Count > 0)
        {
            _pool.Clear();
        }
    }
}
