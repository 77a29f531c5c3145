/*
 * Switches the character to a given behavior as soon as any enemy listed for it targets the
 * character's id. The scan stops at the first match, and null is returned when no enemy targets
 * it.
 */
using System.Collections.Generic;

namespace GOAP
{
	public class OnAttackedPrecondition : BasePrecondition<OnAttackedPrecondition>
	{
		private Character _character;
		/// <summary>
		/// The behavior to switch to, fixed when Instantiate is called.
		/// </summary>
		private ECharacterBehavior _newBehavior;

		public static OnAttackedPrecondition Instantiate(Character character, ECharacterBehavior newBehavior)
		{
			var precondition = SmartObject<OnAttackedPrecondition>.Allocate();
			precondition._newBehavior = newBehavior;
			precondition._character = character;

			return precondition;
		}

		protected override IAction NextActionInternal
		{
			get
			{
				List<Character> enemies = Singleton<CharacterManager>.instance.GetAllEnemiesForCharacter(_character);
				for (int i = 0; i < enemies.Count; i++)
				{
					// Matching is by id only, so any enemy whose TargetId equals this character's
					// id triggers the switch.
					if (enemies[i].TargetId == _character.Id)
					{
						return SwitchBehaviorAction.Instantiate(_character, _newBehavior);
					}
				}
				return null;
			}
		}
	}
}
