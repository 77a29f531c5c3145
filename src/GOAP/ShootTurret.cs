/*
 * Fires the character's turret through Character.ShootTurret on each step and finishes when that
 * returns leftover time. It adds nothing to the base debug text.
 */
namespace GOAP
{
    class ShootTurret : BaseAction<ShootTurret>
    {
        public static ShootTurret Instantiate(Character character)
        {
            ShootTurret action = SmartObject<ShootTurret>.Allocate();
            action.Init(character);
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.ShootTurret(dt);
        }
        
        public override string DebugContextInformation()
        {
            return base.DebugContextInformation();
        }
    }
}
