/*
 * Snapshots how many player-owned characters exist at init, then completes while that count is
 * unchanged and fails once it drops. Both checks rescan the CharacterManager entities on each
 * call, and a count higher than the snapshot gives neither result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameLogic
{
	public class SaveCrewMission : BaseMission
	{
		private int _crewCount;

		protected SaveCrewMission() : base(EMissionType.AtLeastOneSurvive)
		{
		}

		public static SaveCrewMission Create()
		{
			return new SaveCrewMission();
		}

		protected override bool IsCompleteInternal()
		{
			int count = 0;

			List<Character> agents = Singleton<CharacterManager>.instance.Entities();
			foreach(Character agent in agents)
			{
				if (agent.IsOwnedByPlayer)
				{
					count++;
				}
			}

			bool success = (count == _crewCount);
			if(success)
			{
				this.State = BaseState.Factory.MissionSatisfied;
			}

			return success;
		}

		protected override bool IsFailedInternal()
		{
			int count = 0;

			List<Character> agents = Singleton<CharacterManager>.instance.Entities();
			foreach(Character agent in agents)
			{
				if(agent.IsOwnedByPlayer)
				{
					count++;
				}
			}

			bool failed = (count < _crewCount);
			if(failed)
			{
				this.State = BaseState.Factory.MissionFailed;
			}

			return failed;
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
			List<Character> agents = Singleton<CharacterManager>.instance.Entities();
			foreach(Character agent in agents)
			{
				if(agent.IsOwnedByPlayer)
				{
					// Adds to the field, so the snapshot assumes one init per instance; removed
					// characters are counted too.
					_crewCount++;
				}
			}
		}

		public override Sprite Icon
		{
			get { return null; }
		}
	}
}
