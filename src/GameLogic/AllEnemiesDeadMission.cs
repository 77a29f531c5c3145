/*
 * Tracks a fight objective that completes once no enemy characters remain and the shared
 * RandomShooter reports complete, and fails once no non-enemy characters remain. Both checks
 * rescan the CharacterManager entity list on each call and skip removed characters. The completion
 * check also refreshes the localized caption with the enemy count. The icon is set once, at init,
 * from the mini-game's NPC organization.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameLogic
{
	public class AllEnemiesDeadMission : BaseMission
	{
		private Sprite _icon;

		protected AllEnemiesDeadMission() : base(EMissionType.AllEnemiesDead)
		{
		}

		public static AllEnemiesDeadMission Create()
		{
			return new AllEnemiesDeadMission();
		}

		protected override bool IsCompleteInternal()
		{
			// Once the mission is marked complete it returns early, so the caption is no longer
			// refreshed.
			if(this.State == BaseState.Factory.MissionComplete)
			{
				return true;
			}

			int enemies = 0;

			List<Character> entities = Singleton<CharacterManager>.instance.Entities();
			foreach(Character character in entities)
			{
				enemies += character.IsEnemy && !character.IsRemoved ? 1 : 0;
			}

			bool complete = (enemies == 0);

			// Zero enemies alone is not enough: RandomShooter must also be complete before State
			// changes or true is returned.
			bool allMiniGamesProcessed = RandomShooter.instance.Complete && complete;
			if(allMiniGamesProcessed)
			{
				this.State = BaseState.Factory.MissionComplete;
			}

			// One enemy uses a fixed singular string; otherwise the count replaces the
			// placeholder, e.g. 3 gives the localized "3 enemies left", so translations must keep
			// "{enemyCount}".
			MissionCaption = enemies == 1 ? "1 enemy left".Localize(ELCategory.GameLogic) : "{enemyCount} enemies left".Localize(ELCategory.GameLogic).Replace("{enemyCount}", enemies.ToString());

			return allMiniGamesProcessed;
		}

		protected override bool IsFailedInternal()
		{
			int crews = 0;

			List<Character> agents = Singleton<CharacterManager>.instance.Entities();
			foreach(Character agent in agents)
			{
				if(!agent.IsEnemy && !agent.IsRemoved)
				{
					crews++;
				}
			}

			bool failed = (crews == 0);
			if(failed)
			{
				this.State = BaseState.Factory.MissionFailed;
			}

			return failed;
		}

		public override Sprite Icon
		{
			get { return _icon; }
		}

		protected override void InitWithContextInternal(MissionContext context)
		{
			MiniGame miniGame = Singleton<MiniGameManager>.instance.GetById(context.miniGameID);
			// The icon stays null when the mini-game or its NPC is missing; an invalid
			// organization falls back to the Bandits icon.
			if(miniGame != null && miniGame.NPC != null)
			{
				if(miniGame.NPC.organization.IsValid)
				{
					_icon = miniGame.NPC.organization.Icon;
				}
				else
				{
					_icon = Factions.Bandits.Org.Icon;
				}
			}
		}
	}
}
