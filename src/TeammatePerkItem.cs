/*
 * UI cell that shows a perk with its icon, a tooltip and a stack count. Set builds the tooltip
 * from the perk description plus the perk's effect scaled by how many times it is held.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TeammatePerkItem : MonoBehaviour
{
    public Image perkIcon;
    public Image iconbg;
    public Text persCount;
    public NUToolTip tooltip;

    //View
    public void Set(IPerk perk, int count, Character actor)
    {
        // Only the two special-ability perk types are drawn; any other type keeps the previous
        // icon and tooltip and updates just the count badge.
        switch (perk.PerkType)
        {
            case EPerkType.SpecialAbilityCharacterPerk:
                StringBuilder sb1 = new StringBuilder();
                sb1.AppendLine(perk.Description.Localize(ELCategory.Person));

                SpecialAbilityCharacterPerk concretePerk1 = perk as SpecialAbilityCharacterPerk;
                if (concretePerk1 != null)
                {
                    sb1.AppendLine();
                    // The evasion line appears only for a positive amplifier, scaled by count:
                    // 0.05 held 3 times asks for 0.15.
                    if (concretePerk1.modifiers.characterEvasionChanceAmplifier > 0.0f)
                    {
                        sb1.Append(actor.GetEvasionInfo(concretePerk1.modifiers.characterEvasionChanceAmplifier * count).ItemInfoToString());
                    }
                }


                perkIcon.sprite = perk.Icon;
                // The perk icon is tinted black over the default perk background.
                perkIcon.color = Color.black;
                iconbg.sprite = SpecialModifiersSkills.Context.defaultPerkBackgroundSprite;
                iconbg.color = SpecialModifiersSkills.Context.defaultPerkBackgroundColor;
                tooltip.text = sb1.ToString();
                break;

            case EPerkType.SpecialAbilityWeaponPerk:

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(perk.Description.Localize(ELCategory.Person));

                SpecialAbilityWeaponPerk concretePerk = perk as SpecialAbilityWeaponPerk;
                if (concretePerk != null)
                {
                    sb.AppendLine();
                    // Weapon modifiers are multiplied by the count before being turned into
                    // tooltip text.
                    sb.Append(actor.GetWeaponPerksInfo(concretePerk.modifiers * count, concretePerk.modifiers.modifierType).ItemInfoToString());
                }


                perkIcon.sprite = perk.Icon;
                perkIcon.color = Color.black;
                iconbg.sprite = SpecialModifiersSkills.Context.defaultPerkBackgroundSprite;
                iconbg.color = SpecialModifiersSkills.Context.defaultPerkBackgroundColor;
                tooltip.text = sb.ToString();
                break;
        }

        // The badge reads like x3 and hides for a count of 1 or less.
        if (count > 1)
        {
            persCount.text = "x" + count;
            persCount.gameObject.SetActive(true);
        }
        else
        {
            persCount.gameObject.SetActive(false);
        }
    }
}
