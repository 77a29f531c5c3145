/// <summary>
/// The visitor that provides the interaction for the visiting object
/// </summary>
public interface IActionVisitor
{
    /// <summary>
    /// Hooks on the visitor itself, apart from the per-target Interact overloads below.
    /// </summary>
    void OnEnter        ();
    void OnExit         ();
    /// <summary>
    /// The hover visitor paired with this action visitor.
    /// </summary>
    IHoverVisitor HoverVisitor { get; }
    /// <summary>
    /// Person controller doing the interacting; Interact(PersonController) receives a separate
    /// target person.
    /// </summary>
    PersonController Actor { get; }
    /// <summary>
    /// Взаимодействие персоонажа с другими элементами.
    /// </summary>
    /// <param name="person"></param>
    void Interact(PersonController person);
    /// <summary>
    /// Each Interact overload handles one target type, so IInteractable.Action, which receives this
    /// visitor, can dispatch by calling the overload for its own type; a new interactive type needs
    /// a new overload here and in every implementing visitor.
    /// </summary>
    void Interact(TacticalPointController tacticalPoint);
    void Interact(TransportController transport);
    /// <summary>
    /// Cell-info targets for carriage cells and heal zone slots sit alongside the controller
    /// targets.
    /// </summary>
    void Interact(CarriageCellInfo cellInfo);
    void Interact(HealZoneSlotCellInfo cellInfo);
    void Interact(JointController joint);
    void Interact(FixPointController fixPoint);
    void Interact(FireController fire);
    void Interact(TenderController tender);
    void Interact(HealZoneController healZone);
    void Interact(TurretController turret);
    void Interact(Ground ground);
    void Interact(ButtonController button);
    void Interact(EconomyItemController item);
    void Interact(BigItemController item);
    void Interact(ChestController chest);
    void Interact(EconomyPileController economyPile);
    void Interact(Building building);
    void Interact(StationCarriageController carriage);
    void Interact(BigTurretController turret);
    /// <summary>
    /// World map towns and nodes have their own overloads, next to the station and combat targets.
    /// </summary>
    void Interact(WorldMapTownController worldMapTown);
    void Interact(WorldMapNodeController worldMapNode);
}
