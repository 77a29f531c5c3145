/*
 * A stack-based pool of components cloned from a template. Prepare sets the template and pre-fills
 * the pool with count instances, each passed through Retain. Get pops a pooled object or
 * instantiates a new one, and calls OnGet either way. Retain calls OnRetain, moves the object
 * under the UI cache while UIManager is alive, and pushes it back. The three subclasses only fix
 * the component type.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ObjectPool<T> where T : Component, IPoolable
{
    private readonly Stack<T> _pool = new Stack<T>();
    private GameObject _template;

    public T Get()
    {
        T obj = null;
        if (_pool.Count > 0)
        {
            obj = _pool.Pop();
            // A popped entry whose object is already destroyed is dropped and replaced with a
            // fresh instance.
            if (obj != null && obj.gameObject != null)
                obj.OnGet();
        }

        if (obj == null || obj.gameObject == null)
        {
            GameObject go = UnityEngine.Object.Instantiate(_template);
            obj = go.GetComponent<T>();
            obj.OnGet();
        }

        return obj;
    }

    public void Retain(T obj)
    {
        obj.OnRetain();

        // When UIManager is gone, the object keeps its current parent but is still pooled.
        if (UIManager.IsAlive)
            obj.transform.SetParent(UIManager.instance.CachedPool, false);

        _pool.Push(obj);
    }

    public void Prepare(GameObject template, int count = 5)
    {
        _template = template;
        if (_template != null)
            for (int i = 0; i < count; i++)
            {
                GameObject go = UnityEngine.Object.Instantiate(_template);
                T obj = go.GetComponent<T>();
                Retain(obj);
            }
    }

    public void Clear()
    {
        T go = _pool.Count > 0 ? _pool.Pop() : null;
        // Pops and destroys pooled objects; the loop ends when the stack is empty or the popped
        // entry is already destroyed.
        while (go != null && go.gameObject != null)
        {
            UnityEngine.Object.Destroy(go.gameObject);
            go = _pool.Count > 0 ? _pool.Pop() : null;
        }
    }
}

public class BaseInfoItemPool : ObjectPool<ItemInfoBaseComponent>
{
}

public class SkillItemPool : ObjectPool<TeammateSkillItem>
{
}

public class AbilityItemPool : ObjectPool<TeammateAbilityItem>
{
}
