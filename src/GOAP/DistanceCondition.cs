/*
 * Reports true when the straight-line distance between the two providers' current positions is
 * strictly greater than the threshold. For example, points (0,0,0) and (3,4,0) are 5 apart, which
 * is false for a threshold of 5 and true for 4.9.
 */
using UnityEngine;

namespace GOAP
{
	public class DistanceCondition : SmartObject<DistanceCondition>, ICondition
	{
		private IPositionProvider _leftPosition;
		private IPositionProvider _rightPosition;
		private float _distance;

		public DistanceCondition()
			: base()
		{
		}

		public static DistanceCondition Instantiate(IPositionProvider leftPosition, IPositionProvider rightPosition, float distance)
		{
			DistanceCondition obj = Allocate();

			obj._leftPosition = leftPosition;
			obj._rightPosition = rightPosition;
			obj._distance = distance;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return false; } }

		public bool IsSatisfied
		{
			get
			{
				// Positions are read at evaluation time, so moving objects are tracked without
				// re-instantiating the condition.
				return Vector3.Distance(_leftPosition.Position, _rightPosition.Position) > _distance;
			}
		}

		#endregion ICondition
	}
}
