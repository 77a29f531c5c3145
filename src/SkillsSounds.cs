using UnityEngine;

/// <summary>
/// Serializable so it can be nested as an inspector field. It is not a component.
/// </summary>
[System.Serializable]
public class SkillSounds
{
	public SoundDesc levelUp;
	public SoundDesc ability;
}

/// <summary>
/// Sounds for various skill when it is aplied.
/// </summary>
public class SkillsSounds : MonoBehaviour
{
	public SoundDesc fix;
	public SoundDesc extinguish;
	public SoundDesc heal;
	public SoundDesc hard;
	public SoundDesc driving;
	public SoundDesc revolver;
	public SoundDesc rifle;
	public SoundDesc turret;
	public SoundDesc tnt;
	public SoundDesc closeCombat;
}
