/*
 * Steps Character.RotateTurret until it returns leftover time. The debug text reports the angle in
 * degrees between the turret's facing and the direction to its PositionTarget, which requires the
 * character's Turret to be a Turret instance.
 */
using UnityEngine;

namespace GOAP
{
    class RotateTurret : BaseAction<RotateTurret>
    {
        public static RotateTurret Instantiate(Character character)
        {
            RotateTurret action = SmartObject<RotateTurret>.Allocate();
            action.Init(character);
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.RotateTurret(dt);
        }
   
        public override string DebugContextInformation()
        {
            ITargetable turret = _character.Turret;
            IPositionProvider target = (((Turret) turret).PositionTarget);
            return base.DebugContextInformation() + string.Format("Rotate ({0:F2})", Vector3.Angle(turret.Direction, (target.Position - turret.Position).normalized));
        }
    }
}
