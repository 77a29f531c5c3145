/*
 * Critical condition satisfied when the user train's CoalMass is zero or less.
 */
namespace GOAP
{
    public class TendersAreEmptyCondition : SmartObject<TendersAreEmptyCondition>, ICondition
    {

        public static TendersAreEmptyCondition Instantiate()
        {
            return Allocate();
        }

        public bool IsCritical { get { return true; } }

        public bool IsSatisfied { get { return Train.userTrain.CoalMass <= 0.0f; } }


    }
}
