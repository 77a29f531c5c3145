/*
 * Holds one SoundDesc per in-level user action as public fields set in the inspector, including
 * three separate hammer hit variants; it has no behaviour of its own.
 */
using UnityEngine;

/// <summary>
/// Determines sounds for in-level user actions.
/// </summary>
public class ActionsSounds : MonoBehaviour
{
	public SoundDesc selected;

	public SoundDesc hammerHit1;
	public SoundDesc hammerHit2;
	public SoundDesc hammerHit3;

	public SoundDesc extinguish;
	public SoundDesc heal;
	public SoundDesc detach;
	public SoundDesc removeObstacle;

	public SoundDesc death;
	public SoundDesc loadToFirebox;
	public SoundDesc collectCoal;
}
