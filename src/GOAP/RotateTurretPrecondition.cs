/*
 * Returns a turret rotation action when the character holds the role the turret needs for rotating
 * and the turret reports that it must rotate.
 */
namespace GOAP
{
    public class RotateTurretPrecondition : BasePrecondition<RotateTurretPrecondition>
    {
        private Character _character;

        public static RotateTurretPrecondition Instantiate(Character character)
        {
            RotateTurretPrecondition rotateTurretPrecondition = Allocate();
            rotateTurretPrecondition._character = character;
            return rotateTurretPrecondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                ITargetable target = _character.Turret;
                if (target != null)
                {
                    // A weapon of type Turret needs the Cannoneer role and any other type needs
                    // Rotator. The masked test passes only if every bit of that role is set.
                    ETurretCharacterRole role = target.Weapon.Type == EItemType.Turret ? ETurretCharacterRole.Cannoneer : ETurretCharacterRole.Rotator;
                    //if need turret rotation
                    if ((target.GetCharacterRole(_character) & role) == role &&
                        target.DoesNeedToRotate())
                    {
                        return Planner.RotateTurretAction(_character);
                    }
                }
                return null;
            }
        }
    }
}
