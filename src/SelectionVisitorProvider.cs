/*
 * Hands out one lazily created, shared instance of each selection visitor type. The default
 * visitor depends on whether the world map is visible and then on the current scene type. Each
 * GetSelectionVisitor overload is chosen at compile time by the type of its second argument.
 * Before returning the shared instance, it writes the given person into Actor, and for some
 * overloads a turret or throwable as well. Because instances are reused, a caller holding an
 * earlier reference sees those values overwritten by the next request for the same visitor type.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class SelectionVisitorProvider
{
	/// <summary>
	/// Each cache field stays null until its visitor is first requested, then holds that one
	/// instance for every later request.
	/// </summary>
	private static ActionSceneSelectionVisitor _cachedActionSceneSelectionVisitor;

	/// <summary>
	/// Shared by the visible-world-map branch and the WorldMap scene type, so both return the same
	/// object.
	/// </summary>
	private static WorldMapSceneSelectionVisitor _cachedWorldmapSelectionVisitor;

	private static StationSceneSelectionVisitor _cachedStationSelectionVisitor;

	private static RepairButtonSelectionVisitor _cachedRepairButtonSelectionVisitor;

	private static HealButtonSelectionVisitor _cachedHealButtonSelectionVisitor;

	private static ThrowButtonSelectionVisitor _cachedThrowButtonSelectionVisitor;

	private static ExtinguishButtonSelectionVisitor _cachedExtinguishButtonSelectionVisitor;

	private static AttackButtonSelectionVisitor _cachedAttackButtonSelectionVisitor;

	private static MeleeAttackButtonSelectionVisitor _cachedMeleeAttackButtonSelectionVisitor;

	private static TurretAttackButtonSelectionVisitor _turretAttackButtonSelectionVisitor;

	/// <summary>
	/// Fallback for any scene type other than Action, WorldMap and Station.
	/// </summary>
	private static EmptySelectionVisitor _emptyActionVisitor;

	private static TurretSelectionVisitor _turretSelectionVisitor;

	private static RifleAbilitySelectionVisitor _rifleAbilitySelectionVisitor;

	private static BowAbilitySelectionVisitor _bowAbilitySelectionVisitor;

	private static MeleeAbilitySelectionVisitor _meleeAbilitySelectionVisitor;

	private static HealAbilitySelectionVisitor _healAbilitySelectionVisitor;

	public static ISelectionVisitor GetGetDefaultSelectionVisitor()
	{
		// The world map check comes before the scene type, so a world map shown over, say, a
		// Station scene gets the world map visitor rather than the station one.
		if (WorldMapSwitcher.Instance.IsVisible)
		{
			// The ?? with assignment creates the visitor on the first call and returns the cached
			// one afterwards; every getter in this class uses the same pattern.
			return _cachedWorldmapSelectionVisitor ?? (_cachedWorldmapSelectionVisitor = new WorldMapSceneSelectionVisitor());
		}
		switch (Game.SceneType)
		{
		case ESceneType.Action:
			return _cachedActionSceneSelectionVisitor ?? (_cachedActionSceneSelectionVisitor = new ActionSceneSelectionVisitor());
		case ESceneType.WorldMap:
			return _cachedWorldmapSelectionVisitor ?? (_cachedWorldmapSelectionVisitor = new WorldMapSceneSelectionVisitor());
		case ESceneType.Station:
			return _cachedStationSelectionVisitor ?? (_cachedStationSelectionVisitor = new StationSceneSelectionVisitor());
		default:
			return _emptyActionVisitor ?? (_emptyActionVisitor = new EmptySelectionVisitor());
		}
	}

	/// <summary>
	/// The command argument only selects this overload; the result is the shared repair visitor
	/// with its Actor replaced.
	/// </summary>
	public static RepairButtonSelectionVisitor GetSelectionVisitor(PersonController personController, RepairCommand command)
	{
		RepairButtonSelectionVisitor repairButtonSelectionVisitor = _cachedRepairButtonSelectionVisitor ?? (_cachedRepairButtonSelectionVisitor = new RepairButtonSelectionVisitor());
		// Assigning Actor on the shared instance also changes it for any earlier caller still
		// holding this visitor.
		repairButtonSelectionVisitor.Actor = personController;
		return repairButtonSelectionVisitor;
	}

	public static HealButtonSelectionVisitor GetSelectionVisitor(PersonController personController, CharacterHealCommand command)
	{
		HealButtonSelectionVisitor healButtonSelectionVisitor = _cachedHealButtonSelectionVisitor ?? (_cachedHealButtonSelectionVisitor = new HealButtonSelectionVisitor());
		healButtonSelectionVisitor.Actor = personController;
		return healButtonSelectionVisitor;
	}

	public static ThrowButtonSelectionVisitor GetSelectionVisitor(PersonController personController, ThrowCommand command)
	{
		ThrowButtonSelectionVisitor throwButtonSelectionVisitor = _cachedThrowButtonSelectionVisitor ?? (_cachedThrowButtonSelectionVisitor = new ThrowButtonSelectionVisitor());
		throwButtonSelectionVisitor.Actor = personController;
		// Prepare runs on every request, not just on creation, so the reused visitor is set up
		// with this command's Throwable instead of the previous one.
		throwButtonSelectionVisitor.Prepare(command.Throwable);
		return throwButtonSelectionVisitor;
	}

	public static ExtinguishButtonSelectionVisitor GetSelectionVisitor(PersonController personController, ExtinguishCommand command)
	{
		ExtinguishButtonSelectionVisitor extinguishButtonSelectionVisitor = _cachedExtinguishButtonSelectionVisitor ?? (_cachedExtinguishButtonSelectionVisitor = new ExtinguishButtonSelectionVisitor());
		extinguishButtonSelectionVisitor.Actor = personController;
		return extinguishButtonSelectionVisitor;
	}

	public static AttackButtonSelectionVisitor GetSelectionVisitor(PersonController personController, AttackCommand command)
	{
		AttackButtonSelectionVisitor attackButtonSelectionVisitor = _cachedAttackButtonSelectionVisitor ?? (_cachedAttackButtonSelectionVisitor = new AttackButtonSelectionVisitor());
		attackButtonSelectionVisitor.Actor = personController;
		return attackButtonSelectionVisitor;
	}

	public static MeleeAttackButtonSelectionVisitor GetSelectionVisitor(PersonController personController, MeleeAttackCommand command)
	{
		MeleeAttackButtonSelectionVisitor meleeAttackButtonSelectionVisitor = _cachedMeleeAttackButtonSelectionVisitor ?? (_cachedMeleeAttackButtonSelectionVisitor = new MeleeAttackButtonSelectionVisitor());
		meleeAttackButtonSelectionVisitor.Actor = personController;
		return meleeAttackButtonSelectionVisitor;
	}

	/// <summary>
	/// Unlike the command overloads, this one takes the turret controller directly and stores it
	/// next to the actor.
	/// </summary>
	public static TurretSelectionVisitor GetSelectionVisitor(PersonController personController, TurretController turret)
	{
		TurretSelectionVisitor turretSelectionVisitor = _turretSelectionVisitor ?? (_turretSelectionVisitor = new TurretSelectionVisitor());
		turretSelectionVisitor.Actor = personController;
		turretSelectionVisitor.TurretController = turret;
		return turretSelectionVisitor;
	}

	public static TurretAttackButtonSelectionVisitor GetSelectionVisitor(PersonController personController, TurretAttackCommand command)
	{
		TurretAttackButtonSelectionVisitor turretAttackButtonSelectionVisitor = _turretAttackButtonSelectionVisitor ?? (_turretAttackButtonSelectionVisitor = new TurretAttackButtonSelectionVisitor());
		turretAttackButtonSelectionVisitor.Actor = personController;
		// The turret comes from the command's turret field rather than from a parameter.
		turretAttackButtonSelectionVisitor.TurretController = command.turret;
		return turretAttackButtonSelectionVisitor;
	}

	/// <summary>
	/// The ability overloads below follow the same pattern: fetch or create the cached visitor and
	/// set only Actor.
	/// </summary>
	public static RifleAbilitySelectionVisitor GetSelectionVisitor(PersonController personController, RifleAbility ability)
	{
		RifleAbilitySelectionVisitor rifleAbilitySelectionVisitor = _rifleAbilitySelectionVisitor ?? (_rifleAbilitySelectionVisitor = new RifleAbilitySelectionVisitor());
		rifleAbilitySelectionVisitor.Actor = personController;
		return rifleAbilitySelectionVisitor;
	}

	public static BowAbilitySelectionVisitor GetSelectionVisitor(PersonController personController, BowAbility ability)
	{
		BowAbilitySelectionVisitor bowAbilitySelectionVisitor = _bowAbilitySelectionVisitor ?? (_bowAbilitySelectionVisitor = new BowAbilitySelectionVisitor());
		bowAbilitySelectionVisitor.Actor = personController;
		return bowAbilitySelectionVisitor;
	}

	public static MeleeAbilitySelectionVisitor GetSelectionVisitor(PersonController personController, MeleeAbility ability)
	{
		MeleeAbilitySelectionVisitor meleeAbilitySelectionVisitor = _meleeAbilitySelectionVisitor ?? (_meleeAbilitySelectionVisitor = new MeleeAbilitySelectionVisitor());
		meleeAbilitySelectionVisitor.Actor = personController;
		return meleeAbilitySelectionVisitor;
	}

	public static HealAbilitySelectionVisitor GetSelectionVisitor(PersonController personController, HealAbility ability)
	{
		HealAbilitySelectionVisitor healAbilitySelectionVisitor = _healAbilitySelectionVisitor ?? (_healAbilitySelectionVisitor = new HealAbilitySelectionVisitor());
		healAbilitySelectionVisitor.Actor = personController;
		return healAbilitySelectionVisitor;
	}
}
