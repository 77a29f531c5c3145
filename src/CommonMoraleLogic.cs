/// <summary>
/// Default logic with empty hooks, for bands that only need the active flag.
/// </summary>
public sealed class CommonMoraleLogic : IMoraleLogic
{
    public void OnMoraleLogicActivated(CharacterMoraleValues morale, Character character)
    {
        // this class does not support movement behaviors
    }

    public void OnMoraleLogicDeactivated(CharacterMoraleValues morale, Character character)
    {
        // this class does not support movement behaviors
    }
}
