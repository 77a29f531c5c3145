/*
 * Steps Character.ReloadTurret for the given weapon until it returns leftover time. The debug text
 * shows ReloadTime as a percentage of BaseReloadTime, so 1.5 of 3 prints 50.00%.
 */
namespace GOAP
{
    class ReloadTurret : BaseAction<ReloadTurret>
    {
        private Weapon _weapon;

        public static ReloadTurret Instantiate(Character character, Weapon weapon)
        {
            ReloadTurret action = SmartObject<ReloadTurret>.Allocate();
            action.Init(character);
            action._weapon = weapon;
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.ReloadTurret(dt, _weapon);
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + string.Format("Reload ({0:F2}%)", _weapon.ReloadTime/_weapon.BaseReloadTime * 100);
        }
    }
}
