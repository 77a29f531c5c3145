/*
 * Writes a character's experience, health, morale and evasion into text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUPersonStats : NUBaseComponent
{
    public Text experience;
    public Text hp;
    public Text moral;
    public Text evasion;

    public void SetCharacter(Character character)
    {
        experience.text = (int)character.Exp + " / " + character.NextLevelExperience;
        // Adding 0.5 before the int cast rounds health to the nearest whole number, so 42.6 shows
        // as 43.
        hp.text = (int)(character.Hp + 0.5f) + " / " + character.BaseHp;
        moral.text = (int)character.Morale + " / " + character.BaseMorale;
        var evasionAmplifier = character.PerkModifiers.characterEvasionChanceAmplifier;
        // Evasion without the perk bonus is shown first, with the bonus in parentheses only when
        // it is positive: evasion 0.5 with bonus 0.25 gives "25% (+25%)".
        evasion.text = (int)((character.Evasion - evasionAmplifier) * 100f) + "%"
            + (evasionAmplifier > 0 ? " (+" + evasionAmplifier * 100f + "%)" : string.Empty);
    }
}
