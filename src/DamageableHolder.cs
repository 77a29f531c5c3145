using UnityEngine;

/// <summary>
/// Links a damageable collider to the object that takes the damage; physics queries read it back.
/// </summary>
public class DamageableHolder : MonoBehaviour
{
	public IDamageable damageableItem;
}
