/*
 * Shows a character's main ability: its name, cooldown and duration, or dashes when the ability
 * skill kind is None. The panel is hidden when the character has no main ability.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUPersonAbilityPanel : NUBaseComponent
{
    public Text abilityName;
    public Text abilityCoolDown;
    public Text abilityDuration;
    public Text abilityData;

    public void Awake()
    {
    }

    public void SetCharacter(Character character)
    {
        if (character == null)
            return;

        // This case returns without changing the panel's active state.
        if (character.MainAbilitySkillHolder != null && character.MainAbilitySkillHolder.SkillKind == ESkillKind.None)
        {
            this.abilityName.text = "None".Localize(ELCategory.Person);
            this.abilityCoolDown.text = "-";
            this.abilityDuration.text = "-";
            this.abilityData.text = "-";
            return;
        }
        
        if (character.MainAbility != null)
        {
            this.gameObject.SetActive(true);
            this.abilityName.text = character.MainAbility.Name.Localize(ELCategory.Person);
            // Reload time is cut to whole seconds before dividing by ReloadModifier. Example: 10.7
            // with modifier 2 becomes 10 / 2, shown as 5.0 followed by the localized seconds unit.
            this.abilityCoolDown.text = ((int) character.MainAbility.AbilityReloadTime / character.MainAbility.ReloadModifier).ToString("F1") + "s".Localize(ELCategory.PhysUnits);

            this.abilityDuration.text = character.MainAbility.IsOneShotAbility ? "Instant".Localize(ELCategory.Person) : ((int)character.MainAbility.AbilityActiveTime) + "s".Localize(ELCategory.PhysUnits);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}
