/*
 * Train modifier set that binds BaseSpecialModifiers to the train holder and context types and
 * supplies their database path.
 */
using UnityEngine;

public class SpecialModifiersTrain : BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>
{
    protected override string DbPath
    {
        get { return "Database/System/SpecialModifiersTrainStorage"; }
    }

}
