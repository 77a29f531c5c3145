/*
 * Keeps one lazily built instance of each ability and command click visitor, and tracks which
 * visitor receives clicks. Every GetClickVisitor call reuses its cached instance and runs Init on
 * it again. It only returns the visitor; installing it as current is left to the caller through
 * CurrentClickVisitor. ClickVisitorHolder.Init builds the default visitor for the scene kind and
 * makes it current, and SetDefault goes back to it. Fini drops the default, the current and all
 * cached visitors, so the next request builds new ones.
 */
using Debug = UnityEngine.Debug;

public static class InputVisitorFactory
{
    private static HealClickVisitor _cachedHealClickVisitor = null;
    private static TurretClickVisitor _cachedTurretClickVisiotor = null;
    private static ThrowClickVisitor _cachedThrowClickVisiotor = null;
    private static RifleAbilityClickVisitor _cachedRifleAbilityClickVisitor = null;
    private static HealAbilityClickVisitor _cachedHealAbilityClickVisitor = null;
    private static BowAbilityClickVisitor _cachedBowAbilityClickVisitor = null;
    private static MeleeAbilityClickVisitor _cachedMeleeAbilityClickVisitor = null;
    private static TNTAbilityClickVisitor _cachedTntAbilityClickVisitor = null;

    public static IVisitor GetClickVisitor(PersonController actor, CharacterHealCommand command)
    {
        if (_cachedHealClickVisitor == null)
            _cachedHealClickVisitor = new HealClickVisitor();
        _cachedHealClickVisitor.Init(actor);
        return _cachedHealClickVisitor;
    }

    public static IVisitor GetClickVisitor(PersonController actor, TurretController turret)
    {
        if (_cachedTurretClickVisiotor == null)
            _cachedTurretClickVisiotor = new TurretClickVisitor();
        // This overload initialises the visitor from the turret; its actor argument is not used.
        _cachedTurretClickVisiotor.Init(turret);
        return _cachedTurretClickVisiotor;
    }

    public static IVisitor GetClickVisitor(PersonController actor, ThrowCommand command)
    {
        if (_cachedThrowClickVisiotor == null)
            _cachedThrowClickVisiotor = new ThrowClickVisitor();
        _cachedThrowClickVisiotor.Init(actor);
        // The throwable is taken from the command after Init has set the actor.
        _cachedThrowClickVisiotor.Prepare(command.Throwable);
        return _cachedThrowClickVisiotor;
    }
    public static IVisitor GetClickVisitor(PersonController actor, RifleAbility ability)
    {
        if (_cachedRifleAbilityClickVisitor == null)
            _cachedRifleAbilityClickVisitor = new RifleAbilityClickVisitor();
        _cachedRifleAbilityClickVisitor.Init(actor);
        return _cachedRifleAbilityClickVisitor;
    }

    public static IVisitor GetClickVisitor(PersonController actor, HealAbility conmmand)
    {
        if (_cachedHealAbilityClickVisitor == null)
            _cachedHealAbilityClickVisitor = new HealAbilityClickVisitor();
        _cachedHealAbilityClickVisitor.Init(actor);
        return _cachedHealAbilityClickVisitor;
    }

    public static IVisitor GetClickVisitor(PersonController actor, BowAbility conmmand)
    {
        if (_cachedBowAbilityClickVisitor == null)
            _cachedBowAbilityClickVisitor = new BowAbilityClickVisitor();
        _cachedBowAbilityClickVisitor.Init(actor);
        return _cachedBowAbilityClickVisitor;
    }

    public static IVisitor GetClickVisitor(PersonController actor, MeleeAbility conmmand)
    {
        if (_cachedMeleeAbilityClickVisitor == null)
            _cachedMeleeAbilityClickVisitor = new MeleeAbilityClickVisitor();
        _cachedMeleeAbilityClickVisitor.Init(actor);
        return _cachedMeleeAbilityClickVisitor;
    }

    public static IVisitor GetClickVisitor(PersonController actor, TNTAbility conmmand)
    {
        if (_cachedTntAbilityClickVisitor == null)
            _cachedTntAbilityClickVisitor = new TNTAbilityClickVisitor();
        _cachedTntAbilityClickVisitor.Init(actor);
        return _cachedTntAbilityClickVisitor;
    }

    /// <summary>
    /// Only the references are cleared; the actor that all visitors share lives in a static field
    /// of BaseClickVisitor and is left as it was.
    /// </summary>
    public static void Fini()
    {
        _cachedHealClickVisitor = null;
        _cachedTurretClickVisiotor = null;
        _cachedThrowClickVisiotor = null;
        _cachedRifleAbilityClickVisitor = null;
        _cachedHealAbilityClickVisitor = null;
        _cachedBowAbilityClickVisitor = null;
        _cachedTntAbilityClickVisitor = null;
        _cachedMeleeAbilityClickVisitor = null;
    }
}

public static class ClickVisitorHolder
{
    private static IVisitor _defaultClickVisitor = null;
    private static IVisitor _currentClickVisitor  = null;

    public static void Init(EClickVisitorState clickVisitorState)
    {
		// Each call builds a new default visitor. A value outside the three cases leaves the
		// previous default in place, and current is still reset to it.
		switch (clickVisitorState) {
		case EClickVisitorState.StationClickVisitor:
			_defaultClickVisitor = new StationClickVisitor();
			break;
		case EClickVisitorState.GameClickVisitor:
            _defaultClickVisitor = new MainClickVisitor();
			break;
		case EClickVisitorState.WorldMapClickVisitor:
			_defaultClickVisitor = new WorldMapClickVisitor();
            break;
		}

		// Any ability visitor that was current is dropped here.
		_currentClickVisitor = _defaultClickVisitor;
	}

    public static IVisitor CurrentClickVisitor
    {
        get { return _currentClickVisitor; }
        set
        {            
            _currentClickVisitor = value;                
        }
    }

    /// <summary>
    /// Called from BaseClickVisitor.StopAction, so most clicks handled by an ability visitor end
    /// here.
    /// </summary>
    public static void SetDefault()
    {
        _currentClickVisitor = _defaultClickVisitor;
    }

    public static void Fini()
    {
        InputVisitorFactory.Fini();
        // Both references stay null until Init runs again.
        _defaultClickVisitor = null;
        _currentClickVisitor = null;
    }
}
