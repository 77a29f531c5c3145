using UnityEngine;

/// <summary>
/// One step of a tutorial scenario. The ActionManager initializes the steps one after another and
/// updates the current one until it reports complete; a step that is not enabled, or disables
/// itself while initializing, is skipped.
/// </summary>
public abstract class GameAction : MonoBehaviour
{
    public bool isEnabled = true;

    public abstract GameActionType Actiontype { get; }

    public abstract bool IsComplete { get; }

    public void Initialize()
    {
        InitializeInternal();
    }

    protected abstract void InitializeInternal();

    public abstract void UpdateAction(float dt);
}
