/*
 * Supplies slots as a BaseSlot array together with a parent id.
 */
using UnityEngine;

public interface ISlotsProvider
{
    BaseSlot[] Slots { get; }
    int ParentId { get; }
}
