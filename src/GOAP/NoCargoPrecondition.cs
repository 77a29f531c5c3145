/*
 * Sends a character to collect coal from the user train's tender, but only while the tender holds
 * coal and the character accepts loading. A free cell for the character is preferred, then any
 * slot cell. The action is built on the carriage found from the tender's parent id.
 */
using UnityEngine;

namespace GOAP
{
	/// <summary>
	/// Checks if character have no cargo and should move to tender to get some coal
	/// </summary>
	public class NoCargoPrecondition : BasePrecondition<NoCargoPrecondition> 
	{
		private Character _character;

		public static NoCargoPrecondition Instantiate
		(Character character)
		{
			var precondition = SmartObject<NoCargoPrecondition>.Allocate();			
			precondition._character			= character;

			return precondition;
		}

		protected override IAction NextActionInternal {
			get {
				var tender = Train.userTrain.Tender;
				if (tender != null && tender.CoalMass > 0)
				{
					var tenderCarriage = Singleton<CarriageManager>.instance.GetById(tender.ParentId);
					var targetCell = tender.GetFreeCellForCharacter(_character);
		            if( targetCell == null)
                        targetCell = tender.GetAnySlotCellForCharacter(_character);
                    // The coal amount is read again through the carriage's own Tender reference
                    // before the action is created.
                    if (targetCell != null && tenderCarriage.Tender.CoalMass > 0 && _character.AcceptToLoad) {
                        var moveAction = Planner.CollectFromTenderAction(_character, tenderCarriage, targetCell);
                        return moveAction;
                    }
				}
				return null;
			}
		}
	}
}
