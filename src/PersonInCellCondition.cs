/// <summary>
/// Resolves the character of person puid and the cell Grid[cell, row] of user-train carriage
/// carriageIndex. It then completes once the character is within 0.01 of that cell. Initialization
/// clears isEnabled when the person, character or train is missing, or when the train has no more
/// than carriageIndex carriages (index 2 needs at least 3). A null carriage leaves the cell unset.
/// </summary>
public class PersonInCellCondition : GameAction {
    public int puid;
    public int carriageIndex;
    public int cell;
    public int row;
    private Character _character;
    private Cell _cell;

    public override GameActionType Actiontype {
        get { return GameActionType.PersonAction; }
    }

    protected override void InitializeInternal() {
        Person person = Game.personPool.PersonById(puid);
        if (person != null && person.character != null) {
            _character = person.character;
            if (Train.userTrain != null && Train.userTrain.CarriagesCount > carriageIndex) {
                Carriage carriage = Train.userTrain.GetCarriage (carriageIndex);
                if (carriage != null) {
                    _cell = carriage.Grid [cell, row];
                }
            } else {
                isEnabled = false;
            }
        } else {
            isEnabled = false;
        }
    }

    public override bool IsComplete {
        get {
            return _character.DistanceTo (_cell) <= 0.01f;
        }
    }

    public override void UpdateAction (float dt) {

    }
}
