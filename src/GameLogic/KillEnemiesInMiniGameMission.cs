/*
 * Counts kills in one mini-game. Init sums the enemies placed on all of its waypoint nodes and
 * subscribes to CharacterManager kill events, and each kill of a character tagged with that
 * mini-game id raises a capped counter. Completion compares the counter with the total and updates
 * a remaining/total caption. Failure comes when no live player-owned character remains, and it
 * drops the kill subscription. The totals are exposed for display.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameLogic
{
	public class KillEnemiesInMiniGameMission : BaseMission
	{
		private int _enemiesInMiniGame;
		private int _miniGameId;
		private int _killedEnemies;
		private Sprite _icon;

		protected KillEnemiesInMiniGameMission() : base(EMissionType.KillEnemiesInMiniGame)
		{
		}

		public static KillEnemiesInMiniGameMission Create()
		{
			return new KillEnemiesInMiniGameMission();
		}

		/// <summary>
		/// The total is added to and the handler is added on each call, so one init per instance is
		/// expected.
		/// </summary>
		protected override void InitWithContextInternal(MissionContext context)
		{
			_miniGameId = context.miniGameID;
			MiniGame miniGame = Singleton<MiniGameManager>.instance.GetById(context.miniGameID);
			if(miniGame != null)
			{
				WaypointNode[] allNodes = miniGame.AllNodes;
				foreach(WaypointNode node in allNodes)
				{
					_enemiesInMiniGame += node.enemies.Count;
				}

				if (miniGame.NPC != null)
				{
					if (miniGame.NPC.organization.IsValid)
					{
						_icon = miniGame.NPC.organization.Icon;
					}
					else
					{
						_icon = Factions.Bandits.Org.Icon;
					}
				}
			}

			// Subscribed even when the mini-game is missing; kills are then ignored, since the
			// total is 0 and the cap blocks counting.
			Singleton<CharacterManager>.instance.OnCharacterKilled += OnRemoveCharacter;
		}

		private void OnRemoveCharacter(Character character)
		{
			// The cap keeps the counter from passing the total, which the equality check in
			// IsCompleteInternal relies on.
			if(character.MiniGameData != null && character.MiniGameData.MiniGameId == _miniGameId
				&& _killedEnemies < _enemiesInMiniGame)
			{
				_killedEnemies++;
			}
		}

		protected override bool IsCompleteInternal()
		{
			if(this.State == BaseState.Factory.MissionComplete)
			{
				return true;
			}

			// Uses equality; counted kills are capped at the total. An empty or missing
			// mini-game has a total of 0 and completes at once.
			bool complete = _enemiesInMiniGame == _killedEnemies;
			if(complete)
			{
				this.State = BaseState.Factory.MissionComplete;
			}

			// Shows remaining over total; e.g. 5 enemies with 2 killed gives "3/5".
			MissionCaption = string.Format("{0}/{1}", _enemiesInMiniGame - _killedEnemies, _enemiesInMiniGame);

			return complete;
		}

		protected override bool IsFailedInternal()
		{
			int crews = 0;

			List<Character> agents = Singleton<CharacterManager>.instance.Entities();
			foreach(Character agent in agents)
			{
				if(agent.IsOwnedByPlayer && !agent.IsRemoved)
				{
					crews++;
				}
			}

			bool failed = (crews == 0);
			if (failed)
			{
				// Unsubscribing here stops kill counting after failure.
				Singleton<CharacterManager>.instance.OnCharacterKilled -= OnRemoveCharacter;
				this.State = BaseState.Factory.MissionFailed;
			}

			return failed;
		}

		#region Properties

		public override Sprite Icon
		{
			get { return _icon; }
		}

		public int TotalOfEnemies
		{
			get { return _enemiesInMiniGame; }
		}

		public int EnemiesKilled
		{
			get { return _killedEnemies; }
		}
		#endregion
	}
}
