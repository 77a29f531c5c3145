/*
 * Provides a hover visitor in which every handler and lifecycle hook has an empty body. Using it
 * as the hover visitor makes hover start, hover and hover end do nothing on every kind of target.
 * It carries the Obsolete attribute, so references to it are flagged as obsolete. Some handlers
 * are virtual and some are not, and the split varies by target kind, so a subclass can override
 * only the hooks marked virtual.
 */
using System.Collections.Generic;

using UnityEngine;

[System.Obsolete()]
public class MouseCursorVisitor : IHoverVisitor {
    /// <summary>
    /// Two Reset overloads: the one taking onlyDead can be overridden, the parameterless one
    /// cannot; both are empty.
    /// </summary>
    public virtual void Reset( bool onlyDead ) { }
    public void Reset() { }

    /// <summary>
    /// The character hooks are virtual, together with Hover for characters further down, so a
    /// subclass can react to the whole hover cycle over a character.
    /// </summary>
    public virtual void HoverStart( PersonController person ) {
    }

    public virtual void HoverEnd( PersonController person ) {
    }

    public virtual void HoverStart( TransportController transport ) {
    }

    public virtual void HoverEnd( TransportController transport ) {
    }

    /// <summary>
    /// The fix point, fire and tender hooks are non-virtual. A subclass can only hide them with
    /// new, and calls through IHoverVisitor still reach these empty bodies unless the subclass
    /// re-implements the interface.
    /// </summary>
    public void HoverStart( FixPointController fixPointController ) {
    }

    public void Hover( FixPointController fixPointController ) {
    }

    public void HoverEnd( FixPointController fixPointController ) {
    }

    public void HoverStart( FireController fireController ) {
    }

    public void Hover( FireController fireController ) {
    }

    public void HoverEnd( FireController fireController ) {
    }

    public void HoverStart( TenderController tenderController ) {
    }

    public void Hover( TenderController tenderController ) {
    }

    public void HoverEnd( TenderController tenderController ) {
    }
    /// <summary>
    /// Turret and big turret start and end can be overridden, but their Hover overloads further
    /// down cannot.
    /// </summary>
    public virtual void HoverStart( TurretController turret ) {
    }

    public virtual void HoverEnd( TurretController turret ) {
    }
    public virtual void HoverStart( BigTurretController turret ) {
    }

    public virtual void HoverEnd( BigTurretController turret ) {
    }

    public virtual void HoverStart( TacticalPointController tacticalPoint ) { }
    public virtual void HoverEnd( TacticalPointController tacticalPoint ) { }

    public virtual void HoverStart( StationCarriageController carriage ) {
    }

    public virtual void HoverEnd( StationCarriageController carriage ) {
    }
    /// <summary>
    /// For lobby views, start and end are virtual while Hover is not.
    /// </summary>
    public virtual void HoverStart( CharacterLobbyView person ) { }
    public virtual void HoverEnd( CharacterLobbyView person ) { }
    /// <summary>
    /// The building, heal-zone slot and heal-zone hooks are all fixed.
    /// </summary>
    public void HoverStart( Building building ) { }
    public void HoverEnd( Building building ) { }
    public void HoverStart( HealZoneSlotCellInfo cellInfo ) { }
    public void Hover( HealZoneSlotCellInfo cellInfo ) { }
    public void HoverEnd( HealZoneSlotCellInfo cellInfo ) { }
    /// <summary>
    /// For carriage cells only HoverStart is fixed; Hover and HoverEnd can be overridden.
    /// </summary>
    public void HoverStart( CarriageCellInfo cellInfo ) { }
    public virtual void Hover( CarriageCellInfo cellInfo ) { }
    public virtual void HoverEnd( CarriageCellInfo cellInfo ) { }
    public void HoverStart( HealZoneController healZone ) { }
    public void Hover( HealZoneController healZone ) { }
    public void HoverEnd( HealZoneController healZone ) { }
    /// <summary>
    /// The renderer-list overloads receive the hovered component's renderers and options and ignore
    /// them.
    /// </summary>
    public void HoverStart( HoverableComponent hoverable, List<Renderer> renderers, HoverOptions options ) { }
    public void HoverEnd( HoverableComponent hoverable, List<Renderer> renderers ) { }
    public void HoverStart( WorldMapTownController worldMapTownController ) { }
    public void Hover( WorldMapTownController worldMapTownController ) { }
    public void HoverEnd( WorldMapTownController worldMapTownController ) { }
    /// <summary>
    /// Economy items, chests and piles have overridable start and end, but their Hover overloads
    /// further down are non-virtual.
    /// </summary>
    public virtual void HoverStart( EconomyItemController item ) { }
    public virtual void HoverEnd( EconomyItemController item ) { }
    public void HoverStart( BigItemController itemController ) { }
    public void HoverEnd( BigItemController itemController ) { }
    public virtual void HoverStart( ChestController chest ) { }
    public virtual void HoverEnd( ChestController chest ) { }
    public virtual void HoverStart( EconomyPileController itemController ) { }
    public virtual void HoverEnd( EconomyPileController itemController ) { }

    /// <summary>
    /// Among the Hover overloads, only those for characters, transports, tactical points, ground
    /// and carriage cells are virtual.
    /// </summary>
    public virtual void Hover(PersonController person) { }
    public virtual void Hover(TransportController person) { }

    public void Hover( StationCarriageController carriage ) { }

    public void Hover( TurretController turret ) { }
    public void Hover( BigTurretController turret ) { }

    public virtual void Hover( TacticalPointController tacticalPoint ) { }

    public void Hover( CharacterLobbyView person ) {
    }

    public void Hover( EconomyItemController itemController ) {
    }

    public void Hover( BigItemController itemController ) {
    }

    public void Hover( EconomyPileController itemController ) {
    }
    public void Hover( ChestController itemController ) {
    }

    /// <summary>
    /// For ground only Hover is virtual; start and end are fixed.
    /// </summary>
    public void HoverStart( Ground person ) { }
    public virtual void Hover( Ground ground ) { }
    public void HoverEnd( Ground ground ) { }

    public void Hover( Building ground ) { }
    public void Hover( HoverableComponent hoverable, List<Renderer> renderers, HoverOptions options ) { }

    /// <summary>
    /// The world map node and easter egg hooks are all fixed.
    /// </summary>
    public void HoverStart( WorldMapNodeController worldMapNodeController ) { }
    public void Hover( WorldMapNodeController worldMapNodeController ) { }
    public void HoverEnd( WorldMapNodeController worldMapNodeController ) { }

    public void HoverStart( EasterEgg easterEgg ) { }
    public void Hover( EasterEgg easterEgg ) { }
    public void HoverEnd( EasterEgg easterEgg ) { }

    /// <summary>
    /// OnEnter and OnExit are empty as well.
    /// </summary>
    public void OnEnter() { }

    public void OnExit() { }
}
