/*
 * Generic base for a leveled skill. It loads its serialized context from a prefab, holds one
 * modifier per level, and tracks level and experience, pushing the current level's modifier into a
 * paired ability whenever the level changes. InitWithContext must run first, because it sets the
 * modifiers, the level cap and the experience cap that ApplyModifiers, GainExperience and the
 * level setter depend on. ApplyModifiers then restores the saved level, experience and unlock
 * time. GainExperience raises the level one step at a time through the SkillLevel setter, so each
 * step runs the level-change handling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseSkill<TContext, TModifier, THolder, TAbility> : ICommonSkill where TContext : BaseSkillContext<TModifier> where TModifier : BaseSkillLevelModifier where THolder : BaseSkillContextHolder<TContext, TModifier> where TAbility : BaseAbility<TModifier>, new()
{
    private const string SkillsPathBase = "Database/System/Skills/";

    protected const string AbilityString = "ABILITY DESCRIPTION";

    public bool drawDebug = false;

    private int _skillLevel;
    /// <summary>
    /// Experience needed to leave the current level, counted from zero after each level-up;
    /// SetNextLevelExperienceLimit sets it.
    /// </summary>
    private float _nextLevelExperienceLimit;
    /// <summary>
    /// Cap for stored experience, read at MaxSkillLevel during InitWithContext; until then it is
    /// zero, so AccumulatedExperience clamps everything to 0.
    /// </summary>
    private float _maxExperienceLimit;
    private float _accumulatedExp;
	
    public abstract string StorageUri { get; }

    public abstract ESkillGroup SkillGroup { get; }
    public abstract ESkillKind SkillKind { get; }

    protected static Color captionColor   = SpecialModifiersWeapon.Context.totalValueColor;
    protected static Color skillPositive  = SpecialModifiersWeapon.Context.skillPositiveColor;

    public static bool IsUnitTest { get; set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    public long UnlockStamp { get; private set; }
    public OnSkillLevelLevelChanged OnSkillLevelChanged { get; set; }
    public TModifier[] Modifiers { get; private set; }

    public int MaxSkillLevel { get; private set; }

    public float NextLevelExperience
    {
        get { return _nextLevelExperienceLimit; }
    }

    public bool CanGainExperience { get; set; }
    public float GrowSpeedCoefficient { get; set; }

    public float AccumulatedExperience
    {
        get { return Mathf.Clamp(_accumulatedExp, 0f, _maxExperienceLimit); }
        private set { _accumulatedExp = Mathf.Clamp(value, 0f, _maxExperienceLimit); }
    }
	
    public virtual string UnitTestStorageUri { get { return StorageUri; } }

    public TContext GetSkillContextFromStorage()
    {
        // Loads the prefab at SkillsPathBase plus the storage URI, using UnitTestStorageUri when
        // IsUnitTest is set, and returns the context carried by its holder component.
        return Preloader.LoadGameObject(SkillsPathBase + (IsUnitTest ? UnitTestStorageUri : StorageUri), false).GetComponent<THolder>().Context;
    }

    public int SkillLevel
    {
        get { return Mathf.Clamp(_skillLevel, 0, MaxSkillLevel); }
        // Setting clamps and stores the value, then runs OnLevelChanged even when the level is
        // unchanged, so the ability is refreshed and the listener notified on every assignment.
        set
        {
            int skillLevel = Mathf.Clamp(value, 0, MaxSkillLevel);
            _skillLevel = skillLevel;
            OnLevelChanged(skillLevel);
        }
    }

    public TAbility SkillAbility { get; protected set; }

    public IAbility Ability
    {
        get { return SkillAbility; }
    }

    public void InitWithContext(TContext context)
    {
        GrowSpeedCoefficient = 1f;
        CanGainExperience = true;
        
        // The ability is created once; a repeated init reuses it and only re-reads its settings.
        if (SkillAbility == null)
        {
            SkillAbility = new TAbility();
        }
        
        Modifiers = context.levelModifiers;
        
        Name = context.skillName;
        Description = context.skillDescription;
        SkillAbility.InitAbility(context.isOneShotAbility, context.abilityName, context.abilityDescription);
        
        // Levels are zero-based, so the top index is one below the configured count; Modifiers
        // needs an entry for each index from 0 to MaxSkillLevel.
        MaxSkillLevel = SpecialModifiersSkills.Context.maxSkillLevel - 1;
        _maxExperienceLimit = SpecialModifiersSkills.Context.GetSkillExperienceBySkillLevel(MaxSkillLevel);

        // On a fresh skill SkillLevel is 0 here, so the level-0 modifier is applied before any
        // saved state arrives.
        TModifier modifier = Modifiers[SkillLevel];
        SkillAbility.UpdateAbility(modifier);
        SetNextLevelExperienceLimit();

        InternalSkillInit(context);
    }

    public void ApplyModifiers(SkillCreationContext context)
    {
        AccumulatedExperience   = context.experience;
        UnlockStamp             = context.unlockStamp;
        // Writes the field directly rather than through SkillLevel, so the unlock stamp just
        // restored is not overwritten and OnSkillLevelChanged is not raised on load;
        // InternalOnLevelChanged is still called below.
        _skillLevel             = context.level;

        // Reading through SkillLevel clamps a saved level outside 0..MaxSkillLevel before it is
        // used as an array index.
        TModifier modifier = Modifiers[SkillLevel];

        SkillAbility.UpdateAbility(modifier);
        InternalOnLevelChanged(SkillLevel);

        SetNextLevelExperienceLimit();
    }

    private void SetNextLevelExperienceLimit()
    {
        // The limit is the table entry for the next level, e.g. level 2 uses skillsTable[3]; at
        // the cap it uses the top entry. A raw level above the cap matches neither branch and
        // keeps the old limit.
        if (_skillLevel == MaxSkillLevel)
        {
            int nextSkillExperienceTreshold = SpecialModifiersSkills.Context.skillsTable[MaxSkillLevel];
            _nextLevelExperienceLimit = nextSkillExperienceTreshold;
        }
        else if (_skillLevel < MaxSkillLevel)
        {
            int nextSkillExperienceTreshold = SpecialModifiersSkills.Context.skillsTable[_skillLevel + 1];
            _nextLevelExperienceLimit = nextSkillExperienceTreshold;
        }
    }

    public SkillCreationContext GetContext()
    {
        return new SkillCreationContext(this);
    }

    protected void OnLevelChanged(int value)
    {
        TModifier modifier      = Modifiers[value];
        SkillAbility.UpdateAbility(modifier);

        // Reaching level 1 records the current time in ticks as the unlock time, whichever level
        // the skill came from.
        if (value == 1)
        {
            this.UnlockStamp = DateTime.Now.Ticks;
        }

        InternalOnLevelChanged(value);
        if (OnSkillLevelChanged != null)
        {
            OnSkillLevelChanged(value, SkillKind);
        }
    }

    public void GainExperience(float value, bool includeModifier = true)
    {
        if (CanGainExperience)
        {
            // Example: a gain of 40 with a coefficient of 1.5 adds 60; passing includeModifier
            // false ignores the coefficient.
            float gainedExperience  = value * (includeModifier ? GrowSpeedCoefficient : 1f);

            if (_skillLevel < MaxSkillLevel)
            {
                // The setter clamps to the experience cap, so a single large gain cannot carry
                // more than that cap into the loop.
                AccumulatedExperience += gainedExperience;
                // Each pass spends one level's limit and steps up one level. Example: limit 100,
                // stored 30, gain 250 gives 280; one pass leaves 180 at the next level, and if
                // that level's limit is 150 a second pass leaves 30.
                while (SkillLevel < MaxSkillLevel && AccumulatedExperience >= _nextLevelExperienceLimit)
                {
                    AccumulatedExperience -= _nextLevelExperienceLimit;
                    SkillLevel            += 1;
                    SetNextLevelExperienceLimit();

                    // At the cap, stored experience is pinned to the top table entry so the bar
                    // reads full.
                    if (SkillLevel == MaxSkillLevel)
                    {
                        AccumulatedExperience = _nextLevelExperienceLimit;
                    }
                }
            }
        }
    }

    public List<ItemInfo> GetAbilityInfo(int skillLevel)
    {
        // No bounds check here: skillLevel must be a valid index into Modifiers.
        TModifier modifier = Modifiers[skillLevel];
        return SkillAbility.GetAbilityInfo(modifier);
    }

    public List<ItemInfo> CompareAbility(int lhs, int rhs, bool forceEquals = false)
    {
        List<ItemInfo> result = new List<ItemInfo>();
        // lhs must be below the cap while rhs may equal it; equal levels or any index out of range
        // give an empty list.
        if (lhs >= 0 && rhs >= 0 && lhs < MaxSkillLevel && rhs <= MaxSkillLevel && lhs != rhs)
        {
            TModifier lhsModifier = Modifiers[lhs];
            TModifier rhsModifier = Modifiers[rhs];

            result.AddRange(SkillAbility.CompareAbilityInfo(lhsModifier, rhsModifier, forceEquals));
        }

        return result;
    }

    /// <summary>
    /// Runs last in InitWithContext, after the modifiers, ability and caps are set.
    /// </summary>
    protected abstract void InternalSkillInit(TContext context);

    protected virtual void InternalOnLevelChanged(int value)
    {
    }

    public abstract List<ItemInfo> GetSkillInfo(int skillLevel);

    public abstract List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false);
}
