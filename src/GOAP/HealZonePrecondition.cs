/*
 * Sends a weak or treated character to the carriage heal zone. It acts when HP is at most a
 * quarter of base HP, or when the character is UnderTreatment. It then returns a heal-zone action
 * for the character's current cell, provided the zone is enabled and within the character's
 * response range.
 */
using UnityEngine;

namespace GOAP
{
	/// <summary>
	/// Checks if should switch character behavior to Heal
	/// </summary>
	public class HealZonePrecondition : BasePrecondition<HealZonePrecondition>
	{
		private Character _character;

		public static HealZonePrecondition 	Instantiate	(Character character)
		{
			var precondition = SmartObject<HealZonePrecondition>.Allocate();
			precondition._character = character;
			return precondition;
		}

		protected override IAction NextActionInternal {
			get {
				// For example, with base HP 200 this triggers at HP 50 or less, whatever the
				// state.
				if (_character.Hp <= _character.BaseHp * 0.25f
					|| _character.PrimaryState == BaseState.Factory.UnderTreatment)
				{
					// This caps the UnderTreatment case at base HP. It also skips all work when
					// the CarriageManager singleton is null.
					if (_character.Hp <= _character.BaseHp && Singleton<CarriageManager>.instance != null)
					{
						var carriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
						if (carriage == null)
							Debug.LogWarning("Carriage is null in HealZonePrecondition for: "
                            			+ _character.Name + " IsAI: " + _character.IsAIControlled + " pId:" + _character.ParentId + " Id:" + _character.Id);
						// A null carriage is logged together with the character's name, AI flag
						// and ids, and the check then ends with null.
						if (carriage == null) return null;
						var healZone = carriage.HealZone;
						if (healZone == null) return null;

						if (healZone.IsInRange(_character.Position, _character.ResponseRange) && healZone.Enabled)
						{
							var cell = carriage.GetCellForPos(_character.Position);
							var healAction = Planner.UseHealZoneAction(_character, healZone, cell);
							return healAction;
						}
					}
				}
				return null;
			}
		}
	}
}
