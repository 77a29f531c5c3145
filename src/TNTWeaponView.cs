/*
 * Keeps the TNT weapon's model hidden except while the weapon prepares to throw. It starts hidden,
 * appears on entering PrepareThrow, and hides again on entering Idle or Throw.
 */
using UnityEngine;

public class TNTWeaponView : WeaponView
{
    protected override void InitInternal(Weapon weapon, WeaponContext context)
    {
        gameObject.SetActive(false);
        weapon.OnPrimaryStateChanged += OnStateChanged;
    }

    private void OnStateChanged(BaseState newState, BaseState oldState)
    {
        if (newState == BaseState.Factory.PrepareThrow)
        {
            gameObject.SetActive(true);
        }
        
        if (newState == BaseState.Factory.Idle || newState == BaseState.Factory.Throw)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The model's active flag sets visibility directly, whatever the throw state is.
    /// </summary>
    protected override void OnModelSetState(bool state)
    {
        gameObject.SetActive(state);
    }
}
