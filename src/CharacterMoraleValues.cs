/*
 * Holds one morale band, given as fractions of a base morale, plus an optional logic object that
 * is told when the band turns on or off. MakeCopyAndInit turns the designer fractions (starts,
 * ends, gapToStart) into absolute numbers on a copy, so the source object keeps only fractions.
 */
using System;
using UnityEngine;


[Serializable]
public sealed class CharacterMoraleValues
{
    [Range(0f, 1f)]
    public float starts;

    [Range(0f, 1f)]
    public float gapToStart = .5f;

    [Range(0f, 1f)]
    public float ends;

    public EPreconditionKind usedIn;

    //
    // CALCULATED DATA (read only)
    //
    [HideInInspector]
    public float calculatedGap;

    [HideInInspector]
    public float calculatedStartPoint;

    [HideInInspector]
    public float calculatedStart;

    [HideInInspector]
    public float calculatedEnd;

    [HideInInspector]
    public bool negative;
    
    [HideInInspector]
    public bool active;
    
    private IMoraleLogic _moraleLogic;

    public void SetMoraleLogic(IMoraleLogic moraleLogic)
    {
        _moraleLogic = moraleLogic;
    }
    
    /// <summary>
    /// The active flag is set even when no logic is attached; an attached logic then receives this
    /// band and the character.
    /// </summary>
    public void OnMoraleLogicActivated(Character character)
    {
        active = true;
        
        if (_moraleLogic != null)
        {
            _moraleLogic.OnMoraleLogicActivated(this, character);
        }
    }

    public void OnMoraleLogicDeactivated(Character character)
    {
        active = false;
        
        if (_moraleLogic != null)
        {
            _moraleLogic.OnMoraleLogicDeactivated(this, character);
        }
    }

    /// <summary>
    /// Scales start and end by the base morale and places the start point gapToStart of the way
    /// from start to end. For example, starts 0.2, ends 0.6 and base 100 give start 20, end 60, gap
    /// 40 and start point 40. If ends is below starts, the gap is negative. The clone is shallow,
    /// so it shares the morale logic object.
    /// </summary>
    public CharacterMoraleValues MakeCopyAndInit(float baseMorale)
    {
        var copy = (CharacterMoraleValues)MemberwiseClone();

        var start = copy.calculatedStart = copy.starts * baseMorale;
        var end = copy.calculatedEnd = copy.ends * baseMorale;

        copy.calculatedGap = end - start;
        copy.negative = copy.calculatedGap < 0f;
        copy.calculatedStartPoint = start + copy.gapToStart * copy.calculatedGap;

        return copy;
    }
}
