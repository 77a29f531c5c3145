/*
 * Registry of slot providers that finds a slot by its parent id and grid coordinates. Providers
 * register and unregister through the two methods, and lookups scan them in registration order.
 */
using System.Collections.Generic;

/// <summary>
/// Slot manager.
/// </summary>
public class SlotManager : Singleton<SlotManager>
{
  public SlotManager()
  {

  }

  private List<ISlotsProvider> _providers = new List<ISlotsProvider>();

  /// <summary>
  /// Register provider.
  /// </summary>
  public void AddSlotsProvider(ISlotsProvider provider)
  {
    _providers.Add(provider);
  }

  /// <summary>
  /// Unregister provider.
  /// </summary>
  public void RemoveSlotsProvider(ISlotsProvider provider)
  {
    _providers.Remove(provider);
  }

  /// <summary>
  /// Get slot by ParentId and coordinates.
  /// </summary>
  public BaseSlot GetSlotForParentId(int id, int row, int column)
  {
    // Scans every provider and its slots in order; the first slot with matching row and column
    // under a provider with this id is returned, and null means nothing matched.
    for (int i = 0, count = _providers.Count; i < count; i++)
    {
      ISlotsProvider prov = _providers[i];
      if (id == prov.ParentId)
      {
        BaseSlot[] slots = prov.Slots;
        for (int j = 0, slotCount = slots.Length; j < slotCount; j++)
        {
          BaseSlot slot = slots[j];
          if (slot.Row == row && slot.Column == column)
          {
            return slot;
          }
        }
      }
    }
    return null;
  }

  protected override void DestroyInstance()
  {
    // The provider list is null after this, so the instance cannot be used again.
    _providers = null;
  }
}
