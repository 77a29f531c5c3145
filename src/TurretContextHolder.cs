/*
 * Component holding a TurretContext through ItemHolder, with no members of its own.
 */
using UnityEngine;

public class TurretContextHolder : ItemHolder<TurretContext>
{
	#region Distanced


	#endregion
}
