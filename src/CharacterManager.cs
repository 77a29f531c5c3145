/*
 * Tracks characters in the entity manager and answers team and spatial queries on them: nearest
 * enemy or ally by squared distance, visibility through cell attack sectors, passengers, traders
 * and their trade modifiers, and mass per carriage. New characters are handed to the GOAP planner
 * with a role chosen by side and highest skill. Death takes two steps: KillCharacter sets
 * PrepareDeath, frees the train cell and removes the character from the planner. The per-entity
 * update then adds to AfterDeathTime, and once AfterDeathTimer is reached, _destroyCharacter
 * removes and destroys the character.
 */
using System.Collections.Generic;
using GOAP;
using UnityEngine;

public class CharacterManager : EntityManager<Character, CharacterManager, CharacterContext>
{
	/// <summary>
	/// Shared scratch list, cleared at the start of GetNearestEnemyInCarriage so it only holds that
	/// call's candidates.
	/// </summary>
	private readonly List<Character> _charactersTmp = new List<Character>();

	public bool CanSelectCharacters { get; set; }

	public OnCharacterAdd OnAddCharacter { get; set; }

	public OnCharacterRemove OnCharacterKilled { get; set; }


	public CharacterManager()
	{
		TypedModel<CharacterContext, Character>.InitId(0);
		CanSelectCharacters = true;
	}

	public Character HeroCharacter()
	{
		Person hero = Game.personPool.Hero();
		return hero != null ? hero.character : null;
	}

	/// <summary>
	/// Characters use half the base destroy distance, e.g. a base of 100 gives 50.
	/// </summary>
	protected override float GetEntityDestroyDistance()
	{
		return base.GetEntityDestroyDistance() * 0.5f;
	}
		
