/*
 * Recycles instances of each concrete T through a static pool, and every closed generic type keeps
 * its own pool. Allocate pops the most recently released object, or constructs a new one, and
 * stamps it with the next id. Release pushes the object back and doubles the array when it is
 * full. Each construction hands the object to LifetimeManager. The first construction while the
 * pool is null also creates the pool and registers a Destroyer with SmartObjectsManager.
 * DestroyAll calls Destroy on every registered entry, which nulls the pool and count, and then
 * empties the list, so the next construction starts over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SmartObject<T> where T : SmartObject<T>, new() {
    private const int PoolSize = 16;
    private static SmartObject<T>[] _pool;
    private static int _objCount;
    private static int globalId;
    private static Destroyer _destroyer = new Destroyer();

    private int SmartObjectId { get; set; }

    protected SmartObject(){
        LifetimeManager.SetValue(this, "");
        if (_pool == null) {
            _pool = new SmartObject<T>[PoolSize];
            if (_destroyer == null) {
                _destroyer = new Destroyer();
            }
            SmartObjectsManager.Add(_destroyer);
        }
    }

    protected static T Allocate() {
        T newDataObject;
        if (_objCount == 0) {
            newDataObject = new T();
        } else {
            newDataObject = (T)_pool[--_objCount];
        }

        if (newDataObject != null) {
            // Ids count up from 1 for each T until ResetGlobalId sets the counter back to 0.
            newDataObject.SmartObjectId = ++globalId;
        }

        return newDataObject;
    }

    public static void ResetGlobalId() {
        globalId = 0;
    }

    public virtual void Release() {
        if (_objCount >= _pool.Length) {
            Debug.Log("<color=red>Extending pool: " + _objCount + " / " + _pool.Length + "</color>");
            // With the default size, the seventeenth pooled object grows the array from 16 to 32
            // slots.
            var newPool = new SmartObject<T>[_pool.Length * 2];
            Array.Copy(_pool, newPool, _pool.Length);
            _pool = newPool;
        }
        for (var i = 0; i < _objCount; i++) {
            if (_pool[i] == this) {
                Debug.LogError("<color=red> Trying to release more then once: </color>" + typeof(T));
            }
        }

        _pool[_objCount++] = this;
    }

    private class Destroyer : IDestroyable {
        public void Destroy() {
            _pool = null;
            _objCount = 0;
        }
    }
}

public static class SmartObjectsManager {
    private static readonly List<IDestroyable> Pools = new List<IDestroyable>();

    public static void Add(IDestroyable pool) {
        Pools.Add(pool);
    }

    public static void DestroyAll() {
        Debug.Log("SmartObjectsManager: cleaned " + Pools.Count);

        var poolCount = Pools.Count;
        for (var i = 0; i < poolCount; ++i) {
            Pools[i].Destroy();
        }

        Pools.Clear();
    }
}
