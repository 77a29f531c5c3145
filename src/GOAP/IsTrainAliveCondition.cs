/*
 * Critical condition satisfied when Train.userTrain is null or has no Locomotive. The null test
 * comes first, so Locomotive is never read on a missing train.
 */
namespace GOAP
{
    public class IsTrainAliveCondition : SmartObject<IsTrainAliveCondition>, ICondition
    {            
        public static IsTrainAliveCondition Instantiate()
        {
            return Allocate();
        }

        public bool IsCritical { get { return true; } }

        public bool IsSatisfied
        {
            get { return Train.userTrain == null || Train.userTrain.Locomotive == null;  }
        }

    }
}
