/*
 * Moves the character of person puid instantly into cell Grid[col, row] of user-train carriage
 * carriageID. It releases the cell the character occupies in its current carriage, then has the
 * target carriage enter the character at the new cell. All work happens at initialization, and
 * IsComplete is always true. A missing person, character or train, or an out-of-range index,
 * clears isEnabled.
 */
using UnityEngine;

public class PersonTeleportToCellAction : GameAction
{
    public int puid;
    public int carriageID;
    public int col;
    public int row;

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
            // Return early so the teleport steps never run without a character.
            return;
        }

        if (Train.userTrain != null)
        {
            if (Train.userTrain.Carriages.Count > 0 && Train.userTrain.Carriages.Count > carriageID && carriageID >= 0)
            {
                // The current carriage comes from the character's ParentId through
                // CarriageManager, not from carriageID, so the old cell is looked up where the
                // character actually is.
                var carriage = CarriageManager.instance.GetById(_character.ParentId);

                var oldCell = carriage.GetCellForPos(_character.Position);

                var newCarriage = Train.userTrain.Carriages[carriageID];
                var newCell = newCarriage.Grid[col, row];

                if (newCarriage != null)
                {
                    // Release runs before EnterCharacter, so the old cell is freed before the new
                    // carriage takes the character.
                    oldCell.Release(_character);
                    newCarriage.EnterCharacter(_character, newCell);
                }
            }
            else
            {
                isEnabled = false;
            }
        }
        else
        {
            isEnabled = false;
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
