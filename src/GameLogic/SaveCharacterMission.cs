/*
 * Keeps one character alive and connected to the train. The character comes from Init, not from
 * the context, so without an Init call the mission fails. The complete and fail conditions are
 * exact opposites, so each pair of checks gives exactly one result.
 */
using UnityEngine;

namespace GameLogic
{
	public class SaveCharacterMission : BaseMission
	{
		private Character _character;

		protected SaveCharacterMission() : base(EMissionType.SaveCharacter)
		{
		}

		public static SaveCharacterMission Create()
		{
			return new SaveCharacterMission();
		}

		public void Init(Character character)
		{
			_character = character;
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
		}

		protected override bool IsCompleteInternal()
		{
			// Re-checked on every call; success sets MissionSatisfied, not MissionComplete.
			bool success = _character != null && _character.Hp > 0f && _character.IsConnectedToTrain;
			if(success)
			{
				this.State = BaseState.Factory.MissionSatisfied;
			}

			return success;
		}

		protected override bool IsFailedInternal()
		{
			bool character = _character == null || _character.Hp <= 0f || !_character.IsConnectedToTrain;
			if(character)
			{
				this.State = BaseState.Factory.MissionFailed;
			}

			return character;
		}

		public override Sprite Icon
		{
			get { return null; }
		}
	}
}
