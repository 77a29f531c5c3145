/*
 * Returns a reload action for the character's turret weapon when the character holds the
 * HardWorker role on that turret and the turret can reload; otherwise it returns null.
 */
namespace GOAP
{
    public class ReloadTurretPrecondition : BasePrecondition<ReloadTurretPrecondition>
    {
        private Character _character;

        public static ReloadTurretPrecondition Instantiate(Character character)
        {
            ReloadTurretPrecondition reloadTurretPrecondition = Allocate();
            reloadTurretPrecondition._character = character;
            return reloadTurretPrecondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                // The role test masks the character's role flags, so a character that holds
                // HardWorker alongside other roles still qualifies.
                ITargetable target = _character.Turret;
                //if turret needs reloading
                if (target != null &&
                    (target.GetCharacterRole(_character) & ETurretCharacterRole.HardWorker) == ETurretCharacterRole.HardWorker &&
                    target.IsAbleToReload())
                {
                    return Planner.ReloadTurretAction(_character, target.Weapon);
                }
                return null;
            }
        }
    }
}
