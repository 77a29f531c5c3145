/*
 * Resolves the character of person puid at initialization and completes once its Pose equals pose.
 * A missing person or character clears isEnabled.
 */
using UnityEngine;

public class PersonSitCondition : GameAction
{
    public int puid;
    public ETacticalPointSlotPose pose;

    private Character _character;

    public override GameActionType Actiontype
    {
        get { return GameActionType.PersonAction; }
    }

    protected override void InitializeInternal()
    {
        Person person = Game.personPool.PersonById(puid);
        if (person != null && person.character != null)
        {
            _character = person.character;
        }
        else
        {
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        // The pose is read live on every check; only the character reference is cached.
        get { return _character.Pose == pose; }
    }

    public override void UpdateAction(float dt)
    {

    }
}
