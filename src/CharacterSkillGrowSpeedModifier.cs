/*
 * Growth speed multiplier for one skill kind, starting at the neutral value 1.
 */
using System;


[Serializable]
public class CharacterSkillGrowSpeedModifier
{
    public ESkillKind affectSkill;
    public float speedGrowAmplifier = 1f;

    public CharacterSkillGrowSpeedModifier(ESkillKind skillType)
    {
        speedGrowAmplifier = 1f;
        affectSkill = skillType;
    }
}
