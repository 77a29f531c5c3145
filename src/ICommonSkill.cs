using System.Collections.Generic;

/// <summary>
/// Provides common functionality for skill, e.g. used for Character skills and Office skill
/// </summary>
public interface ICommonSkill
{
    #region Public Properties

    /// <summary>
    /// Every skill has its own ability that get activated at skill's level up
    /// </summary>
    IAbility Ability { get; }
    /// <summary>
    /// Kind identifies the skill; group clusters related skills.
    /// </summary>
    ESkillKind SkillKind { get; }
    ESkillGroup SkillGroup { get; }
    string Name { get; }
    string Description { get; }

    /// <summary>
    /// Records when the skill was unlocked.
    /// </summary>
    long UnlockStamp { get; }

    /// <summary>
    /// Subscribers hear about level changes; settable so they can be chained or replaced.
    /// </summary>
    OnSkillLevelLevelChanged OnSkillLevelChanged { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Adds experience; includeModifier set to false skips the growth coefficient.
    /// </summary>
    void GainExperience(float value, bool includeModifier = true);

    int SkillLevel { get; }
    int MaxSkillLevel { get; }
    /// <summary>
    /// When false, GainExperience should leave experience unchanged.
    /// </summary>
    bool CanGainExperience { get; set; }

    /// <summary>
    /// Accumulated available experience for this skill
    /// </summary>
    float AccumulatedExperience { get; }

    /// <summary>
    /// Required experience to next skill level
    /// </summary>
    float NextLevelExperience { get; }

    /// <summary>
    /// Multiplier on gained experience, used when includeModifier is true.
    /// </summary>
    float GrowSpeedCoefficient { get; set; }

    #endregion
    /// <summary>
    /// Info for a given level, so the UI can show levels other than the current one.
    /// </summary>
    List<ItemInfo> GetSkillInfo(int skillLevel);
    List<ItemInfo> GetAbilityInfo(int skillLevel);
    /// <summary>
    /// Compares two levels; forceEquals also lists entries that did not change.
    /// </summary>
    List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false);
    /// <summary>
    /// The same comparison for the ability tied to the skill.
    /// </summary>
    List<ItemInfo> CompareAbility(int lhs, int rhs, bool forceEquals = false);
}
