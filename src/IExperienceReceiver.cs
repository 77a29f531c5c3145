/*
 * Takes experience for a given skill kind, with includeModifier defaulting to true.
 */
using UnityEngine;

public interface IExperienceReceiver
{
	void GainExperience(float value, ESkillKind skillKind, bool includeModifier = true);
}
