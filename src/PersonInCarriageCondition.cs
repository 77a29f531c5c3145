/// <summary>
/// Resolves the character of person puid at initialization and clears isEnabled if the person or
/// its character is missing. It completes once the character's ParentId equals carriageIndex,
/// comparing the two as plain integers on every check.
/// </summary>
public class PersonInCarriageCondition : GameAction {
    public int puid;
    public int carriageIndex;
    private Character _character;

    public override GameActionType Actiontype {
        get { return GameActionType.PersonAction; }
    }

    protected override void InitializeInternal() {
        Person person = Game.personPool.PersonById(puid);
        if (person != null && person.character != null)
        {
            _character = person.character;
        }
        else {
            isEnabled = false;
        }
    }

    public override bool IsComplete {
        get {
            return _character.ParentId == carriageIndex;
        }
    }


    public override void UpdateAction (float dt) {

    }
}
