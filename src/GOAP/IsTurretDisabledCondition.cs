/*
 * Critical condition on one turret, satisfied whenever the turret's FiredCell is not null. The
 * local flag holds the null test, and the result is its negation.
 */
namespace GOAP
{
    public class IsTurretDisabledCondition : SmartObject<IsTurretDisabledCondition>, ICondition
    {
        private Turret _turret;

        public static IsTurretDisabledCondition Instantiate(Turret turret)
        {
            var action = Allocate();
            action._turret = turret;
            return action;
        }

        public bool IsCritical { get { return true; } }

        public bool IsSatisfied
        {
            get 
            {
                var carriage = _turret.FiredCell == null;
                return !carriage;
            }
        }

    }
}
