/*
 * Serializable snapshot of a skill's accumulated experience, level and unlock stamp; the empty
 * constructor leaves all three at zero.
 */
using System;
using UnityEngine;


[Serializable]
public class SkillCreationContext
{
    public float experience;
    public int level;
    public long unlockStamp;

    public SkillCreationContext()
    {
    }

    public SkillCreationContext(ICommonSkill skill)
    {
        this.experience = skill.AccumulatedExperience;
        this.level = skill.SkillLevel;
        this.unlockStamp = skill.UnlockStamp;
    }
}
