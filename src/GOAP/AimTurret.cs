/*
 * Drives a character's turret aim at a targeted cell. Each Process step stores the cell's position
 * as the character's Target and returns whatever leftover time Character.AimTurret reports.
 * UpdatePath only sets the red path color, since Process already keeps Target current.
 */
using UnityEngine;

namespace GOAP
{
    public class AimTurret : BaseAction<AimTurret>
    {
        public ITargeted Cell { get; private set; }

        public static AimTurret Instantiate(Character character, ITargeted cell,
            OnActionCompleteDelegate onComplete = null)
        {
            AimTurret action = SmartObject<AimTurret>.Allocate();
            action.Init(character, onComplete);
            action.Cell = cell;
            return action;
        }

        protected override float Process(float dt)
        {
            _character.Target = Cell.Position;
            return _character.AimTurret(dt, Cell);
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + string.Format("Target{0:S} ", TestHelper.VectorString(_character.Target));
        }

        public override bool UpdatePath()
        {
            _character.PathColor = Color.red;
            return true;
        }
    }
}
