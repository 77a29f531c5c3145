/*
 * Hands out the action visitor for the current context: a scene default, a visitor per ability or
 * per command type, or the turret visitor. Each visitor is created on first request and then
 * reused, so callers of one type always share an instance. State set on it, such as the throwable
 * or turret controller, is overwritten by the next request. The default and person lookups share
 * the same cached fields per scene.
 */
using System;

public static class ActionVisitorProvider
{
	#region Cached
	
	/// <summary>
	/// The action-scene field serves both the default and the person lookups. The turret visitor, a
	/// subclass of the action-scene visitor, has its own cache.
	/// </summary>
	private static ActionSceneActionVisitor _cachedPersonActionVisitor;
	private static WorldMapSceneActionVisitor _cachedWorldMapSceneActionVisitor;
	private static TurretActionVisitor _turretActionVisitor;
	private static StationSceneActionVisitor _cachedStationSceneActionVisitor;
	private static EmptyActionVisitor _emptyActionVisitor;

	/// <summary>
	/// One lazily built instance per ability type. The PersonController and ability arguments do
	/// not affect which instance is returned.
	/// </summary>
	private static BowAbilityActionVisitor _bowAbilityActionVisitor;
	private static RifleAbilityActionVisitor _rifleAbilityActionVisitor;
	private static MeleeAbilityActionVisitor _meleeAbilityActionVisitor;
	private static HealAbilityActionVisitor _healAbilityActionVisitor;

	private static RepairButtonActionVisitor _repairButtonActionVisitor;
	private static HealButtonActionVisitor _healButtonActionVisitor;
	private static ThrowButtonActionVisitor _throwActionVisitor;
	private static ExtinguishButtonActionVisitor _extinguishButtonActionVisitor;
	private static AttackButtonActionVisitor _attackButtonActionVisitor;
	private static MeleeAttackButtonActionVisitor _meleeAttackButtonActionVisitor;

	private static TurretAttackButtonActionVisitor _turretAttackButtonActionVisitor;
	
	
	#endregion

	public static IActionVisitor GetDefaultActionVisitor()
	{
		// The worldMapTest debug flag with a visible switcher overrides the scene type, and
		// returns the same cached world-map visitor as the WorldMap case.
		if (SpecialModifiersDebugFlags.Context.worldMapTest && WorldMapSwitcher.Instance.IsVisible)
		{
			return _cachedWorldMapSceneActionVisitor ?? (_cachedWorldMapSceneActionVisitor = new WorldMapSceneActionVisitor());
		}

		switch (Game.SceneType)
		{
			case ESceneType.Action: return _cachedPersonActionVisitor ?? (_cachedPersonActionVisitor = new ActionSceneActionVisitor());

			case ESceneType.Station: return _cachedStationSceneActionVisitor ?? (_cachedStationSceneActionVisitor = new StationSceneActionVisitor());

			case ESceneType.WorldMap: return	_cachedWorldMapSceneActionVisitor ?? (_cachedWorldMapSceneActionVisitor = new WorldMapSceneActionVisitor());

			// Any other scene type gets the shared empty visitor. Every Interact on it is the base
			// no-op.
			default: return _emptyActionVisitor ?? (_emptyActionVisitor = new EmptyActionVisitor());
		}
	}

	/// <summary>
	/// Differs from the default lookup only on the world map, where a selected person gets the
	/// empty visitor instead of the world-map visitor.
	/// </summary>
	public static IActionVisitor GetActionVisitor(PersonController personController)
	{
		switch (Game.SceneType)
		{
			case ESceneType.Action: return _cachedPersonActionVisitor ?? (_cachedPersonActionVisitor = new ActionSceneActionVisitor());
			case ESceneType.Station: return _cachedStationSceneActionVisitor ?? (_cachedStationSceneActionVisitor = new StationSceneActionVisitor());
			case ESceneType.WorldMap: return _emptyActionVisitor ?? (_emptyActionVisitor = new EmptyActionVisitor());
			default: return _emptyActionVisitor ?? (_emptyActionVisitor = new EmptyActionVisitor());
		}
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, BowAbility ability)
	{
		return _bowAbilityActionVisitor ?? (_bowAbilityActionVisitor = new BowAbilityActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, RifleAbility ability)
	{
		return _rifleAbilityActionVisitor ?? (_rifleAbilityActionVisitor = new RifleAbilityActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, MeleeAbility ability)
	{
		return _meleeAbilityActionVisitor ?? (_meleeAbilityActionVisitor = new MeleeAbilityActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, HealAbility ability)
	{
		return _healAbilityActionVisitor ?? (_healAbilityActionVisitor = new HealAbilityActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, TNTAbility ability)
	{
		// No visitor exists for the TNT ability; callers receive null.
		return null;
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, ThrowCommand command)
	{
		// The shared instance has its Throwable replaced on every call, so only the most recently
		// requested throwable is kept.
		ThrowButtonActionVisitor v = _throwActionVisitor ?? (_throwActionVisitor = new ThrowButtonActionVisitor());
		v.Throwable = command.Throwable;
		return v;
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, RepairCommand command)
	{
		return _repairButtonActionVisitor ?? (_repairButtonActionVisitor = new RepairButtonActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, CharacterHealCommand command)
	{
		return _healButtonActionVisitor ?? (_healButtonActionVisitor = new HealButtonActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, ExtinguishCommand command)
	{
		return _extinguishButtonActionVisitor ?? (_extinguishButtonActionVisitor = new ExtinguishButtonActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, AttackCommand command)
	{
		return _attackButtonActionVisitor ?? (_attackButtonActionVisitor = new AttackButtonActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, MeleeAttackCommand command)
	{
		return _meleeAttackButtonActionVisitor ?? (_meleeAttackButtonActionVisitor = new MeleeAttackButtonActionVisitor());
	}

	public static IActionVisitor GetActionVisitor(TurretController turretController)
	{
		// The shared turret visitor is re-pointed at the given controller on every call.
		TurretActionVisitor v = _turretActionVisitor ?? (_turretActionVisitor = new TurretActionVisitor());
		v.TurretController = turretController;
		return v;
	}

	public static IActionVisitor GetActionVisitor(PersonController personController, TurretAttackCommand command)
	{
		return _turretAttackButtonActionVisitor ?? (_turretAttackButtonActionVisitor = new TurretAttackButtonActionVisitor());
	}
}
