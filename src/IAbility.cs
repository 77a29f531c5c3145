/*
 * Contract for a character ability: permission and requirement checks, use, execution by a person
 * controller, cancelling, and an Update call that takes elapsed time, plus relative progress
 * values and info lines for display.
 */
using System.Collections.Generic;

/// <summary>
/// System to manage an ability.
/// </summary>
public interface IAbility
{
    string Name { get ; }
    string Description { get ; }

    float AbilityReloadTime { get ; }
    float AbilityActiveTime { get; }
    
    EAbilityType AbilityType { get; }

    /// <summary>
    /// IsAllowed checks one specific character, while GetRequirementString gives the requirement as
    /// text.
    /// </summary>
    bool IsAllowed(Character character);
    string GetRequirementString();

    bool   CanUseAbility              { get; }
    bool   IsOneShotAbility           { get; }
    bool   IsAbilityActive           { get; }
    bool   IsAbilityEnabled           { get; set; }
    /// <summary>
    /// Relative counterparts of AbilityReloadTime and AbilityActiveTime.
    /// </summary>
    float  RelativeAbilityReload      { get; }
    float  RelativeAbilityActive      { get; }
    void   UseAbility                   ();
    /// <summary>
    /// UseAbility takes no actor, while Execute receives the PersonController that performs the
    /// ability.
    /// </summary>
    void   Execute                       (PersonController characterActor);
    void   Cancel                       ();
    float  ReloadModifier             { get; set; }
    void   Update                       (float dt);
    List<ItemInfo> GetAbilityInfo             ();    
}
