public class EnterTrainMoraleLogic : IMoraleLogic
{
    public void OnMoraleLogicActivated(CharacterMoraleValues morale, Character character)
    {
        // this morale kind does not permit any behaviors
        // when activated
    }

    /// <summary>
    /// Leaving this band clears the exit-point flag, so the next activation starts without it.
    /// </summary>
    public void OnMoraleLogicDeactivated(CharacterMoraleValues morale, Character character)
    {
        // reset visited train exit point flag if it was set
        if (character.TrainExitPointVisited)
        {
            character.TrainExitPointVisited = false;
        }
    }
}
