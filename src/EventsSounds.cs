/*
 * Stores one inspector-set SoundDesc per game event as public fields, with no logic of its own.
 */
using UnityEngine;

/// <summary>
/// Sounds for events.
/// </summary>
public class EventsSounds : MonoBehaviour
{
	public SoundDesc fire;
	public SoundDesc ambush;
	public SoundDesc breaking;
	public SoundDesc roadSign;
	public SoundDesc roadSignBlinks;
	public SoundDesc fixPoint;
	public SoundDesc startOfEnemyAttack;
}
