/*
 * Same aim-point calculation as TurretFixedTarget, but it reads the target's current position on
 * every Position call, so the point follows a moving target.
 */
using UnityEngine;

public class TurretUpdatableTarget : SmartObject<TurretUpdatableTarget>, IPositionProvider
{
    #region Public data

    public Vector3 Position
    {
        get
        {
            // Recomputed on each read, with nothing cached between calls.
            return TurretHelper.CalculateTargetPosition(_src, _target, _target.Position);
        }
    }

    #endregion

    #region Private data

    private IPositionProvider _src;
    private ITurretTargetInfo _target;

    #endregion

    #region Static methods

    public static TurretUpdatableTarget Instantiate(IPositionProvider src, ITurretTargetInfo target)
    {
        TurretUpdatableTarget result = Allocate();
        result._src = src;
        result._target = target;
        return result;
    }

    #endregion
}
