/*
 * Builds game objects in a model, view and controller pattern, with one shared factory instance
 * per concrete subclass. A model comes from a context, either given directly or read from a
 * prefab's holder component loaded by uri. CreateViewController instantiates the view prefab
 * picked by index from the model's view uris and places it under a new controller object. It then
 * initialises the view with a context, either passed in or loaded from the model's context uri,
 * and finally builds the controller. The Create and Load methods wrap this sequence for different
 * starting points.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

public abstract partial class BaseFactory<TModel, TView, TController, TContext, TContextHolder, TSelf>
    where TModel : TypedModel<TContext, TModel>
    where TView : BaseView<TModel, TContext>
    where TController : BaseController<TModel, TView, TContext>, new()
    where TContext : BaseContext
    where TContextHolder : BaseHolder<TContext>
    where TSelf : BaseFactory<TModel, TView, TController, TContext, TContextHolder, TSelf>,
        new()
{    
    /// <summary>
    /// Every model-producing path, whether from a uri, a prefab or a holder, ends up here through
    /// CreateModel(context).
    /// </summary>
    protected abstract TModel InternalCreateModel(TContext context);

    /// <summary>
    /// Item factories build their models from a context and the item's saved data; other models
    /// have no item data.
    /// </summary>
    protected virtual TModel InternalCreateModel(TContext context, ItemSaveData saveData)
    {
        // Factories that do not override this overload reject save-data creation at runtime.
        throw new NotSupportedException(typeof(TModel) + " is not created from item save data");
    }
    
    private static TSelf _instance;
    public static TSelf Instance
    {
        get
        {
            // The instance is created on first access. Each closed generic type has its own static
            // field, so each concrete TSelf keeps a separate instance.
            if (_instance == null)
            {
                _instance = new TSelf();
            }

            return _instance;
        }
    }

    public TModel CreateModel(TContext context)
    {
        TModel model = InternalCreateModel(context);

        return model;
    }

    public TModel CreateModel(TContext context, ItemSaveData saveData)
    {
        TModel model = InternalCreateModel(context, saveData);

        return model;
    }

    public virtual TController CreateController(TModel model, TView view, GameObject obj)
    {
        var controller = new TController();
        controller.InitWithModel(model, view, obj);
        return controller;
    }

    public virtual TModel CreateModelFromPrefab(GameObject prefab)
    {
        if (prefab != null)
        {
            var context = prefab.GetComponent<TContextHolder>().Context;
            var model = CreateModel(context);

            return model;
        }

        return null;
    }

    public virtual TModel CreateMVCFromHolder(TContextHolder holder)
    {
        var model = CreateModel(holder.Context);
        TController typedController;
        TView typedView;

        // When the model is null, view creation is skipped. The view and controller are not
        // returned, but their game objects remain in the scene.
        if (model != null && CreateViewController(model, out typedView, out typedController))
        {
            return model;
        }

        return null;
    }

    public virtual TModel CreateModelFromUri(string uri)
    {
        GameObject prefab = Preloader.LoadGameObject(uri, false);
        var model = CreateModelFromPrefab(prefab);

        return model;
    }

    public virtual TModel CreateMVCFromUri(string uri, bool viewEnabled=true)
    {
        TModel model = CreateModelFromUri(uri);
        TController typedController;
        TView typedView;

        if (model != null && CreateViewController(model, out typedView, out typedController, viewEnabled))
        {
            // viewEnabled only sets the controller object's active state. The view itself is
            // always enabled here.
            typedView.SetEnabled(true);
            return model;
        }

        return null;
    }

    public virtual bool CreateVCFromModel(TModel model, int index = 0, TContext context = null)
    {
        TController typedController;
        TView typedView;

        // The controller object starts inactive because viewEnabled is false, while the view is
        // still enabled.
        if (CreateViewController(model, out typedView, out typedController, false, index, context))
        {
            typedView.SetEnabled(true);
            return true;
        }

        return false;
    }

    public virtual GameObject LoadViewModel(string[] resourceUris, int index)
    {
        GameObject instance = null;
        int i = 0;

        // Every non-empty uri is loaded, but only the one at index is instantiated. For example,
        // with ["a", "", "c"] and index 2, "a" and "c" are loaded and only "c" is cloned. An index
        // outside the array returns null.
        for (int iLen = resourceUris.Length; i < iLen; i++)
        {
            var uri = resourceUris[i];
            if (!string.IsNullOrEmpty(uri))
            {
                var res = Preloader.LoadGameObject(uri, false);
                if (res != null && i == index)
                {
                    instance = GameObject.Instantiate(res);
                }
            }
        }
        return instance;
    }

    protected GameObject LoadViewModel_v2(string[] resourceUris, int index)
    {
        // An index outside the array throws here instead of returning null.
        string uri = resourceUris[index];
                if (!string.IsNullOrEmpty(uri))
                {
                    var res = Preloader.LoadGameObject(uri, false);
                    if (res != null)
                    {
                        return GameObject.Instantiate(res);
                    }
                    else if (!Game.IsUnitTestRunning)
                    {
                        // Missing resources are logged in red, except while unit tests run.
                        Debug.Log("<color=red> Can't load resource " + uri +" / " + typeof(TModel) + "</color>");
                    }
                }
        return null;
    }

    public virtual bool CreateViewController(TModel model, out TView view, out TController controller,
        bool viewEnabled = true,
        int index = 0,
    TContext creationContext = null)
    {
        GameObject viewInstance = LoadViewModel(model.ViewUris, index);
        if (viewInstance != null)
        {
            // Without a model name, the type and the clone's name are joined, for example
            // "MyModel_Door(Clone)", because Instantiate appends "(Clone)".
            string controllerName = model.Name ?? (typeof(TModel) + "_" + viewInstance.name);
            var controllerInstance = new GameObject(controllerName);
            // The view is parented before activation, so SetActive on the controller object also
            // shows or hides the view.
            viewInstance.transform.parent = controllerInstance.transform;
            controllerInstance.SetActive(viewEnabled);
            
            view = viewInstance.GetComponent<TView>();
            if (view == null)
            {
                // A view prefab without the component gets one added, so view is never null past
                // this point.
                view = viewInstance.AddComponent<TView>();
            }

            // A supplied context takes priority. Otherwise the context is loaded from the uri, and
            // it is null if the uri is empty or the prefab lacks a holder.
            TContext context = creationContext ?? GetContextFromUri(model.ContextUri);
            view.InitView(model, context);
            
            view.Index = index;
            controller = CreateController(model, view, controllerInstance);

            return true;
        }
        // Out parameters must be assigned before returning false.
        view = null;
        controller = null;

        return false;
    }

    public virtual bool CreateViewController(TModel model, out TView view, out TController controller,
        GameObject go, int index = 0,
        TContext creationContext = null)
    {
        // The controller is assigned before the early return, because out parameters must be set
        // on every path.
        controller = null;
        
        // The object is activated before the view lookup and stays active even when false is
        // returned.
        go.SetActive(true);
        
        view = go.GetComponent<TView>();
        if (view == null)
            return false;
        
        TContext context = creationContext ?? GetContextFromUri(model.ContextUri);
        view.InitView(model, context);
        
        view.Index = index;
        controller = CreateController(model, view, go);

        return true;
    }

    public virtual TContext GetContextFromPrefab(GameObject prefab)
    {
        if (prefab != null)
        {
            var holder = prefab.GetComponent<TContextHolder>();
            if (holder != null)
            {
                return holder.Context;
            }
        }        

        return null;
    }

    public virtual TContext GetContextFromUri(string uri)
    {
        GameObject contexPrefab = null;
        // An empty or null uri returns null without calling the preloader.
        if (string.IsNullOrEmpty(uri) )
        {
            return null;
        }
        else
        {
            contexPrefab = Preloader.LoadGameObject(uri, false);
        }

        var context = GetContextFromPrefab(contexPrefab);

        return context;
    }
}
