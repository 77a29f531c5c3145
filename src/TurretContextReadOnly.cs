/// <summary>
/// Holds turret settings that are set once through the constructor: crew skill requirements, weapon
/// source, turning and aiming values, slot layout, reload pose and cell lock pattern. Most members
/// have private setters, so after construction only the skill levels, weaponUri and slotLength
/// remain writable from outside. The weapon context is passed in ready-made rather than resolved
/// from a prefab. These are the same values Turret.InitWithContext reads.
/// </summary>
public class TurretContext : ItemContext {
    public int requierdHardworkSkill;

    public int requierdTurretSkill;

    public int slotLength;

    public string weaponUri;

    public WeaponContext WeaponContext { get; private set; }

    public bool enabled { get; private set; }
    public float rotationSpeed { get; private set; }
    public float actionAngle { get; private set; }
    public float operatingAngle { get; private set; }
    public UnityEngine.Vector3 barrelGameObjectOffset { get; private set; }
    public float angleOffset { get; private set; }
    public SlotContext[] slots { get; private set; }
    public bool rotateToReloadingPosition { get; private set; }
    public SlotContext reloadTargetSlot { get; private set; }
    public UnityEngine.Vector3[] lockPattern { get; private set; }

    #region Constructors

    public TurretContext(
        bool enabled,
        float rotationSpeed,
        float actionAngle,
        float operatingAngle,
        string weaponUri,
        int requierdTurretSkillValue,
        int requierdHardworkSkillValue,
        SpecialModifiersContext modifierContext,
        UnityEngine.Vector3 barrelGameObjectOffset,
        float angleOffset,
        SlotContext[] slots,
        bool rotateToReloadingPosition,
        SlotContext reloadTargetSlot,
        WeaponContext weaponContext,
        UnityEngine.Vector3[] lockPattern)
        : base(modifierContext) {
        this.enabled = enabled;
        this.rotationSpeed = rotationSpeed;
        this.actionAngle = actionAngle;
        this.operatingAngle = operatingAngle;
        this.weaponUri = weaponUri;
        requierdTurretSkill = requierdTurretSkillValue;
        requierdHardworkSkill = requierdHardworkSkillValue;
        this.barrelGameObjectOffset = barrelGameObjectOffset;
        this.angleOffset = angleOffset;
        this.slots = slots;
        // slotLength is a count taken at construction, and a null slots array throws at this
        // point.
        slotLength = this.slots.Length;
        this.rotateToReloadingPosition = rotateToReloadingPosition;
        this.reloadTargetSlot = reloadTargetSlot;
        this.lockPattern = lockPattern;

        WeaponContext = weaponContext;
    }
    #endregion  // Constructors
}
