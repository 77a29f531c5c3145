/*
 * Waits out a weapon delay, then updates the weapon once and finishes.
 */
namespace GOAP
{
    class ReloadWait : BaseAction<ReloadWait>
    {
        private float _delay;
        private Weapon _weapon;

        public static ReloadWait Instantiate(Character character, Weapon weapon)
        {
            ReloadWait action = SmartObject<ReloadWait>.Allocate();
            action.Init(character);
            action._weapon = weapon;
            // The delay is ShotDelay if that is positive. Otherwise, for an empty weapon or one
            // needing a forced reload, it is BaseReloadTime minus ReloadTime, with ReloadTime
            // divided by the character's coefficient only when the weapon has a skill. Without a
            // skill, BaseReloadTime 3 and ReloadTime 1 give 2; in every other case the delay stays
            // 0.
            action._delay = 0;
            if (weapon.ShotDelay > 0)
            {
                action._delay = weapon.ShotDelay;
            }
            else if (!weapon.HasBullets || weapon.IsNeedForceReload)
            {
                IWeaponSkill skill = weapon.WeaponSkill;
                action._delay = weapon.BaseReloadTime - (weapon.ReloadTime / (skill == null ? 1: character.WeaponReloadTimeCoefficient));
            }
            return action;
        }

        protected override float Process(float dt)
        {
            _delay -= dt;
            if (_delay < 0)
            {
                _character.UpdateWeapon(dt, _weapon, true);
                // The overshoot past the delay is the leftover time: a delay of 0.2 and a dt of
                // 0.3 return 0.1.
                return -_delay;
            }
            return 0;
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + string.Format("Reload ({0:F2}%)", _weapon.ReloadTime/_weapon.BaseReloadTime * 100);
        }
    }
}