	public int GetCharactersBySideCount(ESide side)
	{
		int count = 0;
		foreach (var character in Entities())
		{
			if (character.Side == side)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Candidates are non-removed characters on the same carriage (same ParentId) from the other
	/// side; a single candidate is returned without measuring.
	/// </summary>
	public Character GetNearestEnemyInCarriage(Character character)
	{
		_charactersTmp.Clear();
		foreach (var entity in _entitiesMap.Values)
		{
			if (entity != null &&
			    entity.ParentId == character.ParentId &&
			    !entity.IsRemoved &&
			    entity.IsEnemy != character.IsEnemy)
			{
				_charactersTmp.Add(entity);
			}
		}
		if (_charactersTmp.Count > 0)
		{
			if (_charactersTmp.Count == 1)
			{
				return _charactersTmp[0];
			}
			Character result = null;
			float minDistance = float.MaxValue;
			for (int i = 0; i < _charactersTmp.Count; i++)
			{
				Character candidate = _charactersTmp[i];
				if (candidate.IsEnemy == character.IsEnemy)
				{
					Debug.LogWarning("Must not be here");
					continue;
				}
				var distance = Vector3.SqrMagnitude(candidate.Position - character.Position);
				// With <= a tie goes to the later candidate in the list.
				if (distance <= minDistance)
				{
					result = candidate;
					minDistance = distance;
				}
			}
			return result;
		}
		return null;

	}

	/// <summary>
	/// The search radius starts at responseRange squared (2 gives 4) and shrinks to each accepted
	/// hit. Visibility is tested from the asking character's cell: the enemy must lie in one of its
	/// sectors, and window sectors are excluded when the enemy is off the carriage and the
	/// character is not standing.
	/// </summary>
	public Character GetNearestEnemyInRange(Character character, float responseRange)
	{
		Character result = null;
		float minDist = responseRange * responseRange;
		foreach (var entity in Entities())
		{
			if (entity.IsEnemy == character.IsEnemy)
				continue;
			
			float dist = Vector3.SqrMagnitude(character.Position - entity.Position);
			if (dist < minDist)
			{
				var cell = CarriageManager.instance.FindCurrentCell(character);
				if (cell != null &&
				    cell.IsInSector(entity.Position, !entity.IsConnectedToCarriage && !character.IsStanding))
				{
					result = entity;
					minDist = dist;
				}
			}
		}
		return result;
	}

	public List<Character> GetPassengersInTrain()
	{
		List<Character> passengers = new List<Character>();
		foreach (var entity in Entities())
		{
			if (entity != null && entity.IsConnectedToCarriage && entity.IsPassenger)
			{
				passengers.Add(entity);
			}
		}
		return passengers;
	}

	/// <summary>
	/// Traders are player-controlled crew members with a trade skill level above zero.
	/// </summary>
	public List<Character> GetTraders()
	{
		List<Character> traders = new List<Character>();
		foreach (var entity in Entities())
		{
			if (entity != null && 
				!entity.IsAIControlled && 
				entity.IsCrewMember && 
				entity.TradeSkill.SkillLevel > 0)
			{
				traders.Add(entity);
			}
		}
		return traders;
	}

	/// <summary>
	/// With no traders the economy default is used. Two traders with penalties 0.2 and 0.5 are
	/// sorted in descending order by AmortizationComparator, so 0.5 is returned.
	/// </summary>
	public float GetAmortizationPenalty()
	{
		float result = SpecialModifiersEconomy.Context.amortizationPenalty;
		List<Character> traders = GetTraders();
		if (traders.Count > 0)
		{
			if (traders.Count == 1)
			{
				return traders[0].TradeSkill.AmortizationPenalty;
			}
			// The comparators give a consistent ordering, so the first trader holds the extreme
			// value.
			traders.Sort(AmortizationComparator);
			return traders[0].TradeSkill.AmortizationPenalty;
		}
		return result;
	}

	/// <summary>
	/// Sorting is ascending, so with coefficients 1.2 and 0.9 the result is 0.9; with no traders it
	/// is 1.
	/// </summary>
	public float GetLootAmountCoefficient()
	{
		float result = 1f;
		List<Character> traders = GetTraders();
		if (traders.Count > 0)
		{
			if (traders.Count == 1)
			{
				return traders[0].TradeSkill.LootAmountCoefficient;
			}
			traders.Sort(LootAmountComparator);
			return traders[0].TradeSkill.LootAmountCoefficient;
		}
		return result;
	}

	/// <summary>
	/// Ascending sort as well: coefficients 1.1 and 1.3 give 1.1; with no traders the economy
	/// minimum is used.
	/// </summary>
	public float GetTradeSkillModifier()
	{
		float result = SpecialModifiersEconomy.Context.defaultCharacterMinTradeSkillModifier;
		List<Character> traders = GetTraders();
		if (traders.Count > 0)
		{
			if (traders.Count == 1)
			{
				return traders[0].TradeSkill.TradeSkillCoefficient;
			}
			traders.Sort(TradeSkillComparator);
			return traders[0].TradeSkill.TradeSkillCoefficient;
		}
		return result;
	}

	private static int TradeSkillComparator(Character lhs, Character rhs)
	{
		return lhs.TradeSkill.TradeSkillCoefficient.CompareTo(rhs.TradeSkill.TradeSkillCoefficient);
	}

	/// <summary>
	/// Operands are swapped compared with the other two comparators, which makes this sort
	/// descending.
	/// </summary>
	private static int AmortizationComparator(Character lhs, Character rhs)
	{
		return rhs.TradeSkill.AmortizationPenalty.CompareTo(lhs.TradeSkill.AmortizationPenalty);
	}

	private static int LootAmountComparator(Character lhs, Character rhs)
	{
		return lhs.TradeSkill.LootAmountCoefficient.CompareTo(rhs.TradeSkill.LootAmountCoefficient);
	}

	/// <summary>
	/// Selects by matching IsAIControlled rather than side, excludes the character itself, and
	/// returns every match within the inclusive radius, unsorted.
	/// </summary>
	public List<Character> GetNearestAllyInRange(Character character, float range)
	{
		Vector3 pos = character.Position;
		bool isAIControlled = character.IsAIControlled;
		List<Character> result = new List<Character>();
		float sqrRes = range * range;
		foreach (var entity in Entities())
		{
			if (entity != character &&
				entity.IsAIControlled == isAIControlled &&
				Vector3.SqrMagnitude(entity.Position - pos) <= sqrRes)
			{
				result.Add(entity);
			}
		}
		return result;
	}

	/// <summary>
	/// Skips the caller, characters on a carriage, and those whose IsEnemy equals the isEnemy
	/// argument. The radius is inclusive and shrinks to each hit, so the closest match wins.
	/// </summary>
	public Character GetNearestInRange(Character character, float responseRange, bool isEnemy, bool excludeSupporters)
	{
		Vector3 pos = character.Position;
		Character result = null;
		float sqrRes = responseRange * responseRange;
		foreach (var entity in Entities())
		{
			if (entity == character)
				continue;

			if (entity.IsConnectedToCarriage)
				continue;

			if (entity.IsEnemy == isEnemy)
				continue;

			if (entity.IsSupporter &&
				excludeSupporters)
				continue;

			float dist = Vector3.SqrMagnitude(pos - entity.Position);
			if (dist <= sqrRes)
			{
				result = entity;
				sqrRes = dist;
			}
		}
		return result;
	}

	/// <summary>
	/// Unlike GetNearestEnemyInRange, this uses the enemy's cell and checks that the asking
	/// character's position falls in one of that cell's sectors.
	/// </summary>
	public Character GetNearestVisibleEnemyInRange(Character character, float responseRange)
	{
		Vector3 pos = character.Position;
		Character result = null;
		float minDist = responseRange * responseRange;
		foreach (var entity in Entities())
		{
			if (entity.IsEnemy == character.IsEnemy)
				continue;
			
			float dist = Vector3.SqrMagnitude(pos - entity.Position);
			if (dist < minDist)
			{
				var cell = CarriageManager.instance.FindCurrentCell(entity);
				if (cell != null &&
				    cell.IsInSector(pos, !entity.IsConnectedToCarriage && !character.IsStanding))
				{
					result = entity;
					minDist = dist;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Distance ignores height. Enemies off any carriage qualify by distance alone; those on a
	/// carriage must also pass their cell's sector test and lie within half of attackSector from
	/// the character's Direction (90 allows 45 degrees either way).
	/// </summary>
	public Character GetNearestVisibleEnemyInRangedSector(Character character, float responseRange, float attackSector)
	{
		Vector3 pos = character.Position;
		Character result = null;
		float minDist = responseRange * responseRange;
		bool isEnemy = character.IsEnemy;
		foreach (var entity in Entities())
		{
			if (entity.IsEnemy == isEnemy)
				continue;
			
			Vector3 diff = entity.Position - pos;
			diff.y = 0f;
			float dist = Vector3.SqrMagnitude(diff);
			if (dist < minDist)
			{
				if (entity.IsConnectedToCarriage)
				{
					var cell = CarriageManager.instance.FindCurrentCell(entity);
					if (!cell.IsInSector(entity.Position, !entity.IsConnectedToCarriage && !character.IsStanding))
						continue;

					float deviation = Vector3.Angle(character.Direction, diff);
					if (deviation > attackSector * 0.5f)
					{
						continue;
					}
				}
				result = entity;
				minDist = dist;
			}
		}
		return result;
	}

	/// <summary>
	/// Sums Mass over characters whose ParentId matches; 0 when none do.
	/// </summary>
	public float Mass(int parentId)
	{
		float mass = 0;
		foreach (var entity in Entities())
		{
			if (entity.ParentId == parentId)
			{
				mass += entity.Mass;
			}
		}
		return mass;
	}

	/// <summary>
	/// Listeners are notified before planning. Enemies get HealAI or FixAI when that is their
	/// highest skill, otherwise CaptureTrain; all others are set Idle. Without a planner no role is
	/// assigned.
	/// </summary>
	protected override void OnAdd(Character entity)
	{
        if (OnAddCharacter != null)
        {
			OnAddCharacter(entity);
        }
		if (Planner.instance != null)
		{
			if (entity.IsEnemy)
			{
				ESkillKind highestSkillKind = entity.GetHighestSkillKind();
				if (highestSkillKind == ESkillKind.Heal)
				{
					Planner.instance.HealAI(entity);
				}
				else if (highestSkillKind == ESkillKind.Fix)
				{
					Planner.instance.FixAI(entity);
				}
				else
				{
					Planner.instance.CaptureTrain(entity);
				}
			}
			else
			{
				Planner.instance.Idle(entity);
			}
		}
	}

	/// <summary>
	/// Example: with AfterDeathTimer 2 and dt 0.5, the character is destroyed on the fourth update
	/// after entering PrepareDeath.
	/// </summary>
	protected override void CustomEntityUpdate(Character character, float dt)
	{
		if (character.PrimaryState == BaseState.Factory.PrepareDeath)
		{
			character.AfterDeathTime += dt;
			if (character.AfterDeathTime >= character.AfterDeathTimer)
			{
				_destroyCharacter(character);
			}
		}
	}

	public List<Character> GetAllEnemiesForCharacter(Character character)
	{
		List<Character> result = new List<Character>();
		foreach (var entity in Entities())
		{
			if (entity.IsEnemy != character.IsEnemy)
			{
				result.Add(entity);
			}
		}
		return result;
	}

	/// <summary>
	/// The current target is the starting choice unless it is gone or dying, and only entities
	/// below full relative HP can replace it. Candidates must be off the carriage, alive, on the
	/// caller's side, free of another doctor, and at a tactical point the caller can reach.
	/// </summary>
	public Character GetWeekestPatient(Character character)
	{
		bool hasTarget = character.TargetId != -1;
		Character result = null;
		float weekestHp = 1f;
		if (hasTarget)
		{
			Character target = GetById(character.TargetId);
			// A TargetId that is no longer registered gives null and is skipped.
			if (target != null && !target.IsPreparingToDeath)
			{
				result = target;
				weekestHp = result.RelativeHp;
			}
		}
		foreach (var entity in Entities())
		{
			if (entity == character || 
				entity.IsConnectedToCarriage || 
				entity.IsPreparingToDeath)
			{
				continue;
			}
			TacticalPoint tacticalPoint = TacticalPointManager.instance.IsAttachedToTacticalPointOfKind(entity, 
				ETacticalPointKind.All);
			if (tacticalPoint == null)
			{
				continue;
			}
			var tpObj = character.MiniGameData.MiniGameRequestable;
			if (!tpObj.IsAccessible(character, tacticalPoint))
			{
				continue;
			}
			if (entity.DoctorId != -1 && entity.DoctorId != character.Id)
			{
				continue;
			}
			if (entity.IsEnemy == character.IsEnemy)
			{
				float tmp = entity.RelativeHp;
				if (tmp < weekestHp)
				{
					// A better patient must be weaker by more than patientSwitchThreshold. With
					// threshold 0.1 and a current 0.5, a candidate at 0.45 is ignored and one at
					// 0.35 replaces it.
					if (result == null ||
						result.RelativeHp - entity.RelativeHp> SpecialModifiersCharacter.Context.patientSwitchThreshold)
					{
						result = entity;
						weekestHp = entity.RelativeHp;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Listeners and the person pool are told first, while the character still has its old state.
	/// The driver seat is cleared if this character held it; removal from the manager happens later
	/// in CustomEntityUpdate.
	/// </summary>
	public void KillCharacter(Character character)
	{
		if (OnCharacterKilled != null)
		{
			OnCharacterKilled(character);
		}
		if (Game.personPool != null)
		{
			Game.personPool.OnCharacterKilled(character);
		}
		character.PrimaryState = BaseState.Factory.PrepareDeath;
		character.PrepareDestroy();
		if (Train.userTrain != null &&
		    character.IsConnectedToCarriage)
		{
			Train.userTrain.ReleaseOccupiedCell(character);
			if (character == Train.userTrain.Driver)
			{
				Train.userTrain.Driver = null;
			}
		}
		if (GOAP.Planner.instance != null)
		{
			GOAP.Planner.instance.Remove(character);
		}
	}

	/// <summary>
	/// Death is set before Remove and Destroy, and the planner entry and train cell are released
	/// first so nothing points at a destroyed character.
	/// </summary>
	private void _destroyCharacter(Character character)
	{
		if (Planner.instance != null)
		{
			Planner.instance.Remove(character);
		}
		if (character.IsConnectedToCarriage &&
			Train.userTrain != null)
		{
			Train.userTrain.ReleaseOccupiedCell(character);
		}
		character.PrimaryState = BaseState.Factory.Death;
		_entitiesDirty = true;
		Remove(character);
		character.Destroy();
	}

	[System.ObsoleteAttribute("Use Train.userTrain.Driver instead", true)]
	public Character GetLocomotiveOperator()
	{
		Carriage loc = Train.userTrain.Locomotive;
		if (loc == null)
		{
			return null;
		}
		int locId = loc.Id;
		int tenderId = -1;
		if (Train.userTrain.Tender != null)
		{
			// The tender's ParentId is matched as a second carriage id; with no tender the
			// locomotive id is used twice.
			tenderId = Train.userTrain.Tender.ParentId;
		}
		else
		{
			tenderId = locId;
		}
		foreach (var entity in Entities())
		{
			if (entity != null)
			{
				if (entity.ParentId == locId ||
				    entity.ParentId == tenderId)
				{
					if (!entity.IsEnemy && entity.IsCrewMember)
					{
						return entity;
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Characters whose UID has no person in the pool are destroyed; the count is read once before
	/// the loop starts.
	/// </summary>
	public void DestroyNonPersonCharacters()
	{
		List<Character> entities = Entities();
		for (int i = 0, n = entities.Count; i < n; i++)
		{
			Character character = entities[i];
			if (!Game.personPool.PersonExists(character.UID))
			{
				_destroyCharacter(character);
			}
		}
	}
}
