/*
 * Hooks called with a character's morale values when a morale logic is activated or deactivated.
 */
using UnityEngine;

public interface IMoraleLogic
{
	void OnMoraleLogicActivated		(CharacterMoraleValues morale, Character character);
	void OnMoraleLogicDeactivated	(CharacterMoraleValues morale, Character character);
}
