/*
 * Succeeds while any player-owned character exists and fails once no protagonist exists. Both
 * counts rescan the CharacterManager entities on every call, and removed characters are not
 * filtered out here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameLogic
{
	public class AtLeastOneSurviveMission : BaseMission
	{
		protected AtLeastOneSurviveMission() : base(EMissionType.AtLeastOneSurvive)
		{
		}

		public static AtLeastOneSurviveMission Create()
		{
			return new AtLeastOneSurviveMission();
		}

		protected override bool IsCompleteInternal()
		{
			int crews = 0;

			List<Character> agents = Singleton<CharacterManager>.instance.Entities();
			foreach(Character agent in agents)
			{
				if (agent.IsOwnedByPlayer)
				{
					crews++;
				}
			}

			// Sets MissionSatisfied rather than MissionComplete, and is re-evaluated on each call,
			// so it returns false again if the player-owned characters disappear.
			if(crews > 0)
			{
				this.State = BaseState.Factory.MissionSatisfied;
				return true;
			}


			return false;
		}

		protected override bool IsFailedInternal()
		{
			int protagonists = 0;

			List<Character> agents = Singleton<CharacterManager>.instance.Entities();
			foreach(Character agent in agents)
			{
				if(agent.IsProtagonist)
				{
					protagonists++;
				}
			}

			if(protagonists == 0)
			{
				this.State = BaseState.Factory.MissionFailed;
				return true;
			}

			return false;
		}

		public override Sprite Icon
		{
			get { return null; }
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
		}
	}
}
