/*
 * Walks a character toward an ITarget via Character.Move. Instantiate first frees whatever cell
 * the character occupied in the user train and clears IsMovingTargetReached, so the move starts
 * from a clean state. Release also releases the target object.
 */
using UnityEngine;

namespace GOAP
{
    public class Move : BaseAction<Move>
    {
        private ITarget _target;

        public static Move Instantiate(Character character, ITarget target, OnActionCompleteDelegate onComplete = null,
            OnActionCompleteDelegate onCancel = null)
        {
            Train.userTrain.ReleaseOccupiedCell(character);

            character.IsMovingTargetReached = false;
            Move action = SmartObject<Move>.Allocate();
            action.Init(character, onComplete, onCancel);
            action._target = target;
            return action;
        }

        public override void Release()
        {
            base.Release();
            // The target is released after the base cleanup; the action releases it because it
            // holds it from Instantiate on.
            _target.Release();
        }

        protected override float Process(float dt)
        {
            return _character.Move(_target, dt);
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + _target;
        }

        public override bool UpdatePath()
        {
            _character.Target = _target.Position;
            _character.PathColor = Color.green;
            return true;
        }
    }
}
