/*
 * Component holding a SlotContext through BaseHolder, with no members of its own.
 */
using UnityEngine;

public class SlotContextHolder : BaseHolder<SlotContext>
{
	#region Distanced




	#endregion
}
