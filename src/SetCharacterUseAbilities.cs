/*
 * Copies canUseAbility into the character panel's CharacterCanUseAbilities at initialization, then
 * reports completion on every check, acting as a one-shot UI switch.
 */
using UnityEngine;

public class SetCharacterUseAbilities : GameAction
{
    public bool canUseAbility;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        UIManager.instance.CharacterPanel.CharacterCanUseAbilities = canUseAbility;
    }

    public override bool IsComplete
    {
        get
        {
            return true;
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
