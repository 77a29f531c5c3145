/*
 * Makes the character wait on its weapon of the given type whenever that weapon is still in shot
 * delay, has no bullets, or needs a forced reload.
 */
namespace GOAP
{
    public class ShotDelayPrecondition : BasePrecondition<ShotDelayPrecondition>
    {
        private Character _character;
        private EWeapon _weapon;

        public static ShotDelayPrecondition Instantiate(Character character, EWeapon weapon)
        {
            ShotDelayPrecondition holdFixPrecondition = Allocate();
            holdFixPrecondition._character = character;
            holdFixPrecondition._weapon = weapon;
            return holdFixPrecondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                // A character without a weapon of this type gets no action from this precondition.
                Weapon weapon = _character.GetWeaponByType(_weapon);
                if (weapon != null)
                {
                    if (weapon.ShotDelay > 0 || !weapon.HasBullets || weapon.IsNeedForceReload)
                    {
                        return Planner.ReloadWaitAction(_character, weapon);
                    }
                }
                return null;
            }
        }

    }
}
