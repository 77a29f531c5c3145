/*
 * Groups UI objects so they can be shown or hidden together; each object's priority decides
 * whether it may be shown at all.
 */
using System.Collections.Generic;public class NUGroup
{
	public enum EShowPriority
	{
		Default,
		HideOnly,
	}

	private readonly Dictionary<NUBaseObject, EShowPriority> _uiObjectList;

	public NUGroup()
	{
		_uiObjectList = new Dictionary<NUBaseObject, EShowPriority>();
	}

	public void Add(NUBaseObject baseObject, EShowPriority priority)
	{
		// Null objects and duplicates are ignored, so a second Add of the same object keeps its
		// first priority.
		if (baseObject != null && !_uiObjectList.ContainsKey(baseObject))
		{
			_uiObjectList.Add(baseObject, priority);
		}
	}

	public void Remove(NUBaseObject baseObject)
	{
		_uiObjectList.Remove(baseObject);
	}

	public void Show(bool showState = true)
	{
		foreach (KeyValuePair<NUBaseObject, EShowPriority> uiObject in _uiObjectList)
		{
			if (uiObject.Key != null)
			{
				// HideOnly entries are hidden on both Show(true) and Show(false). Only Default
				// entries follow showState.
				uiObject.Key.Show(showState && uiObject.Value == EShowPriority.Default);
			}
		}
	}
}
