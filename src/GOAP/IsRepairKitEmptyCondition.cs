/*
 * Critical condition on any IRepairKitProvider, satisfied when the provider's RepairKitHp is zero
 * or less at the moment of the check.
 */
namespace GOAP
{
    public class IsRepairKitEmptyCondition : SmartObject<IsRepairKitEmptyCondition>, ICondition
    {
        private IRepairKitProvider _provider;

        public static IsRepairKitEmptyCondition Instantiate(IRepairKitProvider provider)
        {
            var p = Allocate();
            p._provider = provider;
            return p;
        }

        public bool IsCritical { get { return true; } }

        public bool IsSatisfied
        {
            get { return _provider.RepairKitHp <= 0.0f; }
        }

    }
}
