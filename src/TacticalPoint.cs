/*
 * A damageable, repairable point made of slots. InitWithContext builds the slots from the context,
 * centres the point on their average position and records each slot's distance and initial
 * direction from that centre. Setting Position shifts every slot by the same offset. Setting
 * Direction turns each slot's initial direction to the new absolute angle around the centre. Hp
 * and Enabled drive slot activity, and reaching zero hp or disabling detaches attached characters.
 * Slot enter and leave callbacks update the character's side, pose and point id, and they are
 * forwarded to an optional logic extension, as are movement, update and destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class TacticalPoint : TypedModel<TacticalPointContext, TacticalPoint>, IDamageableStructure, IFixable, IAttackable, ITargeted, ICoursable, IDirectionProvider, IPositionProvider
{
    /// <summary>
    /// Below this cross-product length the two directions count as parallel, and CorrectedAngle
    /// takes the rotation sign from its angle hint.
    /// </summary>
    private const float Delta = 0.00001f;
    /// <summary>
    /// Matches slot kinds with bit 0 or bit 1 set, through the Kind &amp; mask test in
    /// FindSlotForCharacter.
    /// </summary>
    public const int DefaultSlotKindsMask = 3;

    public static readonly Vector3 DefaultDirection = Vector3.forward;
    private TacticalPointSlot[] _slots;
    private TacticalPointBaseLogicExtension _logicExtension;
    private float _hp;
    private bool _enabled;
    private float _baseArmor;
    private float _baseDurability;
    private ExperienceHolder _experienceHolder;
    public EMiniGameZoneKind _zoneKind;
    private ETacticalPointKind _kind;
    /// <summary>
    /// The ParentNodeId setter copies this into every slot's Id. It stays -1 until a parent node is
    /// assigned.
    /// </summary>
    private int _parentNodeId = -1;

    public EMiniGameZoneKind MiniGameZone
    {
        get { return _zoneKind; }
        set { _zoneKind = value; }
    }

    public override Vector3 Position
    {
        get { return base.Position; }
        // Slots move by the same delta before the base position changes, so their layout around
        // the centre is kept. The extension is told only after both have moved.
        set
        {
            Vector3 prevPosition = base.Position;

            Vector3 delta = value - prevPosition;

            for (int i = 0, n = _slots.Length; i < n; i++)
            {
                _slots[i].Position += delta;
            }

            base.Position = value;

            if (_logicExtension != null)
            {
                _logicExtension.OnPositionChange(Position, this);
            }
        }
    }

    public override Vector3 Direction
    {
        get { return base.Direction; }
        // The angle is measured from DefaultDirection, not from the current direction, so
        // RotateOnAngle gets an absolute angle. The stored Angle only supplies the sign hint.
        // Example with Angle 0: value (1,0,0) gives cross (0,-1,0) and 90 degrees, and sign -1
        // differs from the hint's +1, so the result is 360 - 90 = 270. Rotating (0,0,1) by 270
        // gives (1,0,0) again.
        set
        {
            Vector3 prevDirection = DefaultDirection;

            float angle = CorrectedAngle(value, prevDirection, Angle);

            RotateOnAngle(angle, value);

            base.Direction = value;

            if (_logicExtension != null)
            {
                _logicExtension.OnDirectionChange(Direction, this);
            }
        }
    }

    /// <summary>
    /// The last absolute angle applied by RotateOnAngle, reused as the sign hint the next time
    /// Direction is set.
    /// </summary>
    public float Angle { get; private set; }

    public float Armor { get { return _baseArmor; } }

    public float Durability { get { return _baseDurability; } }

    public Wall Wall { get; protected set; }

    public int ParentNodeId
    {
        get { return _parentNodeId; }
        set
        {
            _parentNodeId = value;
            if (_slots != null)
            {
                for (int i = 0, n = _slots.Length; i < n; i++)
                {
                    _slots[i].Id = _parentNodeId;
                }
            }
        }
    }

    public int EngineerId { get; set; }

    public void DisposeFixPoint(FixPoint fixPoint)
    {
    }

    public float RelativeHp
    {
        get { return Hp / BaseHp; }
    }

    public float Hp
    {
        get { return _hp; }
        private set
        {
            float prevHp = _hp;

            // Slot activity is decided from the unclamped value, so any value at or below zero
            // detaches attached characters and deactivates the slots.
            EnableSlots(value > 0);

            _hp = value < 0 ? 0 : value;

            // OnHpChanged fires only on a real change. Further hits on a point already at zero
            // clamp back to zero and raise nothing.
            if (!Mathf.Approximately(prevHp, _hp))
            {
                if (OnHpChanged != null)
                    OnHpChanged(_hp, IsCriticalDamage);
            }
        }
    }

    public bool DeathStateEnabled { get; private set; }

    public float BaseHp { get; private set; }

    public bool IsCriticalDamage { get; protected set; }

    public ETacticalPointKind Kind
    {
        get { return _kind; }
        set
        {
            _kind = value;
            // Kinds are single-bit flags, so KindIndex is the bit position: kind 4 gives index 2,
            // the same index SkillTacticalPointPriorities uses.
            KindIndex = (int) Mathf.Log((int) value, 2);
        }
    }

    public int KindIndex { get; protected set; }

    public ESide Side { get; set; }

    public int Difficulty { get; set; }

    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            // Disabling detaches attached characters before the flag changes. Re-enabling only
            // reactivates the slots.
            EnableSlots(value);
            _enabled = value;
        }
    }

    public bool Destructible { get; set; }

    public bool Fixable { get; protected set; }

    public float ResponseRange { get; set; }

    public bool IsActive { get { return Enabled && Hp > 0; } }

    public int SlotsCount { get { return _slots.Length; } }

    public TacticalPointBaseLogicExtension LogicExtension { get { return _logicExtension; } }

    public Vector3 InitialPosition { get; protected set; }

    protected override TacticalPoint InitWithContext(TacticalPointContext context)
    {
        // Armor is wall thickness times density, so 0.5 and 4 give 2.
        _baseArmor = context.wallThickness * context.wallDensity;
        _baseDurability = context.wallDurability;

        Wall = new Wall(context.wallEvasion, context.structureDamageCoeff, this);

        Id = NextId;

        // _slots is still null at this point, so the Hp setter's EnableSlots has nothing to touch.
        BaseHp = Hp = context.hp;

        EngineerId = -1;

        _experienceHolder = new ExperienceHolder(context.experienceCost, context.experiencePerHPCost, BaseHp, true);



        // This is written through base because the Direction setter would rotate slots that do not
        // exist yet.
        base.Direction = DefaultDirection;
        Side = context.side;
        Difficulty = context.difficulty;
        // This also runs before any slot exists, so here it only records the flag.
        Enabled = context.enabled;
        DeathStateEnabled = context.deathStateEnabled;
        Destructible = context.destructible;
        Fixable = context.fixable;
        Kind = ETacticalPointKind.None;

        _slots = new TacticalPointSlot[context.slots.Length];

        Vector3 position = Vector3.zero;

        for (int i = 0, n = context.slots.Length; i < n; i++)
        {
            SlotContext slotContext = context.slots[i];

            TacticalPointSlot tacticalPointSlot;


            // position sums the slot positions so that the centre can be taken below.
            _slots[i] = tacticalPointSlot = new TacticalPointSlot(slotContext.position, true, slotContext.kind, slotContext.pose);
            position += slotContext.position;


            tacticalPointSlot.OnEnterSlotCallback = OnEnterSlot;
            tacticalPointSlot.OnLeaveSlotCallback = OnLeaveSlot;

            tacticalPointSlot.Id = ParentNodeId;

        }



        // The centre is the mean of the slot positions: slots at (0,0,0) and (2,0,4) give (1,0,2).
        // With no slots the division gives NaN components.
        InitialPosition =
        Position = position / context.slots.Length;



        // This runs while Direction still equals DefaultDirection, so each slot's stored direction
        // and distance describe the unrotated layout. RotateOnAngle relies on them.
        UpdateSlotsAngle();

        Angle = context.angle;

        Vector3 newDirection = Direction;

        // Rotates DefaultDirection by the context angle. Assigning the result through the setter
        // recovers that angle, with Angle as the sign hint, and places the slots. With angle 90,
        // (0,0,1) becomes (-1,0,0); with -90 it becomes (1,0,0) and the setter yields -90.
        Rotate3DPointIn2D(ref newDirection, context.angle);

        Direction = newDirection;

        TacticalPointBaseExtensionContext ec= context.ExtensionContext;

        if (ec != null)
        {
            // The extension is loaded once the geometry is final, so its init sees the real
            // position and direction. It may override Kind, which was just set to None.
            _logicExtension = ec.LoadExtension();
            _logicExtension.InitLogicWithTacticalPoint(this);
        }
        return this;
    }



    /// <summary>
    /// AngleToParent is taken in the horizontal plane. InitialDirection keeps the vertical
    /// component, which RotateOnAngle restores after turning. With update left false, the current
    /// positions and directions also become the initial ones.
    /// </summary>
    private void UpdateSlotsAngle(bool update = false)
    {
        for (int i = 0, n = _slots.Length; i < n; i++)
        {
            TacticalPointSlot slot = _slots[i];

            Vector3 dir = slot.Position - Position;

            float magnitude = dir.magnitude;

            var tdir = dir.normalized;
            dir.y = 0;
            Vector3 normalized = dir.normalized;

            slot.AngleToParent     = CorrectedAngle(normalized, Direction, 0);
            slot.MagnitudeToParent = magnitude;

            if (!update)
            {
                slot.InitialPosition  = slot.Position;
                slot.InitialDirection = tdir;
            }
        }
    }
    /// <summary>
    /// Each slot starts from its InitialDirection, not its current position, so angle is absolute
    /// and repeated calls do not accumulate. The slot is placed at its stored distance from the
    /// current Position, with y restored before normalising so its elevation is kept.
    /// </summary>
    private void RotateOnAngle(float angle, Vector3 newDirection)
    {
        for (int i = 0, n = _slots.Length; i < n; i++)
        {
            TacticalPointSlot slot = _slots[i];

            Vector3 dir = slot.InitialDirection;

            float y = dir.y;

            dir.y = 0;

            Rotate3DPointIn2D(ref dir, angle);

            dir.y = y;

            slot.Position   = Position + dir.normalized * slot.MagnitudeToParent;
        }
        Angle = angle;
    }


    /// <summary>
    /// A rotation in the x-z plane that leaves y unchanged: 90 degrees maps (0,0,1) to (-1,0,0),
    /// and 270 maps it to (1,0,0).
    /// </summary>
    public static void Rotate3DPointIn2D(ref Vector3 toRotate, float angle)
    {
        float newX = toRotate.x;
        float newZ = toRotate.z;

        float angRad = angle*Mathf.Deg2Rad;

        float cos = Mathf.Cos(angRad);
        float sin = Mathf.Sin(angRad);

        float x = newX*cos - newZ*sin;
        float z = newX* sin + newZ * cos;

        toRotate.Set(x, toRotate.y, z);
    }

    /// <summary>
    /// Returns the signed angle that turns previousDirection into direction. The sign of angle
    /// picks the winding, and Unity's Mathf.Sign counts 0 as positive. A non-negative hint gives a
    /// result in [0, 360) and a negative hint gives (-360, 0]. From (0,0,1), (-1,0,0) gives 90 or
    /// -270, and (1,0,0) gives 270 or -90.
    /// </summary>
    public static float CorrectedAngle(Vector3 direction, Vector3 previousDirection, float angle)
    {
        Vector3 cross = Vector3.Cross(direction, previousDirection);
        float crossMagnitude = cross.magnitude;
        float crossSign = Mathf.Sign(crossMagnitude <= Delta ? angle : cross.y);

        float dot = Vector3.Dot(direction, previousDirection);

        float corrAngle   = Mathf.Atan2(crossMagnitude, dot) * Mathf.Rad2Deg;
        float angleOffset = (int) crossSign != (int) Mathf.Sign(angle) ? Mathf.Sign(angle) * 360 : 0f;

        float corr = angleOffset + crossSign * corrAngle;

        // When the computed angle truncates to 0 (under one degree) and the hint truncates to
        // ±360, the hint is returned, so a full turn is not collapsed to about 0.
        return (int)corrAngle == 0 && (int)Mathf.Abs(angle)==360 ? angle : corr;
    }

    public TacticalPointSlot GetSlot(int i)
    {
        return _slots[i];
    }

    public void AdjustToParentDirection(Vector3 parentDirection)
    {
        // The parent's offset from DefaultDirection is added on top of the current direction. A
        // point facing (0,0,1) with a parent facing (1,0,0) gets 270 and turns to (1,0,0).
        float corrAngle = CorrectedAngle(parentDirection, DefaultDirection, 0);


        Vector3 newDirection = Direction;

        Rotate3DPointIn2D(ref newDirection, corrAngle);

        Direction = newDirection;
    }

    public bool IsValid()
    {
        return _hp > 0;
    }

    /// <summary>
    /// Distance is measured to each slot, not to the centre, with a strict comparison, so a slot
    /// exactly range away does not count.
    /// </summary>
    public bool IsInRange(Vector3 pos, float range)
    {
        float sqrRange = range*range;

        for (int i = 0; i < _slots.Length; i++)
        {
            TacticalPointSlot slot = _slots[i];
            if ((slot.Position - pos).sqrMagnitude < sqrRange)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Slots and the extension tick only while the point is enabled and above zero hp.
    /// </summary>
    public override void Update(float dt)
    {
        if (IsActive)
        {
            if (_slots != null)
            {
                for (int i = 0, n = _slots.Length; i < n; i++)
                {
                    TacticalPointSlot slot = _slots[i];
                    slot.UpdateLogic(dt);
                }
            }

            if (_logicExtension != null)
            {
                _logicExtension.UpdateLogic(dt, this);
            }
        }
    }

    public override void Destroy()
    {
        if (_slots != null)
        {
            for (int i = 0, n = _slots.Length; i < n; i++)
            {
                TacticalPointSlot slot = _slots[i];

                slot.Destroy();
                slot.OnEnterSlotCallback = null;
                slot.OnLeaveSlotCallback = null;
            }
            _slots = null;
        }

        if (_logicExtension != null)
        {
            _logicExtension.OnDestroy(this);
        }

        base.Destroy();
    }

    private void OnEnterSlot(TacticalPointSlot slot, IAttachable attachable)
    {
        // A neutral point takes the side of the first character to enter, and that side then
        // applies to the side checks in the slot searches.
        if (Side == ESide.Neutral)
        {
            Side = attachable.Side;
        }

        ETacticalPointSlotPose pose = slot.Pose;

        // Only Sit and Stand are copied to the character. Any other slot pose leaves the
        // character's pose as it was.
        if (pose == ETacticalPointSlotPose.Sit || pose == ETacticalPointSlotPose.Stand)
        {
            attachable.Pose = pose;
        }

        if (_logicExtension != null)
        {
            _logicExtension.OnEnterSlot(slot, attachable, this);
        }

        // This is set after the extension hook, so the extension still sees the character's
        // previous point id.
        attachable.TacticalPointId = Id;
    }

    private void OnLeaveSlot(TacticalPointSlot slot, IAttachable attachable)
    {
        if (_logicExtension != null)
        {
            _logicExtension.OnLeaveSlot(slot, attachable, this);
        }

        // -1 is the not-attached marker that TacticalPointManager checks.
        attachable.TacticalPointId = -1;
    }

    public TacticalPointSlot FindSlotById(int id)
    {
        for (int i = 0, n = _slots.Length; i < n; i++)
        {
            TacticalPointSlot slot = _slots[i];

            if (slot.SlotId == id)
                return slot;
        }

        return null;
    }

    /// <summary>
    /// Returns the first slot in array order whose kind shares a bit with kindMask. occupied true
    /// skips the availability check and returns the first matching slot even if it is taken. With
    /// the default mask 3, a slot of kind 2 matches and one of kind 4 does not. An inactive point,
    /// or a non-neutral point on another side, gives null.
    /// </summary>
    public TacticalPointSlot FindSlotForCharacter(IAttachable character,
                                                  int         kindMask             = DefaultSlotKindsMask,
                                                  bool        occupied             = false,
                                                  bool        canBeAlreadyAttached = false)
    {
        if (_slots != null && IsActive)
        {
            if (character.Side == Side || Side == ESide.Neutral)
            {
                for (int i = 0, n = _slots.Length; i < n; i++)
                {
                    TacticalPointSlot slot = _slots[i];

                    if (((int) slot.Kind & kindMask) != 0)
                    {
                        if (occupied || slot.IsAvailableFor(character, canBeAlreadyAttached))
                        {
                            return slot;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the reserved slot or null. Unlike FindSlotForCharacter, it does not require the
    /// point to be active.
    /// </summary>
    public TacticalPointSlot IsReservedFor(IAttachable character)
    {
        if (_slots != null)
        {
            if (character.Side == Side || Side == ESide.Neutral)
            {
                for (int i = 0, n = _slots.Length; i < n; i++)
                {
                    TacticalPointSlot slot = _slots[i];

                    if (slot.IsReservedFor(character))
                    {
                        return slot;
                    }
                }
            }
        }

        return null;
    }

    public bool IsAvailable()
    {
        // Checks Enabled only, not hp.
        if (Enabled && _slots != null)
        {
            for (int i = 0, n = _slots.Length; i < n; i++)
            {
                TacticalPointSlot slot = _slots[i];

                if (slot.IsAvailable)
                    return true;
            }
        }

        return false;
    }

    public TacticalPointSlot IsAttached(IAttachable character)
    {
        if (_slots != null)
        {
            if (character.Side == Side || Side == ESide.Neutral)
            {
                for (int i = 0, n = _slots.Length; i < n; i++)
                {
                    TacticalPointSlot slot = _slots[i];
                    if (slot.IsAttached(character))
                    {
                        return slot;
                    }
                }
            }
        }

        return null;
    }

    public IAttachable[] FindAllReservers()
    {
        var reservers = new List<IAttachable>();

        if (_slots != null)
        {
            for (int i = 0, n = _slots.Length; i < n; i++)
            {
                TacticalPointSlot slot = _slots[i];

                IAttachable reserved = slot.ReservedFor;

                if (reserved != null)
                    reservers.Add(reserved);
            }
        }

        // Returns null, not an empty array, when no slot has a reserver.
        return reservers.Count > 0 ? reservers.ToArray() : null;
    }

    public IAttachable[] FindAllAttached()
    {
        var attached = new List<IAttachable>();

        if (_slots != null)
        {
            for (int i = 0, n = _slots.Length; i < n; i++)
            {
                TacticalPointSlot slot = _slots[i];

                IAttachable slotAttached = slot.Attached;

                if (slotAttached != null)
                    attached.Add(slotAttached);
            }
        }

        // Same null-for-none rule as FindAllReservers.
        return attached.Count > 0 ? attached.ToArray() : null;
    }

    private void EnableSlots(bool enable)
    {
        if (_slots != null)
        {
            for (int i = 0, n = _slots.Length; i < n; i++)
            {
                TacticalPointSlot slot = _slots[i];

                // Attached characters are detached before the slot is marked inactive. Enabling
                // detaches nothing.
                if (!enable)
                {
                    IAttachable attachable = slot.Attached;

                    if (attachable != null)
                    {
                        slot.Detach(attachable);
                    }
                }
                slot.IsActive = enable;
            }
        }
    }

    public Fire SpawnFire(Vector3 position, FireType fireType)
    {
        return null;
    }

    public void AcceptDamage(float damage, bool isCritical = false, Vector3 contactPoint = default(Vector3), ExpReceiver expReceiver = null)
    {
        if (Destructible && Game.AllowAcceptDamage)
        {
            IsCriticalDamage = isCritical;

            if (expReceiver != null)
            {
                // Experience is credited to the dealer before hp changes, and it is distributed
                // only when this hit takes hp strictly below zero. Hp 10 with damage 10 ends at 0
                // with no distribution; damage 12 distributes and hp clamps to 0.
                _experienceHolder.AddValue(expReceiver.dealer, expReceiver.skillKind, damage);

                if (_hp - damage < 0)
                {
                    _experienceHolder.DistributeExperience();
                }
            }

            Hp -= damage;
        }
    }

    public void Evade()
    {
        
    }

    public bool IsConnectedToCarriage
    {
        get { return false; }
    }

    /// <summary>
    /// Caps at BaseHp and returns the unused part: BaseHp 100, Hp 90 and a fix of 25 give Hp 100
    /// and return 15. A fix that fits returns 0.
    /// </summary>
    public float AcceptFix(float hp, IExperienceReceiver receiver = null)
    {
        float baseHp = BaseHp;

        float hpAdd = Hp + hp;

        float resultHp = hpAdd > baseHp ? baseHp : hpAdd;

        Hp = resultHp;

        return hpAdd - resultHp;
    }

    public void ResetState()
    {
        // Only a point under repair goes back to Enabled. Any other state is left as it is.
        if (PrimaryState == BaseState.Factory.UnderRepair)
        {
            PrimaryState = BaseState.Factory.Enabled;
        }
    }


    public Vector3 AttackOffset
    {
        get { return new Vector3(0, 0.5f, 0); }
    }

    int IAttackable.Id
    {
        get { return Id; }
    }

    int IAttackable.ParentId
    {
        get { return ParentId; }
    }

    public class Factory : BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, Factory>
    {
        protected override TacticalPoint InternalCreateModel(TacticalPointContext context)
        {
            return new TacticalPoint().InitWithContextMain(context);
        }
    }
}
