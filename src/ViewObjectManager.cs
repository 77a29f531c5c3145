/*
 * Owns loose view GameObjects. Each added object is parented under one root. On each update while
 * the player's train exists, any object that lies too far from the locomotive is destroyed.
 * Candidates are collected first and removed afterwards, so the pool is not changed while it is
 * being scanned.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewObjectManager : Singleton<ViewObjectManager>
{
    private readonly float _entityDestroyDistance;

    private Carriage _locomotive;

    private readonly GameObject _viewObjectsRoot;
    private readonly List<GameObject> _pool = new List<GameObject>();
    private readonly List<GameObject> _toRemove = new List<GameObject>();

    public ViewObjectManager()
    {
        _viewObjectsRoot = new GameObject("View Objects Root");
        // The threshold is compared against squared distance: with worldLengthHor 100 it is 5000,
        // so objects beyond about 70.7 units are culled.
        _entityDestroyDistance = SpecialModifiers.Context.worldLengthHor * SpecialModifiers.Context.worldLengthHor * 0.5f;
    }

    public void Add(GameObject go)
    {
        _pool.Add(go);
		go.transform.parent = _viewObjectsRoot.transform;
	}

    public void Update(float dt)
    {
        if (Train.userTrain != null)
        {
            // The locomotive is cached on first use and not refreshed afterwards.
            if (_locomotive == null)
                _locomotive = Train.userTrain.Locomotive;

            for (int i = 0; i < _pool.Count; i++)
            {
                if (_toRemove.Contains(_pool[i]))
                    continue;

                if (IsReadyToDestroy(_pool[i]))
                    _toRemove.Add(_pool[i]);
            }

            if (_toRemove.Count > 0)
            {
                for (int i = 0; i < _toRemove.Count; i++)
                {
                    _pool.Remove(_toRemove[i]);
                    Object.Destroy(_toRemove[i]);
                }
            }

            _toRemove.Clear();
        }
    }

    private bool IsReadyToDestroy(GameObject entity)
    {
        if (_locomotive != null)
        {
            var distSqr = (_locomotive.Position - entity.transform.position).sqrMagnitude;

            if (distSqr > _entityDestroyDistance)
                return true;
        }

        return false;
    }

    protected override void DestroyInstance()
    {
        // Destroying the root also destroys every pooled object still parented beneath it.
        Object.Destroy(_viewObjectsRoot);
        base.DestroyInstance();
    }
}
