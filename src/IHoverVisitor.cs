/*
 * Hover highlighting by double dispatch: IHoverable declares HoverStart, Hover and HoverEnd taking
 * this visitor, and each hoverable type has a matching triple of overloads here. OnEnter, OnExit
 * and Reset sit outside the per-type triples and act on the visitor itself. The generic
 * HoverableComponent overloads take the renderers to highlight along with HoverOptions.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Отвечает за подсветку объектов
/// </summary>
public interface IHoverVisitor
{
    /// <summary>
    /// Visitor-level hooks with no target, apart from the per-type start, hover and end calls
    /// below.
    /// </summary>
    void OnEnter();
    void OnExit();
    void Reset();

    /// <summary>
    /// Each target type follows a start, hover, end order; adding a hoverable type means adding all
    /// three overloads here and in every implementing visitor.
    /// </summary>
    void HoverStart(PersonController person);
    /// <summary>
    /// IHoverable.Hover receives InputOptions, but none of the per-type Hover overloads here take
    /// them.
    /// </summary>
    void Hover(PersonController person);
    void HoverEnd(PersonController person);
    void HoverStart(TransportController transport);
    void Hover(TransportController transport);
    void HoverEnd(TransportController transport);
    void HoverStart(FixPointController fixPointController);
    void Hover(FixPointController fixPointController);
    void HoverEnd(FixPointController fixPointController);
    void HoverStart(FireController fireController);
    void Hover(FireController fireController);
    void HoverEnd(FireController fireController);
    void HoverStart(TenderController tenderController);
    void Hover(TenderController tenderController);
    void HoverEnd(TenderController tenderController);
    void HoverStart(StationCarriageController carriage);
    void Hover(StationCarriageController carriage);
    void HoverEnd(StationCarriageController carriage);
    void HoverStart(TurretController turret);
    void Hover(TurretController turret);
    void HoverEnd(TurretController turret);
    void HoverStart(BigTurretController turret);
    void Hover(BigTurretController turret);
    void HoverEnd(BigTurretController turret);
    void HoverStart(TacticalPointController tacticalPoint);
    void Hover(TacticalPointController tacticalPoint);
    void HoverEnd(TacticalPointController tacticalPoint);
    /// <summary>
    /// CharacterLobbyView gets its own triple, separate from the PersonController overloads above.
    /// </summary>
    void HoverStart(CharacterLobbyView person);
    void Hover(CharacterLobbyView person);
    void HoverEnd(CharacterLobbyView person);
    void HoverStart(EconomyItemController itemController);
    void Hover(EconomyItemController itemController);
    void HoverEnd(EconomyItemController itemController);
    void HoverStart(BigItemController itemController);
    void Hover(BigItemController itemController);
    void HoverEnd(BigItemController itemController);
    void HoverStart(EconomyPileController itemController);
    void Hover(EconomyPileController itemController);
    void HoverEnd(EconomyPileController itemController);
    void HoverStart(ChestController itemController);
    void Hover(ChestController itemController);
    void HoverEnd(ChestController itemController);
    void HoverStart(Ground ground);
    void Hover(Ground ground);
    void HoverEnd(Ground ground);
    void HoverStart(Building building);
    void Hover(Building building);
    void HoverEnd(Building building);
    /// <summary>
    /// Cell-info targets for heal zone slots and carriage cells use the same three-call pattern as
    /// the controllers.
    /// </summary>
    void HoverStart(HealZoneSlotCellInfo cellInfo);
    void Hover(HealZoneSlotCellInfo cellInfo);
    void HoverEnd(HealZoneSlotCellInfo cellInfo);
    void HoverStart(CarriageCellInfo cellInfo);
    void Hover(CarriageCellInfo cellInfo);
    void HoverEnd(CarriageCellInfo cellInfo);
    void HoverStart(HealZoneController healZone);
    void Hover(HealZoneController healZone);
    void HoverEnd(HealZoneController healZone);
    /// <summary>
    /// Generic path that takes the renderer list directly, so one overload serves any
    /// HoverableComponent.
    /// </summary>
    void HoverStart(HoverableComponent hoverable, List<Renderer> renderers, HoverOptions options);
    void Hover(HoverableComponent hoverable, List<Renderer> renderers, HoverOptions options);
    /// <summary>
    /// Unlike the two calls above, HoverEnd takes no HoverOptions.
    /// </summary>
    void HoverEnd(HoverableComponent hoverable, List<Renderer> renderers);
    /// <summary>
    /// World map towns and nodes have their own triples, alongside the station and combat targets.
    /// </summary>
    void HoverStart(WorldMapTownController worldMapTownController);
    void Hover(WorldMapTownController worldMapTownController);
    void HoverEnd(WorldMapTownController worldMapTownController);
    void HoverStart(WorldMapNodeController worldMapNodeController);
    void Hover(WorldMapNodeController worldMapNodeController);
    void HoverEnd(WorldMapNodeController worldMapNodeController);
    /// <summary>
    /// EasterEgg closes the list with the same start, hover and end calls.
    /// </summary>
    void HoverStart(EasterEgg easterEgg);
    void Hover(EasterEgg easterEgg);
    void HoverEnd(EasterEgg easterEgg);
}
