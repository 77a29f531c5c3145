/// <summary>
/// Applies canGainExp to the CanGainExperience flag of the character of person puid, once, at
/// initialization. If the person or its character is missing, it clears isEnabled instead.
/// IsComplete is always true, so the action finishes at once.
/// </summary>
public class PersonCanGainExperience : GameAction {
    public int puid;
    public bool canGainExp;
    private Character _character;

    public override GameActionType Actiontype {
        get { return GameActionType.PersonAction; }
    }

    protected override void InitializeInternal() {
        Person person = Game.personPool.PersonById (puid);
        if (person != null && person.character != null) {
            _character = person.character;
            if (_character != null) {
                _character.CanGainExperience = canGainExp;
            }
        } else {
            isEnabled = false;
        }
    }

    public override bool IsComplete {
        get { return true; }
    }

    public override void UpdateAction(float dt) {

    }
}
