using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a tutorial scenario: the GameActions on this object and its children, in hierarchy order.
/// Each enabled action is initialized and then updated every frame until it is complete. Real
/// time is used, so a scenario goes on while the game is paused.
/// </summary>
public class ActionManager : MonoBehaviour
{
    public bool startOnLoad;

    private List<GameAction> _actions;
    private int _currentIndex = -1;
    private GameAction _currentAction;

    private void Start()
    {
        if (startOnLoad)
        {
            Run();
        }
    }

    public void Run()
    {
        _actions = new List<GameAction>(GetComponentsInChildren<GameAction>());
        _currentIndex = -1;
        NextAction();
    }

    /// <summary>
    /// Drops the running action; the scenario does not go on.
    /// </summary>
    public void StopCurrentAction()
    {
        _currentAction = null;
        _actions = null;
    }

    private void NextAction()
    {
        _currentAction = null;
        while (_actions != null && ++_currentIndex < _actions.Count)
        {
            GameAction action = _actions[_currentIndex];
            if (action == null || !action.isEnabled)
            {
                continue;
            }

            action.Initialize();
            // An action that disables itself while initializing is skipped.
            if (action.isEnabled)
            {
                _currentAction = action;
                return;
            }
        }
    }

    private void Update()
    {
        if (_currentAction == null)
        {
            return;
        }

        if (!_currentAction.isEnabled)
        {
            NextAction();
            return;
        }

        _currentAction.UpdateAction(Game.RealDeltaTime);

        if (_currentAction != null && (!_currentAction.isEnabled || _currentAction.IsComplete))
        {
            NextAction();
        }
    }
}
