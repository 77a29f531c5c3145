/// <summary>
/// Looks up the person with id puid at initialization and clears isEnabled if none is found. It
/// completes once that person's character controller reports Selected.
/// </summary>
public class IsPersonSelectedCondition : GameAction {
    public int puid;

    private Person _person;

    public override GameActionType Actiontype {
        get { return GameActionType.PersonAction; }
    }

    protected override void InitializeInternal() {
        _person = Game.personPool.PersonById (puid);
        if (_person == null) {
            isEnabled = false;
        }
    }

    public override bool IsComplete {
        get {
            return _person.characterController.Selected;
        }
    }

    public override void UpdateAction (float dt) {

    }
} 
