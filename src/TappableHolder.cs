/*
 * Holds an object's input role items for the input manager, plus OnCheck callbacks run before
 * clicks. Start prefers a sibling HoverableComponent for hover, and disabling clears the
 * callbacks.
 */
using System;
using UnityEngine;

public class TappableHolder : MonoBehaviour
{
	public event Action OnCheck;

	public IVisitable visitableItem;
	public IDraggable dragableItem;
	public IHoverable hoverableItem;
	public ISelectable selectableItem;
	public IInteractable interactableItem;

	public void CheckCallbacks()
	{
		if (OnCheck != null)
		{
			OnCheck();
		}
	}

	public void Start()
	{
		var hoverable = GetComponent<HoverableComponent>();

		if (hoverable != null)
		{
			hoverableItem = hoverable;
		}
	}

	private void OnDisable()
	{
		OnCheck = null;
	}
}
