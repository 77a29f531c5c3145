/*
 * Returns a shoot action for the character's turret when the character has the Cannoneer role flag
 * and the turret reports that it needs to shoot; a character without a turret gets null.
 */
namespace GOAP
{
    public class ShootTurretPrecondition : BasePrecondition<ShootTurretPrecondition>
    {
        private Character _character;

        public static ShootTurretPrecondition Instantiate(Character character)
        {
            ShootTurretPrecondition holdFixPrecondition = Allocate();
            holdFixPrecondition._character = character;
            return holdFixPrecondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                // Both role and shoot checks come after the null test, so a missing turret never
                // reaches GetCharacterRole.
                ITargetable target = _character.Turret;
                //if turret needs to shoot
                if (target != null &&
                    (target.GetCharacterRole(_character) & ETurretCharacterRole.Cannoneer) == ETurretCharacterRole.Cannoneer &&
                    target.DoesNeedToShoot())
                {
                    return Planner.ShootTurretAction(_character);
                }
                return null;
            }
        }
    }
}
