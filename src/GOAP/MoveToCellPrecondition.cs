/*
 * Moves a character to one cell and, once it is centred there, optionally turns it. The turn faces
 * the cell position plus an offset. The offset is the given rotation target, or the cell's action
 * direction when that target is the zero vector. checkdestination is passed through unchanged to
 * MoveToCellAction.
 */
using UnityEngine;

namespace GOAP
{
	/// <summary>
	/// Checks if character should move to the cell and optionally turn to a target there
	/// </summary>
	public class MoveToCellPrecondition : BasePrecondition<MoveToCellPrecondition> 
	{
		private Character _character;
		private Carriage _carriage;
		private Cell _cell;
		private bool _checkDestination;
		/// <summary>
		/// Set from rotateToTarget. It has no effect until the character is centred in the cell.
		/// </summary>
		bool _afterMoveRotation;
		private OnActionCompleteDelegate _onComplete;
		/// <summary>
		/// Added to the cell position as an offset, so it is not used as a world point.
		/// </summary>
		Vector3 _rotationTarget;

		public static MoveToCellPrecondition Instantiate
		(Character character, Carriage carriage, Cell cell, bool checkdestination, OnActionCompleteDelegate onCompleteDelegate = null,
            bool rotateToTarget = false, Vector3 rotationTarget = default(Vector3))
		{
			var precondition = SmartObject<MoveToCellPrecondition>.Allocate();			
			precondition._character				= character;
			precondition._afterMoveRotation		= rotateToTarget;
			precondition._carriage				= carriage;
			precondition._cell					= cell;
			precondition._checkDestination		= checkdestination;
			precondition._onComplete			= onCompleteDelegate;
			precondition._rotationTarget		= rotationTarget;
			
			return precondition;
		}

		protected override IAction NextActionInternal {
			get {
				var currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
				float distSqr = Vector3.SqrMagnitude(_character.Position - _cell.Position);
				if (currentCell != _cell || distSqr > 0.0001f) {
					return Planner.MoveToCellAction(_character, _carriage, _cell, _onComplete, _checkDestination);
				}
				else
				{
					if ( _afterMoveRotation && distSqr <= 0.0001f) 
					{
						// default(Vector3) is the zero vector, so passing an explicit zero offset
						// also falls back to the cell's action direction.
						var worldDir = _rotationTarget == default(Vector3) ? _cell.ActionDirection
                                    : _rotationTarget;	
						var rotationTarget = new DummyDirectionTarget(_cell.Position + worldDir);
						// Returns null when ShouldRotate, given the character's ActionAngle,
						// reports that no turn is needed.
						if (DirectionTarget.ShouldRotate(_character, rotationTarget.Position, _character.ActionAngle)) {
							return Planner.RotateToTargetAction(_character, rotationTarget);
						}
					}
				}
                return null;
			}
		}
	}
}
