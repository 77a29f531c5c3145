/*
 * Models a healing zone inside a carriage. Its slots are built from context, and their average
 * position becomes the zone's position. Moving or rotating the zone carries the slots with it.
 * Slot cells are found by asking the parent carriage, looked up by ParentId through
 * CarriageManager, for the cell under each slot. Healing draws on a repair kit pool, whose maximum
 * is the base amount plus a med-kit bonus. The nested Factory builds instances through
 * InitWithContextMain.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class HealZone : TypedModel<HealZoneContext, HealZone>, 
  IInteractiveObject, 
  IRepairKitProvider,
  ICoursable,
  IDirectionProvider,
  IMovable,
  IPositionProvider
{
  private float _healAmountBonus;
  private float _baseHealAmount;
  private float _medKitBonus;
  private float _baseRepairKitAmount;
  private float _repairKitAmount;
  
  public HealZone()
  {
  }

  public Slot[] Slots
  {
    get;
    private set;
  }

  /// <summary>
  /// The zone and every slot shift by the same offset, so their relative layout is preserved.
  /// </summary>
  public void AdjustPosition(Vector3 offset) 
  {
    Position += offset;
    for (int i = 0, iEnd = Slots.Length; i < iEnd; ++i)
    {
      Slots[i].Position += offset;
    }
  }

	/// <summary>
	/// The old position is saved before Position changes. Each slot keeps its offset from the zone,
	/// rotated, and is placed around the new position. Example: with the parent at the origin and a
	/// rotation of 90° about y, a zone at (1,0,0) moves to (0,0,-1).
	/// </summary>
	public void AdjustRotation(Vector3 parentPos, Quaternion rotation)
	{
	  Vector3 oldPosition = Position;
		Vector3 diff = Position - parentPos;
		Position = rotation * diff + parentPos;
		Direction = rotation * Direction;
	  
    for (int i = 0, iEnd = Slots.Length; i < iEnd; ++i)
    {
      Slot slot = Slots[i];
      Vector3 offset = slot.Position - oldPosition;
      slot.Position = rotation * offset + Position;
    }
	}

  /// <summary>
  /// Returns the first slot cell, in array order, that has no character and is not disabled, or
  /// null if there is none.
  /// </summary>
  public Cell EmptySlotCell
  {
    get
    {
      Carriage carriage = CarriageManager.instance.GetById(ParentId);
      foreach (Slot slot in Slots)
      {
        Cell slotCell = carriage.GetCellForPos(slot.Position);
        if (!slotCell.IsOccupiedByCharacter() && !slotCell.IsDisabled)
        {
          return slotCell;
        }
      }
      return null;
    }
  }

  /// <summary>
  /// Returns the first slot cell that is on fire, or null if none is.
  /// </summary>
  public Cell FiredCell
  {
    get
    {
      Carriage carriage = CarriageManager.instance.GetById(ParentId);
      foreach (Slot slot in Slots)
      {
        Cell slotCell = carriage.GetCellForPos(slot.Position);
        if (slotCell.IsOccupiedByFire())
        {
          return slotCell;
        }
      }
      return null;
    }
  }

  public bool Enabled { get; protected set; }
  public float HealingCooldown { get; protected set; }

	public float BaseHealAmount
	{
		get
		{
			return _baseHealAmount;
		}
	}

  public float HealAmount
  {
    get
    {
      return _baseHealAmount + _healAmountBonus;
    }
  }

  /// <summary>
  /// The ratio is taken against the base amount without the med-kit bonus, so it can exceed 1.
  /// Example: base 300 with 450 stored gives 1.5. A base of 0 reports 1.
  /// </summary>
  public float RelativeRepairKitHp
  {
    get
    {
      return _baseRepairKitAmount > 0f ? _repairKitAmount / _baseRepairKitAmount : 1f;
    }
  }

	public float RepairKitHp
	{
		get
		{
			return _repairKitAmount;
		}
		set
		{
			// Assignments are clamped to 0 through RepairKitBaseHp. Anything that lowers the
			// maximum therefore caps later writes.
			_repairKitAmount = Mathf.Clamp(value, 0, RepairKitBaseHp);
		}
	}

  public float RepairKitBaseHp
  {
    get
    {
      return _baseRepairKitAmount + _medKitBonus;
    }
  }

	public float BaseRepairKitAmount
	{
		get
		{
			return _baseRepairKitAmount;
		}
	}

  /// <summary>
  /// Slot heal times start at 0. Each slot keeps its own position and angle from the context.
  /// </summary>
  protected override HealZone InitWithContext(HealZoneContext context)
  {
    Id = NextId;

    HealingCooldown = context.healingCooldown;
    _baseHealAmount = context.healingSpeed;
    // The kit starts full at the context's base amount.
    _baseRepairKitAmount = _repairKitAmount = context.baseRepairKitAmount;
    Enabled = context.enabled;

    Slots = new Slot[context.slots.Length];

    Vector3 position = Vector3.zero;

    for (var i = 0; i < context.slots.Length; ++i)
    {
      Slots[i] = new Slot
      {
        healTime = 0f,
        Position = context.slots[i].position,
        angle = context.slots[i].angle
      };

      position += context.slots[i].position;
    }

    Direction = Vector3.forward;
    // The zone position is the mean of the slot positions. Example: slots at (0,0,0) and (2,0,0)
    // give (1,0,0).
    Position = position / context.slots.Length;

    return this;
  }

  /// <summary>
  /// Sets the current pool as a fraction of the base, ignoring the med-kit bonus. Example: base 300
  /// × 0.5 gives 150. The field is written directly, so the RepairKitHp clamp is not applied here.
  /// </summary>
  public void ApplyModifiers(HealZoneModifiersContext modifierContext)
  {
    _repairKitAmount = _baseRepairKitAmount * modifierContext.relativeRepairKitAmount;
  }

  public void SetHealAmountBonus(float healAmountbonus)
  {
    _healAmountBonus = healAmountbonus;
  }

  /// <summary>
  /// Changing the bonus refills the kit to the new maximum.
  /// </summary>
  public void SetMedKitBonus(float medkitBonus)
  {
    _medKitBonus = medkitBonus;
    RechargeRepairKit();
  }

  /// <summary>
  /// Example: a maximum of 400 with modifier 0.5 stores 200. The setter's clamp caps modifiers
  /// above 1.
  /// </summary>
  public void RechargeRepairKit(float modifier = 1f)
  {
    RepairKitHp = RepairKitBaseHp * modifier;
  }

  /// <summary>
  /// Distances are compared squared to avoid a square root. The zone counts as in range if any slot
  /// is strictly closer than range.
  /// </summary>
  public bool IsInRange(Vector3 pos, float range)
  {
    float squaredRange = range * range;
    for (int i = 0, iEnd = Slots.Length; i < iEnd; ++i)
    {
      Slot slot = Slots[i];
      if ((slot.Position - pos).sqrMagnitude < squaredRange)
      {
        return true;
      }
    }
    return false;
  }

  public bool IsCharacterIn(Character character)
  {
    Carriage carriage = CarriageManager.instance.GetById(ParentId);
    foreach (Slot slot in Slots)
    {
      Cell slotCell = carriage.GetCellForPos(slot.Position);
      if (slotCell.IsOccupied(character))
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Returns dt unchanged when nothing can be healed, and 0 after healing. Each call heals the
  /// smallest of the kit, HealAmount and the missing HP; dt does not scale it. Example: kit 100,
  /// HealAmount 30, patient at 80/100 heals 20 and leaves the kit at 80.
  /// </summary>
  public float Heal(float dt, Character patient)
  {
    if (patient.Hp >= patient.BaseHp || RepairKitHp <= 0)
    {
      return dt;
    }

    float repairAmount = Mathf.Clamp(RepairKitHp, 0, HealAmount);
    repairAmount = Mathf.Clamp(patient.BaseHp - patient.Hp, 0, repairAmount);

    RepairKitHp -= repairAmount;
    patient.AcceptFix(repairAmount);
    return 0f;
  }

  /// <summary>
  /// Picks the free, enabled slot cell whose slot is closest to the target cell, by squared
  /// distance. Returns null when every slot is taken or disabled.
  /// </summary>
  public Cell NearestEmptySlotCell(Cell targetCell)
  {
    Cell cell = null;
    Vector3 targetPos = targetCell.Position;
    float minDist = float.MaxValue;
    Carriage carriage = CarriageManager.instance.GetById(ParentId);
    foreach (Slot slot in Slots)
    {
      Cell slotCell = carriage.GetCellForPos(slot.Position);
      if (slotCell.IsOccupiedByCharacter() || slotCell.IsDisabled)
      {
        continue;
      }
      float dist = Vector3.SqrMagnitude(slot.Position - targetPos);
      if (dist < minDist)
      {
        cell = slotCell;
        minDist = dist;
      }
    }
    return cell;
  }

  #region Nested

  public class Slot : BaseSlot
  {
    public float angle;
    public float healTime;

    public override ECharacterBehavior Behavior { get { return ECharacterBehavior.Default; } }
  }

  public class Factory : BaseFactory<HealZone, HealZoneView, HealZoneController, HealZoneContext, HealZoneContextHolder, Factory>
  {
    protected override HealZone InternalCreateModel(HealZoneContext context)
    {
      return new HealZone().InitWithContextMain(context);
    }    
  }

  #endregion
}
