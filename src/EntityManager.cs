/*
 * Keeps a singleton registry of entities keyed by their integer Id, with removal deferred to the
 * next Update. Remove flags an entity IsRemoved and queues its Id. Update then purges queued Ids
 * from the map, adds anything in _toAdd, and updates every live entity. Entities with ParentId -1
 * also get a subclass hook and an optional out-of-world check against the user train's locomotive.
 * Entities() returns a cached filtered list that is rebuilt only after Add, Remove or Clear set
 * _entitiesDirty. Entities(parentId) and the parent helpers work only on the children of one
 * parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class EntityManager<T, TManager, TContext> : Singleton<TManager>
		where T : TypedModel<TContext, T>
        where TManager : Singleton<TManager>, new()
        where TContext : BaseContext
{
    public OnEntityManagerDestroy OnEntityManagerDestroy { get; set; }
    /// <summary>
    /// Removed entities stay here, flagged IsRemoved, until the next Update purges their Ids.
    /// </summary>
    protected readonly Dictionary<int, T> _entitiesMap = new Dictionary<int, T>();
    /// <summary>
    /// Starts true so the first Entities() call builds the cache.
    /// </summary>
    protected bool _entitiesDirty = true;
    /// <summary>
    /// Ids queued by Remove. Deleting from the dictionary while Update or another loop enumerates
    /// it would throw, so the deletion waits for the start of Update.
    /// </summary>
    private readonly List<int> _toRemove = new List<int>();
    /// <summary>
    /// Entities queued here go through Add at the next Update. An Id that is already present is
    /// logged as an error and skipped.
    /// </summary>
    protected readonly List<T> _toAdd = new List<T>();
    /// <summary>
    /// Backing list for Entities(); the same instance is returned and refilled in place.
    /// </summary>
    private readonly List<T> _entities = new List<T>();
    /// <summary>
    /// Shared result list for Entities(parentId); each call overwrites the previous result.
    /// </summary>
    private readonly List<T> _entitiesTmp = new List<T>();
    protected bool showDebug = false;

    /// <summary>
    /// Holds a squared distance, compared against SqrMagnitude in IsOutOfWorld.
    /// </summary>
    private readonly float _entityDestroyDistance;

    public EntityManager()
    {
        // This virtual call runs in the base constructor, so an override can't rely on anything
        // the derived constructor body sets.
        _entityDestroyDistance = GetEntityDestroyDistance();
    }

    protected virtual float GetEntityDestroyDistance()
    {
        // The horizontal world length squared, times 0.6, gives an effective radius of about 0.775
        // × worldLengthHor. With a length of 100 the threshold is 6000, a radius of about 77.5.
        return SpecialModifiers.Context.worldLengthHor * SpecialModifiers.Context.worldLengthHor * 0.6f;
    }

    public bool EntityIsValid(int entityID)
    {
        T item = GetById(entityID);
        // False for unknown Ids and for entities removed but not yet purged.
        return item != null && !item.IsRemoved;
    }

    public virtual void Update(float dt = 0, bool checkOutOfWorld = true)
    {
        // The purge runs before the additions, so an entity removed and re-queued with the same Id
        // is added without a duplicate error.
        if (_toRemove.Count > 0)
        {
            foreach (var id in _toRemove)
            {
                _entitiesMap.Remove(id);
            }
            _toRemove.Clear();
        }

        if (_toAdd.Count > 0)
        {
            foreach (var ent in _toAdd)
            {
                Add(ent);
            }

            _toAdd.Clear();
        }

        Vector3 shift = Vector3.zero;

        foreach (KeyValuePair<int, T> pair in _entitiesMap)
        {
            T entity = pair.Value;
            // Skips entries that are null, rejected by IsValid, or removed this frame.
            if (entity == null || !IsValid(entity) || entity.IsRemoved)
            {
                continue;
            }

            entity.Update(dt);
            CustomEntityUpdate(entity, dt);

            // Only parentless entities reach the hook and the out-of-world check. Children are
            // skipped.
            if (entity.ParentId == -1 )
            {
                // A true result skips the positional shift below. The out-of-world check still
                // runs.
                bool updated = OnInvalidIdEntityUpdate(entity, dt);
                if (!updated)
                {
                    if (Vector3.SqrMagnitude(shift) > 0) // any -> player local space
                    {
                        entity.Position = (entity.Position - new Vector3(shift.x, 0, shift.z));
                    }
                }

                if (checkOutOfWorld)
                {
                    if (IsOutOfWorld(entity))
                    {
                        // The default OnOutOfWorld does nothing, so the entity stays registered
                        // unless an override removes it.
                        OnOutOfWorld(entity);
                    }
                }
            }
        }
    }

    protected virtual void CustomEntityUpdate(T entity, float dt) { }
    protected virtual void OnOutOfWorld(T entity) { }

    public virtual bool Has(T entity)
    {
        // Matches by Id only, and counts removed entries that are not yet purged. Add after Remove
        // therefore fails until the next Update.
        return _entitiesMap.ContainsKey(entity.Id);
    }

    protected virtual bool IsValid(T entity)
    {
        return true;
    }

    protected virtual bool IsOutOfWorld(T entity)
    {
        // With no user train or locomotive, nothing is ever out of world.
        Carriage locomotive = Train.userTrain != null ? Train.userTrain.Locomotive : null;
        if (locomotive != null)
        {
            float distance = Vector3.SqrMagnitude(locomotive.Position - entity.Position);
            if (distance > _entityDestroyDistance)
            {
                return true;
            }
        }

        return false;
    }

    public int GetCountForParent(int parentId)
    {
        int count = 0;
        foreach (T entity in _entitiesMap.Values)
        {
            if (entity.ParentId == parentId && !entity.IsRemoved)
            {
                count++;
            }
        }
        return count;
    }

    public bool NoEntityForParent(int parentId)
    {
        // Unlike GetCountForParent, this counts removed-but-unpurged entities as still present.
        foreach (T entity in _entitiesMap.Values)
        {
            if (entity.ParentId == parentId)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Callers must not modify the returned list. Remove only sets the dirty flag, so iterating
    /// this list while removing stays valid until the next call here.
    /// </summary>
    public List<T> Entities()
    {
        if (_entitiesDirty)
        {
            _entitiesDirty = false;
            _entities.Clear();
            foreach (T value in _entitiesMap.Values)
            {
                if (!value.IsRemoved)
                {
                    _entities.Add(value);
                }
            }
        }
        return _entities;
    }

    public T FirstEntity()
    {
        // Which entity comes first follows the dictionary's enumeration order.
        return Entities().Count > 0 ? Entities()[0] : null;
    }

    public virtual List<T> Entities(int parentId)
    {
        _entitiesTmp.Clear();
        foreach (T entity in _entitiesMap.Values)
        {
            if (entity != null && entity.ParentId == parentId && !entity.IsRemoved)
            {
                _entitiesTmp.Add(entity);
            }
        }
        return _entitiesTmp;
    }

    protected virtual bool OnInvalidIdEntityUpdate(T entity, float dt)
    {
        return false;
    }

    protected virtual void OnAdd(T entity) { }
    protected virtual void OnRemove(T entity) { }

    /// <summary>
    /// Inserts immediately, unlike the _toAdd path. Calling this while the map is being enumerated
    /// would throw.
    /// </summary>
    public virtual bool Add(T entity)
    {
        if (Has(entity))
        {
            Debug.LogError("<color=red>EM: </color>The same entity has already been added: " + entity.Name + " [" + entity.Id + "]");
            return false;
        }
        if (showDebug) Debug.Log("<color=green>EM: </color>Entity " + entity.Name + " [" + entity.Id + "] added");
        _entitiesMap.Add(entity.Id, entity);
        _entitiesDirty = true;
        OnAdd(entity);
        return true;
    }

    /// <summary>
    /// Only flags and queues the entity; it is not checked for membership. Lookups still find it
    /// until Update purges its Id.
    /// </summary>
    public virtual void Remove(T entity)
    {
        if (entity.Id == -1)
        {
            if (showDebug) Debug.LogError("<color=red>EM: </color>Entity " + entity.Name + " removal failed due to an invalid Id -1");
            return;
        }
        if (showDebug) Debug.Log("<color=blue>EM: </color>Entity " + entity.Name + " [" + entity.Id + "] removed");
        entity.IsRemoved = true;
        _toRemove.Add(entity.Id);
        _entitiesDirty = true;
        OnRemove(entity);
    }

    public virtual void Clear()
    {
        // Remove only flags the cache as dirty, so this loop over the cached list stays valid.
        foreach (T entity in Entities())
        {
            Remove(entity);
        }
        // The map empties now while _toRemove keeps the Ids, so the next purge finds nothing to
        // delete. _toAdd is not cleared, so queued entities still arrive.
        _entitiesMap.Clear();
        _entitiesTmp.Clear();
        _entitiesDirty = true;
    }

    public List<T> RemoveForParent(int parentId)
    {
        // The returned list is the shared _entitiesTmp, so the next Entities(parentId) call
        // overwrites it.
        List<T> entities = Entities(parentId);
        foreach (T entity in entities)
        {
            Remove(entity);
        }
        return entities;
    }

    public T GetById(int id)
    {
        return _entitiesMap.ContainsKey(id) ? _entitiesMap[id] : null;
    }

    /// <summary>
    /// Returns null for a missing grid or a negative Id. It also overwrites the shared result list
    /// of Entities(parentId).
    /// </summary>
    public T GetNearestInCarriage(Grid grid, Vector3 position, bool excludeCurrentCell = false)
    {
        if (grid == null || grid.Id <= -1)
        {
            return null;
        }

        List<T> entities = Entities(grid.Id);
        if (entities.Count > 0)
        {
            T nearest = null;
            float minDist = float.MaxValue;
            for (int i = 0; i < entities.Count; i++)
            {
                T entity = entities[i];
                var entPos = entity.Position;
                // Every candidate is checked against the current cell, so null is returned when
                // all are excluded.
                if (excludeCurrentCell && grid.GetCellForPos(entPos, false) == grid.GetCellForPos(position, false)) continue;
                float curDist = Vector3.SqrMagnitude(entPos - position);
                // With <=, a later entity at an equal distance replaces the earlier one.
                if (nearest == null || curDist <= minDist)
                {
                    nearest = entity;
                    minDist = curDist;
                }
            }
            return nearest;
        }

        return null;
    }

    public void AdjustPosition(int parentId, Vector3 offset)
    {
        foreach (KeyValuePair<int, T> pair in _entitiesMap)
        {
            T entity = pair.Value;
            if (entity != null)
            {
                if (entity.ParentId == parentId && !entity.IsRemoved)
                {
                    // Moves every live child of the parent by the same offset; removed entries are
                    // left as they are.
                    entity.Position += offset;
                }
            }
        }
    }

    /// <summary>
    /// Rotates each child's position about parentPos and turns its direction. For example, a 90°
    /// turn about Y moves a child at parentPos+(1,0,0) to parentPos+(0,0,-1).
    /// </summary>
    public void AdjustRotation(int parentId, Vector3 parentPos, Quaternion rotation)
    {
        foreach (KeyValuePair<int, T> pair in _entitiesMap)
        {
            T entity = pair.Value;
            if (entity != null)
            {
                if (entity.ParentId == parentId && !entity.IsRemoved)
                {
                    Vector3 dir = entity.Position - parentPos;
                    entity.Position = rotation * dir + parentPos;
                    entity.Direction = rotation * entity.Direction;
                }
            }
        }
    }

    /// <summary>
    /// Turns directions only; positions are unchanged.
    /// </summary>
    public void AdjustOnlyRotation(int parentId, Vector3 parentPos, Quaternion rotation)
    {
        List<T> entities = Entities(parentId);
        foreach (T entity in entities)
        {
            entity.Direction = rotation * entity.Direction;
        }
    }

    protected override void DestroyInstance()
    {
        // Only entities not flagged removed get their view controller destroyed.
        List<T> entities = Entities();
        if (entities.Count > 0 && showDebug)
        {
            Debug.LogWarning("<color=red>EM: </color>" + entities.Count + " entities left in the moment of DestroyInstance()");
        }
        foreach (T entity in entities)
        {
            entity.DestroyViewController();
        }

        if (OnEntityManagerDestroy != null)
        {
            OnEntityManagerDestroy();
        }

        // The event fires before the base teardown.
        base.DestroyInstance();
    }
}
