/// <summary>
/// A WaitAction that resolves the character of person puid when the wait starts and clears
/// isEnabled if it is missing. It completes when the base wait condition holds or the character's
/// primary state ID equals state.
/// </summary>
public class PersonHaveStateCondition : WaitAction
{
    public int         puid;
    public EState      state;

    private Character _character;

    public override GameActionType Actiontype
    {
        get { return GameActionType.PersonAction; }
    }


    protected override void InitWaitInternal()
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

    protected override bool CompleteInteral()
    {
        return base.CompleteInteral() || _character.PrimaryState.StateID == state; 
    }
}
