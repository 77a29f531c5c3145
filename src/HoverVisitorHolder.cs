/// <summary>
/// Hands out one lazily created instance per hover visitor type. Each getter builds its visitor on
/// first read and returns that same object on every later read. For ActionSceneHoverVisitor,
/// StationSceneHoverVisitor and EmptyHoverVisitor, which derive from BaseHoverVisitor, that first
/// read runs the base constructor. The constructor replaces the shared _savedShaders map and
/// defaultHoverOptions, so a first read during an active hover loses the shaders saved for that
/// hover.
/// </summary>
public static class HoverVisitorHolder
{
    /// <summary>
    /// Each backing field stays null until its property is first read.
    /// </summary>
    private static ActionSceneHoverVisitor _actionSceneHoverVisitor;
    private static WorldMapSceneHoverVisitor _worldMapHoverVisitor;
    private static StationSceneHoverVisitor _stationSceneHoverVisitor;

    private static TurretHoverVisitor _turretHoverVisitor;

    private static EmptyHoverVisitor _emptyHoverVisitor;
    private static RepairHoverVisitor _repairHoverVisitor;
    private static HealHoverVisitor _healHoverVisitor;
    private static ThrowHoverVisitor _throwHoverVisitor;
    private static ExtinguishHoverVisitor _extinguishHoverVisitor;
    private static AttackHoverVisitor _attackHoverVisitor;
    private static TurretAttackHoverVisitor _turretAttackHoverVisitor;
    private static RifleAbilityHoverVisitor _rifleAbilityHoverVisitor;
    private static MeleeAttackHoverVisitor _meleeAttackHoverVisitor;

    public static ActionSceneHoverVisitor ActionSceneHoverVisitor
    {
        // On first read, the assignment inside ?? stores the new instance and returns it; later
        // reads return the stored object.
        get { return _actionSceneHoverVisitor ?? (_actionSceneHoverVisitor = new ActionSceneHoverVisitor()); }
    }

    public static StationSceneHoverVisitor StationSceneHoverVisitor
    {
        get { return _stationSceneHoverVisitor ?? (_stationSceneHoverVisitor = new StationSceneHoverVisitor()); }
    }

    public static WorldMapSceneHoverVisitor WorldMapSceneHoverVisitor
    {
        get { return _worldMapHoverVisitor ?? (_worldMapHoverVisitor = new WorldMapSceneHoverVisitor()); }
    }

    public static EmptyHoverVisitor EmptyHoverVisitor
    {
        get { return _emptyHoverVisitor ?? (_emptyHoverVisitor = new EmptyHoverVisitor()); }
    }

    public static RepairHoverVisitor RepairHoverVisitor
    {
        get { return _repairHoverVisitor ?? (_repairHoverVisitor = new RepairHoverVisitor()); }
    }

    public static HealHoverVisitor HealHoverVisitor
    {
        get { return _healHoverVisitor ?? (_healHoverVisitor = new HealHoverVisitor()); }
    }

    public static ThrowHoverVisitor ThrowHoverVisitor
    {
        get { return _throwHoverVisitor ?? (_throwHoverVisitor = new ThrowHoverVisitor()); }
    }

    public static ExtinguishHoverVisitor ExtinguishHoverVisitor
    {
        get { return _extinguishHoverVisitor ?? (_extinguishHoverVisitor = new ExtinguishHoverVisitor()); }
    }

    public static AttackHoverVisitor AttackHoverVisitor
    {
        get { return _attackHoverVisitor ?? (_attackHoverVisitor = new AttackHoverVisitor()); }
    }

    public static MeleeAttackHoverVisitor MeleeAttackHoverVisitor
    {
        get { return _meleeAttackHoverVisitor ?? (_meleeAttackHoverVisitor = new MeleeAttackHoverVisitor()); }
    }

    public static TurretHoverVisitor TurretHoverVisitor
    {
        get { return _turretHoverVisitor ?? (_turretHoverVisitor = new TurretHoverVisitor()); }
    }

    public static TurretAttackHoverVisitor TurretAttackHoverVisitor
    {
        get { return _turretAttackHoverVisitor ?? (_turretAttackHoverVisitor = new TurretAttackHoverVisitor()); }
    }

    public static RifleAbilityHoverVisitor RifleAbilityHoverVisitor
    {
        get { return _rifleAbilityHoverVisitor ?? (_rifleAbilityHoverVisitor = new RifleAbilityHoverVisitor()); }
    }
}
