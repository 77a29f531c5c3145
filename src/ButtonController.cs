/*
 * Wraps a callback as a clickable object in the visitor system. Each visitor is routed to its
 * ButtonController overload, and Click runs the callback only if one was given.
 */
using UnityEngine;

public class ButtonController : IVisitable, IInteractable, ISelectable
{
	private readonly System.Action _callBack;
	
	public ButtonController(System.Action callBack)
	{
        _callBack = callBack;
	}

	public void Accept(IVisitor visitor, Vector3 hitPoint)
	{
		visitor.Visit(this);
	}

	public void Click()
	{
		if (_callBack != null)
        {
		    _callBack();
        }
	}

	public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
	{
		selectionVisitor.Select(this);
	}

	public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
	{
		actionVisitor.Interact(this);
	}
}
