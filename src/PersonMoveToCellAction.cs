/*
 * Asks the GOAP planner, once at initialization, to move the character of person puid to cell
 * Grid[col, row] of user-train carriage carriageID. It does not wait for arrival, because
 * IsComplete is always true. A missing person, character or train, or an out-of-range carriage
 * index, clears isEnabled.
 */
using UnityEngine;

public class PersonMoveToCellAction : GameAction {
    public int puid;
    public int carriageID;
    public int col;
    public int row;

    private Character _character;

    public override GameActionType Actiontype {
        get { return GameActionType.PersonAction; }
    }

    protected override void InitializeInternal () {

        Person person = Game.personPool.PersonById(puid);
        if (person != null && person.character != null) {
            _character = person.character;
        } else {
            isEnabled = false;
            // Return early so the carriage checks never run without a character.
            return;
        }

        if (Train.userTrain != null) {
            // Accepts only 0 <= carriageID < Carriages.Count; for example, with 3 carriages, ids 0
            // to 2 pass and 3 clears isEnabled.
            if (Train.userTrain.Carriages.Count > 0 && Train.userTrain.Carriages.Count > carriageID && carriageID >= 0) {
                var carriage = Train.userTrain.Carriages [carriageID];
                var cell = carriage.Grid [col, row];
                // The last argument is passed as null.
                GOAP.Planner.instance.MoveToCell (_character, carriage, cell, null);   
            } else {
                isEnabled = false;
            }
        } else {
            isEnabled = false;
        }   
    }

    public override bool IsComplete {
        get {
            return true;
        }
    }

    public override void UpdateAction(float dt) {

    }
}
