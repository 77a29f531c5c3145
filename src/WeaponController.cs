using UnityEngine;

/// <summary>
/// Binds a Weapon model to its view with no members of its own.
/// </summary>
public class WeaponController : BaseController<Weapon, WeaponView, WeaponContext>
{}
