/*
 * Critical condition on a carriage, satisfied once Train.userTrain no longer reports it as in the
 * train; the current user train is looked up on each check.
 */
namespace GOAP
{
    public class TargetCarriageValid : SmartObject<TargetCarriageValid>, ICondition
    {
        private Carriage _carriage;

        public static TargetCarriageValid Instantiate( Carriage carriage)
        {
            var action = Allocate();
            action._carriage = carriage;
            return action;
        }

        public bool IsCritical { get { return true; } }

        public bool IsSatisfied
        {
            get 
            {
                var inTrain = Train.userTrain.IsInTrain(_carriage);
                return !inTrain;
            }
        }

    }
}
