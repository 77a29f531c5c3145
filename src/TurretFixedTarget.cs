/*
 * Exposes an aim point from TurretHelper.CalculateTargetPosition, measured from the source's
 * current position toward the target position captured once in Instantiate rather than the
 * target's live position.
 */
using UnityEngine;

public class TurretFixedTarget : SmartObject<TurretFixedTarget>, IPositionProvider
{
	#region Public data

	public Vector3 Position
	{
		get
		{
			return TurretHelper.CalculateTargetPosition(_src, _target, _targetPosition);
		}
	}

	#endregion

	#region Private data

	private IPositionProvider _src;
	private ITurretTargetInfo _target;
	private Vector3 _targetPosition;

	#endregion

	#region Static methods

	public static TurretFixedTarget Instantiate(IPositionProvider src, ITurretTargetInfo target)
	{
		TurretFixedTarget result = Allocate();
		result._src = src;
		result._target = target;
		// Snapshot taken here, so later moves of the target are ignored.
		result._targetPosition = target.Position;
		return result;
	}

	#endregion
}
