/*
 * Moves characters toward grid cells. MoveTo either jumps a character at once or queues a
 * per-character target, and Update advances every queued character by dt, turns it to face its
 * horizontal motion and drops it once it arrives. Init must run before any other call because it
 * creates both collections; Fini completes pending moves, then empties them.
 */
using System.Collections.Generic;
using GOAP;
using UnityEngine;

public static class SimpleCharacterMover
{
    public static void Init()
    {
        _models = new Dictionary<Character, ITarget>();
        _removedModels = new List<Character>();
    }

    public static void Fini()
    {
        CompleteMove();
        _models.Clear();
        _removedModels.Clear();
    }

    public static void MoveTo(Character model, Cell destination, bool force = false)
    {
        CellTarget target = CellTarget.Instantiate(model, destination);

        // Forced moves advance the target by a 5000 time budget in one call and cancel any queued
        // move for the character.
        if (force)
        {
            float dt = 5000;
            model.SetPosition(target.Advance(ref dt));
            _models.Remove(model);
        }
        else
        {
            // A newer MoveTo replaces the character's pending target.
            if (_models.ContainsKey(model))
            {
                _models[model] = target;
            }
            else
            {
                _models.Add(model, target);
            }
        }
    }

    public static void Update(float dt)
    {
        foreach (var kv in _models)
        {
            if (kv.Key != null)
            {
                ITarget target = kv.Value;
                Character model = kv.Key;
                Vector3 prevPos = model.Position;
                // A positive remainder means the target was reached with time to spare; removal is
                // deferred because the dictionary cannot change while it is being enumerated.
                float remainTime = model.Move(target, dt);
                if (remainTime > 0)
                {
                    _removedModels.Add(kv.Key);
                }
                else
                {
                    // Faces along the horizontal displacement only, since y is zeroed before
                    // normalizing.
                    Vector3 newPos = model.Position - prevPos;
                    newPos.y = 0;
                    model.Direction = newPos.normalized;
                }
            }
        }

        if (_removedModels.Count > 0)
        {
            foreach (Character model in _removedModels)
            {
                _models.Remove(model);
            }
            _removedModels.Clear();
        }
    }
    public static void CompleteMove()
    {
        // One Update with dt 5000 advances every queued character in a single step and drops those
        // that report leftover time.
        Update(5000);
    }
    #region Variables
    private static List<Character> _removedModels;
    private static Dictionary<Character, ITarget> _models;
    #endregion Variables
}
