using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared timer logic of the skill abilities. UseAbility starts the active period; the reload runs
/// once the ability is no longer active, at ReloadModifier times the speed of Update's dt. An
/// ability is ready when it is neither active nor reloading, as it is before its first use.
/// </summary>
public abstract class BaseAbility<TModifier> : IAbility where TModifier : BaseSkillLevelModifier
{
    protected const string AbilityReloadTimeString = "RELOAD";
    protected const string AbilityActiveTimeString = "DURATION";

    protected static Color captionColor   = SpecialModifiersWeapon.Context.totalValueColor;
    protected static Color skillPositive  = SpecialModifiersWeapon.Context.skillPositiveColor;

    protected bool isAbilityActive;

    private TModifier _modifier;
    private float _activeTimeLeft;
    private float _reloadTimeLeft;

    public string Name { get; private set; }
    public string Description { get; private set; }

    public float AbilityReloadTime { get; private set; }
    public float AbilityActiveTime { get; private set; }

    public abstract EAbilityType AbilityType { get; }

    public bool CanUseAbility
    {
        get { return !isAbilityActive && _reloadTimeLeft <= 0f; }
    }

    public bool IsOneShotAbility { get; private set; }

    public bool IsAbilityActive
    {
        get { return isAbilityActive; }
    }

    public bool IsAbilityEnabled { get; set; }

    /// <summary>
    /// 0 right after the reload starts, 1 when the ability is reloaded.
    /// </summary>
    public float RelativeAbilityReload
    {
        get { return AbilityReloadTime > 0f ? Mathf.Clamp01(1f - _reloadTimeLeft / AbilityReloadTime) : 1f; }
    }

    /// <summary>
    /// Share of the active time still left: 1 when the ability starts, 0 when it ends.
    /// </summary>
    public float RelativeAbilityActive
    {
        get { return AbilityActiveTime > 0f ? Mathf.Clamp01(_activeTimeLeft / AbilityActiveTime) : 0f; }
    }

    public float ReloadModifier { get; set; }

    public void InitAbility(bool isOneShot, string name, string description)
    {
        IsOneShotAbility = isOneShot;
        Name = name;
        Description = description;
        ReloadModifier = 1f;
    }

    /// <summary>
    /// Takes the times and values of a skill level; a running reload or active period keeps going.
    /// </summary>
    public void UpdateAbility(TModifier modifier)
    {
        _modifier = modifier;
        AbilityReloadTime = modifier.abilityReloadTime;
        AbilityActiveTime = modifier.abilityActiveTime;
        InternalUpdateAbility(modifier);
    }

    /// <summary>
    /// Does nothing while the ability is active or reloading.
    /// </summary>
    public void UseAbility()
    {
        if (!CanUseAbility)
        {
            return;
        }

        isAbilityActive = true;
        _activeTimeLeft = AbilityActiveTime;
        _reloadTimeLeft = AbilityReloadTime;
        OnUseAbility();
    }

    /// <summary>
    /// Abilities that are spent at once clear isAbilityActive before calling the base.
    /// </summary>
    protected virtual void OnUseAbility()
    {
        IsAbilityEnabled = false;
    }

    public virtual void Execute(PersonController characterActor)
    {
        UseAbility();
    }

    public virtual void Cancel()
    {
    }

    public virtual bool IsAllowed(Character character)
    {
        return true;
    }

    public virtual string GetRequirementString()
    {
        return string.Empty;
    }

    public void Update(float dt)
    {
        if (isAbilityActive)
        {
            _activeTimeLeft -= dt;
            if (_activeTimeLeft <= 0f)
            {
                _activeTimeLeft = 0f;
                isAbilityActive = false;
            }
        }
        else if (_reloadTimeLeft > 0f)
        {
            _reloadTimeLeft = Mathf.Max(0f, _reloadTimeLeft - dt * ReloadModifier);
        }
    }

    public List<ItemInfo> GetAbilityInfo()
    {
        return GetAbilityInfo(_modifier);
    }

    /// <summary>
    /// The level's own lines, then its duration (unless spent at once) and its reload time.
    /// </summary>
    public virtual List<ItemInfo> GetAbilityInfo(TModifier modifier)
    {
        List<ItemInfo> storeInfo = new List<ItemInfo>();

        storeInfo.AddRange(GetInfoInternal(modifier));
        if (!IsOneShotAbility)
        {
            storeInfo.Add(new ItemInfo(AbilityActiveTimeString.Localize(), UIHelper.TimeToStringAdv(modifier.abilityActiveTime, true, default(Color)).SetColor(captionColor)));
        }
        storeInfo.Add(new ItemInfo(AbilityReloadTimeString.Localize(), UIHelper.TimeToStringAdv(modifier.abilityReloadTime / ReloadModifier, true, default(Color)).SetColor(captionColor)));

        return storeInfo;
    }

    /// <summary>
    /// Shows rhs values with the signed change from lhs in brackets; forceEquals keeps unchanged rows.
    /// </summary>
    public virtual List<ItemInfo> CompareAbilityInfo(TModifier lhs, TModifier rhs, bool forceEquals = false)
    {
        List<ItemInfo> storeInfo = new List<ItemInfo>();

        storeInfo.AddRange(CompareInternal(lhs, rhs, forceEquals));

        if (!IsOneShotAbility)
        {
            AddCompareTimeInfo(storeInfo, AbilityActiveTimeString, lhs.abilityActiveTime, rhs.abilityActiveTime, forceEquals);
        }
        AddCompareTimeInfo(storeInfo, AbilityReloadTimeString, lhs.abilityReloadTime / ReloadModifier, rhs.abilityReloadTime / ReloadModifier, forceEquals);

        return storeInfo;
    }

    private static void AddCompareTimeInfo(List<ItemInfo> storeInfo, string caption, float lhs, float rhs, bool forceEquals)
    {
        float delta = rhs - lhs;
        bool notEquals = MathHelper.AreFloatsNotEqual(delta, 0f);
        if (notEquals || forceEquals)
        {
            string sign = delta > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo(caption.Localize(), UIHelper.TimeToStringAdv(rhs, true, default(Color)).SetColor(captionColor), notEquals ? ("(" + sign + UIHelper.TimeToStringAdv(delta, true, default(Color)) + ")").SetColor(skillPositive) : string.Empty));
        }
    }

    protected abstract void InternalUpdateAbility(TModifier modifier);

    protected abstract List<ItemInfo> GetInfoInternal(TModifier modifier);

    protected abstract List<ItemInfo> CompareInternal(TModifier lhs, TModifier rhs, bool forceEquals = false);
}
