/*
 * Passes a pointer click on its object to the shared static Listener, along with the item from
 * Init; clicks before Init or with no listener do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NUInfoProvider : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	public static NUItemInfoComponent Listener { get; set; }
	
	private bool _inited;
	private IItemable _item;

	public void Init(IItemable item)
	{
		_item = item;
		_inited = true;
	}

	public void EmulateClick()
	{
		if (Listener != null && _inited)
		{
			Listener.Set(_item);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		EmulateClick();
	}
}
