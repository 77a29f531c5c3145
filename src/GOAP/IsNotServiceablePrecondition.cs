/*
 * Returns a fix action for the first fix point FixManager lists under the carriage id, but only
 * while the carriage is not serviceable. It returns null when the carriage is serviceable or has
 * no listed fix points.
 */
using System.Collections.Generic;

namespace GOAP {
    /// <summary>
    /// Checks if character should fix carriage
    /// </summary>
    public class IsNotServiceablePrecondition : BasePrecondition<IsNotServiceablePrecondition>
    {
        private Character _character;
        private Carriage _carriage;

        public static IsNotServiceablePrecondition 	Instantiate	(Character character, Carriage carriage)
        {
            var precondition = SmartObject<IsNotServiceablePrecondition>.Allocate();
            precondition._character = character;
            precondition._carriage = carriage;

            return precondition;
        }
		
        protected override IAction NextActionInternal 
        {
            get 
            {
                if (_carriage.IsServiceable)	return null;

                // The list order decides which point is fixed. No distance, skill or repair-kit
                // check is made here.
                List<FixPoint> fixPoints = Singleton<FixManager>.instance.Entities(_carriage.Id);
                if (fixPoints.Count > 0)
                    return Planner.FixAction(_character, _carriage, fixPoints[0]);

                return null;
            }
        }
    }
}
