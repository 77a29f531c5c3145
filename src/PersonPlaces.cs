/*
 * Records where a person is placed, identified by a person UID. The abstract base takes the UID
 * from another place, a Character, a Person or a PersonRef. One subclass adds an area name and
 * context path, and the other adds a grid cell position built from a column and row.
 */
using System;

[Serializable]
public abstract class PersonPlace
{
    public int personUID;
    
    public PersonPlace()
    {
        // -1 is the UID used when no person is supplied.
        personUID = -1;
    }

    public PersonPlace(PersonPlace other)
    {
        personUID = other.personUID;
    }

    public PersonPlace(Character character)
    {
        personUID = character.UID;
    }

    public PersonPlace(Person person)
    {
        personUID = person.UID;
    }

    public PersonPlace(PersonRef personRef)
    {
        personUID = personRef.personUID;
    }
}

[Serializable]
public class PersonAreaPlace : PersonPlace
{
    public string area;
    public string npcContextPath;

    public PersonAreaPlace()
        : base()
    {
    }
}

[Serializable]
public class PersonGridPlace : PersonPlace
{
    public CellPositionContext cellPosition;

    public PersonGridPlace()
        : base()
    {
        cellPosition = new CellPositionContext();
    }

    public PersonGridPlace(PersonGridPlace other) : base(other)
    {
        // Assigns the source's cellPosition directly, while RandomPersonGridPlace's copy builds a
        // new one with new CellPositionContext(other.cellPosition).
        cellPosition = other.cellPosition;
    }

    public PersonGridPlace(Character character)
        : base(character)
    {
        cellPosition = new CellPositionContext();
    }

    public PersonGridPlace(Person person, int col, int row) : base(person)
    {
        // Column and row go to CellPositionContext in that order, matching this constructor's
        // parameters.
        cellPosition = new CellPositionContext(col, row);
    }

    public PersonGridPlace(PersonRef personRef, int col, int row) : base(personRef)
    {
        cellPosition = new CellPositionContext(col, row);
    }
}
