/*
 * Serializable tuning values for one railroad obstacle, copied by its initialization into HP,
 * mass, resistance and timing fields.
 */
using UnityEngine;

[System.Serializable]
public class RailroadObstacleContext : BaseContext
{
	/// <summary>Количество HP препятствия.</summary>
	public float HP = 1000f;

	/// <summary>Масса препятствия</summary>
	public float Mass = 30000f;

	/// <summary>Сила сопротивления</summary>
	public float ResistantForce = 4500f;

	/// <summary>
	/// A fraction of starting HP: 0.1 with 1000 HP gives a 100 HP threshold.
	/// </summary>
	[TooltipAttribute("In collision we've spent ~90% obstacle mass and destroyed it")]
	public float MinHpForExist = 0.1f;

	/// <summary>
	/// Seconds of destruction countdown per remaining HP point.
	/// </summary>
	public float HpToSeconds = 0.3f;
}
