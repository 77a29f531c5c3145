/*
 * A focus action that highlights the enemy nearest to the hero within the hero's attack range. It
 * completes once the hero targets that enemy. If no enemy is found at setup, each update repeats
 * the search until one appears, and the focus follows the enemy's position from then on.
 */
using UnityEngine;

public class SelectEnemyCondition : SetFocusAction
{
    private Character _enemy;
    private Character _hero;

    /// <summary>
    /// Fixed focus radius passed to focusComponent.Set on every update.
    /// </summary>
    private float radius = 100.0f;

    public override GameActionType Actiontype
    {
        get { return GameActionType.PersonAction; }
    }

    protected override bool InitializeFocusComponent()
    {
        if(CharacterManager.instance != null)
        {
            _hero = CharacterManager.instance.HeroCharacter();
            _enemy = CharacterManager.instance.GetNearestInRange(_hero, _hero.AttackRange, false, true);
            return _enemy != null;
        }
        return false;
    }

    protected override bool CompleteActionInternal()
    {
        if (_hero != null && _enemy != null)
        {
            // Compares ids, so the condition holds only while the hero's current target is this
            // same enemy.
            return _hero.TargetId == _enemy.Id;
        }
        Debug.LogWarning("Skip " + name + " hero or enemy is null");

        return false;
    }

    protected override void UpdateInternal(float dt)
    {
        if (_enemy != null)
        {
            if (focusComponent != null)
            {                
                float scaleFactor = GetScaleFactor();
                focusComponent.Set(_enemy.Position, radius, scaleFactor);
            }
        }
        else
        {
            // Retries the lookup with the same range and flags as InitializeFocusComponent.
            _enemy = CharacterManager.instance.GetNearestInRange(_hero, _hero.AttackRange, false, true);
        }
    }
}
