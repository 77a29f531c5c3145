/*
 * Context holding a settable array of SlotContext entries.
 */
using UnityEngine;

public interface ISlotableContext
{
    SlotContext[] Slots { get; set; }
}
