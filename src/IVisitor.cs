/*
 * Visitor applied to visited objects. Init binds it to a PersonController actor, and it exposes a
 * turret and a drag-start flag. It has one Visit overload per object kind, so the argument's
 * static type chooses the handler. Deselect and Reset both take an onlyDead switch that defaults
 * to false.
 */
using UnityEngine;

public interface IVisitor
{
	bool EmulateDragStart
	{
		get;
	}

	TurretController Turret
	{
		get;
	}
	PersonController GetActor();
	void Init(PersonController actor);
	void Deselect(bool onlyDead = false);
	void Reset(bool onlyDead = false);

	void Visit(PersonController person);

	void Visit(TacticalPointController tacticalPoint);

	void Visit(TransportController transport);

	void Visit(CarriageCellInfo cellInfo);
	void Visit(HealZoneSlotCellInfo cellInfo);

	void Visit(JointController joint);

	void Visit(FixPointController fixPoint);

	void Visit(FireController fire);

	void Visit(TenderController tender);

    void Visit(HealZoneController healZone);

    void Visit(TurretController turret);

	void Visit(BigTurretController turret);

	void Visit(Ground ground);

	void Visit(Building building);

	void Visit(StationCarriageController carriage);

	void Visit(ButtonController button);

	void Visit(EconomyItemController item);

	void Visit(BigItemController item);

	void Visit(ChestController chest);

	void Visit(EconomyPileController economyPile);

	void Visit(WorldMapTownController worldMapTown);

	void Visit(WorldMapNodeController worldMapNode);
}
