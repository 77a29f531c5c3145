/*
 * Assigns the configured behavior to the character of person puid once at initialization, then
 * reports completion on every check.
 */
using UnityEngine;

public class PersonSetBehaviour : GameAction
{
    public int puid;
    public ECharacterBehavior behavior;

    public override GameActionType Actiontype
    {
        get { return GameActionType.PersonAction; }
    }

    protected override void InitializeInternal()
    {
        Person person = Game.personPool.PersonById(puid);
        // Acts only when the person exists and its controller has a view; otherwise nothing is set
        // and isEnabled is not touched.
        if (person != null && person.characterController.View != null)
        {
            person.character.Behavior = behavior;
        }
    }

    public override bool IsComplete
    {
        get { return true; }
    }

    public override void UpdateAction(float dt)
    {

    }
}
