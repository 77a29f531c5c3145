/*
 * Holds the drop handler that ItemSlot.SetHolder assigns to itself.
 */
using UnityEngine;

public class ItemDropHandler : MonoBehaviour
{
	public IItemDropHandler handler;
}
