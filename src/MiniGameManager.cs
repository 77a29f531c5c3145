/*
 * Keeps one free-space state for all registered mini games. Setting IsFreeSpace copies the flag to
 * every current entity, and OnAdd copies it to each one added later, so all entities match the
 * manager. FreeSpaceDistance only shrinks once set, unless a negative value resets it to that
 * value's magnitude.
 */
using UnityEngine;
public class MiniGameManager : EntityManager<MiniGame, MiniGameManager, MiniGameContext>
{
    private bool _isFreeSpace;
    private bool _isFreeSpaceSoon;
    private float _freeSpaceDistance;

    public MiniGameManager()
    {
        TypedModel<MiniGameContext, MiniGame>.InitId(0);
        // Passing -1000000 takes the negative branch and stores 1000000, a large start value so
        // any later positive distance below it is kept.
        FreeSpaceDistance = -1000000f;
    }

    public bool IsFreeSpace
    {
        get { return _isFreeSpace; }
        set
        {
            _isFreeSpace = value;
            foreach (MiniGame miniGame in Entities())
            {
                miniGame.IsFreeSpace = value;
            }
        }
    }

    public bool IsFreeSpaceSoon
    {
        get { return _isFreeSpaceSoon; }
        set { _isFreeSpaceSoon = value; }
    }

    public Vector3 FreeSpacePosition { get; set; }

    public Vector3 FreeSpaceDirection { get; set; }

    public float FreeSpaceDistance
    {
        get { return _freeSpaceDistance; }
        set
        {
            // Zero is ignored. A positive value is kept only if it is smaller: from 50, setting 30
            // stores 30 but setting 80 keeps 50.
            if(value < 0)
            {
                _freeSpaceDistance = -value;
            }
            else if (value > 0 && value < _freeSpaceDistance)
            {
                _freeSpaceDistance = value;
            }
        }
    }

    protected override void OnAdd(MiniGame miniGame)
    {
        if (miniGame != null)
        {
            miniGame.IsFreeSpace = _isFreeSpace;
        }
    }
}
