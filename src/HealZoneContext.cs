/// <summary>
/// Serializable data used to build a HealZone: kit size, enabled flag, cooldown, heal speed and
/// slots.
/// </summary>
[System.Serializable]
public class HealZoneContext : BaseContext, ISlotableContext
{
  public float baseRepairKitAmount = 300f;
  public bool enabled = true;

  public float healingCooldown;

  public float healingSpeed;

	public SlotContext[] slots;

	public SlotContext[] Slots
	{
		get
		{
			return slots;
		}
		set
		{
			slots = value;
		}
	}
}
