/*
 * Perk that asks the character to raise one named skill when applied while active; it has no icon.
 */
using System;
using UnityEngine;


[Serializable]
public class SkillGrowPerk : Perk
{
    public ESkillKind growSkill;

    public override Sprite Icon
    {
        get { return null; }
    }

    public override EPerkType PerkType
    {
        get { return EPerkType.SkillGrowPerk; }
    }

    public override void ApplyPerk(Character character)
    {
        if (isActive)
        {
            character.PerkGrowSkill(growSkill);
        }
    }
}
