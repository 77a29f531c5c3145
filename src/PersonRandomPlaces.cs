/*
 * Places whose person is drawn at random from a candidate list the first time personUID is read.
 * The chosen UID is stored, so later reads return the same person. The grid variant adds a cell
 * position.
 */
using System;

[Serializable]
public abstract class RandomPersonPlace
{
    int _personUID = -1;

    public PersonRefFList randomPersons;

    protected RandomPersonPlace()
    {
        _personUID = -1;
        randomPersons = new PersonRefFList();
    }

    protected RandomPersonPlace(RandomPersonPlace other)
    {
        // The copy keeps any UID already drawn, so it resolves to the same person as the source.
        _personUID = other._personUID;
        randomPersons = new PersonRefFList(other.randomPersons);
    }

    public int personUID
    {
        get
        {
            // With an empty list the getter returns -1 and draws again on a later read once
            // candidates exist.
            if (_personUID == -1 && randomPersons.Count > 0)
            {
                int index = Game.random.Range(0, randomPersons.Count);
                _personUID = randomPersons[index].personUID;
            }

            return _personUID;
        }
    }
}

[Serializable]
public class RandomPersonGridPlace : RandomPersonPlace
{
    public CellPositionContext cellPosition;

    public RandomPersonGridPlace()
        : base()
    {
        cellPosition = new CellPositionContext();
    }

    public RandomPersonGridPlace(RandomPersonGridPlace other) : base(other)
    {
        cellPosition = new CellPositionContext(other.cellPosition);
    }
}
