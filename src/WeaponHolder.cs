/*
 * Component holding a WeaponContext through ItemHolder, with no members of its own.
 */
using UnityEngine;

public class WeaponHolder : ItemHolder<WeaponContext>
{
}
