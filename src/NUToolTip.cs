/*
 * Marks a UI element or a collider-bearing object as a tooltip source and keeps it registered with
 * the tooltip manager while enabled. On enable it chooses UI or collider mode, prepares rich text
 * if requested, and records the name of its top-level UI object. On disable it unregisters. The
 * manager calls IsContainMouse to hit-test UI sources, and GetScreenRect gives the screen bounds
 * used to place the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class NUToolTip : MonoBehaviour
{
    [Multiline]
    public string text;
    public bool useReachText;
    [HideInInspector]
    public string reachText;
    /// <summary>
    /// Shared by all instances. When set, the next instance to enable skips UI mode and registers
    /// by collider, then resets it to false, so it affects only one OnEnable.
    /// </summary>
    public static bool useBoxCollider;
    private RectTransform _rt;

    [HideInInspector]
    public string nameRootGO;

    [HideInInspector]
    public bool isLocalized;
    public bool setPointAtEndOfString = true;
   
    private void SetNameRootGo()
    {
        Transform go = transform;
        int index = 0;
        // Walks up at most 20 levels. It stores the name of the ancestor directly under a parent
        // named "NURoot", or of the topmost transform if the chain ends first. If neither happens
        // within 20 steps, nameRootGO keeps its old value.
        while (index < 20)
        {
            if (go.parent != null)
            {
                if (go.parent.gameObject.name == "NURoot")
                {
                    nameRootGO = go.gameObject.name;
                    break;
                }
                go = go.parent;
            }
            else
            {
                nameRootGO = go.gameObject.name;
                break;
            }
            index++;
        }
    }
    
    public EToolTipType Type { get; private set; }

	private void OnEnable() 
    {
        if (useReachText)
        {
            // reachText is rebuilt on every enable; text already marked as localized is used as
            // is.
            reachText = isLocalized ? text : text.Localize(ELCategory.Tooltip);
            reachText = reachText.GetRTF();
        }
	    if (!useBoxCollider)
        {
            _rt = gameObject.GetComponent<RectTransform>();
            if (_rt != null)
            {
                Type = EToolTipType.UI;
                UIManager.instance.ToolTipManager.Add(this);
                SetNameRootGo();
                return;
            }


        }
	    // Reached when there is no RectTransform or the shared flag was set. If neither this
	    // object nor its children has a Collider, the tooltip is not registered and Type keeps its
	    // previous value.
	    useBoxCollider = false;
	    var col = gameObject.GetComponent<Collider>();
        if (col == null)
        {
            col = gameObject.GetComponentInChildren<Collider>();
        }
	    if (col != null)
	    {
	        Type = EToolTipType.Collider;
	        UIManager.instance.ToolTipManager.Add(this);
        }
	}
	private void OnDisable()
	{
        if(UIManager.IsAlive)
            UIManager.instance.ToolTipManager.Remove(this);
	}


    public bool IsContainMouse(Vector3 mousePos)
    {
        bool isContain = Type == EToolTipType.UI && IsRectContainMouse(_rt, mousePos);
        if (!isContain)
            return false;
        
        // The raycast uses Input.mousePosition and only the frontmost hit counts. Walking up from
        // that hit to the nearest NUToolTip means a nested tooltip wins over an enclosing one, so
        // this returns true only when no other tooltip lies between the hit and this object.
        var pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;
        var raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raycastResults);
        if (raycastResults.Count == 0)
            return false;
        
        Transform go = raycastResults[0].gameObject.transform;
	    var toolTip = go.GetComponent<NUToolTip>();
	    while (go != null && toolTip == null)
	    {
           	go = go.parent;
	        if (go != null)
	            toolTip = go.GetComponent<NUToolTip>();
	    }

	    return toolTip == this;
    }

    private static bool IsRectContainMouse(RectTransform rectTransform, Vector3 mousePosition)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, mousePosition);
    }

    public static Rect GetScreenRect(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        float xMin = float.PositiveInfinity;
        float xMax = float.NegativeInfinity;
        float yMin = float.PositiveInfinity;
        float yMax = float.NegativeInfinity;

        // Takes the minimum and maximum of the four projected corners, so a rotated rect yields
        // its axis-aligned screen bounds; for example, corners at x 100 and 300 and y 50 and 120
        // give Rect(100, 50, 200, 70).
        for (int i = 0; i < 4; i++)
        {
            // For Canvas mode Screen Space - Overlay there is no Camera; best solution I've found
            // is to use RectTransformUtility.WorldToScreenPoint with a null camera.

            Vector2 screenCoord = RectTransformUtility.WorldToScreenPoint(null, corners[i]);
            if (screenCoord.x < xMin)
                xMin = screenCoord.x;
            if (screenCoord.x > xMax)
                xMax = screenCoord.x;
            if (screenCoord.y < yMin)
                yMin = screenCoord.y;
            if (screenCoord.y > yMax)
                yMax = screenCoord.y;
        }

        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }
}
