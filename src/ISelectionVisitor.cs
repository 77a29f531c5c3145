/*
 * Visitor side of selection. It holds the acting PersonController and has one Select overload per
 * selectable kind, so the argument's static type picks the handler. Reset and Deselect clear
 * selection, and Deselect takes an onlyDead switch.
 */
using UnityEngine;

public interface ISelectionVisitor
{
    PersonController Actor
    {
        get;
        set;
    }

    void Reset();
    void Deselect(bool onlyDead = false);

    /// <summary>
    /// Double-click handling is on by default; pass false to skip it.
    /// </summary>
    void Select(PersonController person, bool handleDoubleClick = true);
    void Select(TurretController turret);
	void Select(BigTurretController turret);
    void Select(TransportController transport);
    void Select(TacticalPointController tacticalPoint);
    void Select(FixPointController fixPoint);
    void Select(FireController fire);
    void Select(TenderController tender);
    void Select(Ground ground);
    void Select(Building building);

	void Select(StationCarriageController carriage);

	void Select(EconomyItemController item); 
	void Select(BigItemController item);
	void Select(ChestController chest);
	void Select(EconomyPileController economyPile);

	void Select(WorldMapTownController worldMapTown);
	void Select(WorldMapNodeController worldMapNode);
	
	void Select(ButtonController button);
    
}
