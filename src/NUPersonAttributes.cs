/*
 * Fills a character's attribute panel. For each of strength, will, agility and intellect it shows
 * a base value, a permanent perk bonus and a temporary boost, and each bonus label is hidden when
 * its value isn't positive.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUPersonAttributes : NUBaseComponent
{
    public Text strength;
    public Text will;
    public Text agility;
    public Text intellect;
    
    public Text permaStrength;
    public Text permaWill;
    public Text permaAgility;
    public Text permaIntellect;

    public Text tempStrength;
    public Text tempWill;
    public Text tempAgility;
    public Text tempIntellect;

    /// <summary>
    /// Requires a non-null character, since every line reads from it.
    /// </summary>
    public void SetCharacter(Character character)
    {
        // A label's text is written even when the label is hidden.
        this.permaStrength.gameObject.SetActive(character.PerkStrength > 0);
        this.permaStrength.text = "+" + character.PerkStrength;
        
        this.permaWill.gameObject.SetActive(character.PerkWillPower > 0);
        this.permaWill.text = "+" + character.PerkWillPower;
        
        this.permaAgility.gameObject.SetActive(character.PerkAgility > 0);
        this.permaAgility.text = "+" + character.PerkAgility;
        
        this.permaIntellect.gameObject.SetActive(character.PerkIntellect > 0);
        this.permaIntellect.text = "+" + character.PerkIntellect;
        
        this.tempStrength.gameObject.SetActive(character.StrengthBoost > 0);
        this.tempStrength.text = "+" + character.StrengthBoost;
        
        this.tempWill.gameObject.SetActive(character.WillpowerBoost > 0);
        this.tempWill.text = "+" + character.WillpowerBoost;
        
        this.tempAgility.gameObject.SetActive(character.AgilityBoost > 0);
        this.tempAgility.text = "+" + character.AgilityBoost;
        
        this.tempIntellect.gameObject.SetActive(character.IntellectBoost > 0);
        this.tempIntellect.text = "+" + character.IntellectBoost;
        
        // Base values subtract only the perk bonus, not the temporary boost. Example: Strength 12
        // and PerkStrength 2 show 10, with a visible +2 beside it.
        this.strength.text = (character.Strength - character.PerkStrength).ToString();
        this.will.text = (character.WillPower - character.PerkWillPower).ToString();
        this.agility.text = (character.Agility - character.PerkAgility).ToString();
        this.intellect.text = (character.Intellect - character.PerkIntellect).ToString();
    }
}
