/*
 * Glides movable models toward target positions. MoveTo records or replaces a target per model,
 * and Update, called once per frame with the frame time, eases each model toward its target and
 * drops the entry once it is close enough. Init must run before the other methods, since it
 * creates the shared collections.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ModelInterpolator
{
    public const float LerpSpeed = 10.0f;
    
    private static Dictionary<IMovable, Vector3> _models;
    private static List<IMovable> _removedModels;

    public static void Init()
    {
        _models = new Dictionary<IMovable, Vector3>();
        _removedModels = new List<IMovable>();
    }

    public static void Fini()
    {
        _models.Clear();
        _removedModels.Clear();
    }

    public static void MoveTo(IMovable model, Vector3 destination, bool force = false)
    {
        // A forced move sets the position at once and leaves any pending target in place.
        if (force)
        {
            model.SetPosition(destination);
        }
        else
        {
            if (_models.ContainsKey(model))
            {
                _models[model] = destination;
            }
            else
            {
                _models.Add(model, destination);
            }
        }
    }

    public static void Update(float dt)
    {
        foreach (var keyValue in _models)
        {
            var key = keyValue.Key;
            if (key != null)
            {
                // Each call covers dt*10 of the remaining gap, for example 20% at dt 0.02. Lerp
                // clamps the factor, so a dt of 0.1 or more lands exactly on the target.
                key.SetPosition(Vector3.Lerp(key.Position, keyValue.Value, dt * LerpSpeed));
                // A squared distance of 0.000001 means within 0.001 units.
                if (Vector3.SqrMagnitude(key.Position - keyValue.Value) <= 0.000001f)
                {
                    _removedModels.Add(key);
                }
            }
        }

        // Removal happens after the loop, because changing a dictionary while enumerating it
        // throws.
        if (_removedModels.Count > 0)
        {
            foreach (var removedModel in _removedModels)
            {
                _models.Remove(removedModel);
            }
            _removedModels.Clear();
        }
    }

    public static void DrawData()
    {
    }
}
