using UnityEngine;

// below are namespaces you need to include for AutoHideScrollbar to work
using UnityEngine.UI;

/// <summary>
/// This script will automatically hide a UI ScrollBar if it is not needed i.e. if there is no need to scroll.
/// You can also disable the scrolling when there is nothing to scroll. This has the advantage you can
/// scroll when you press anywhere in the window, not just inside the scrollbar
/// 
/// To set this script up:
///     1. Attach to a UI "Scroll Rect" object
///     2. Attach a vertical or horizontal Scrollbar to the Scroll Rect and setup as normal. You will also
///         need a background image attached to the scrollbar
///     3. Set properties in Inspector such as the alsoDisableScrolling boolean
/// </summary>
/// 
[RequireComponent(typeof(ScrollRect))]
public class AutoHideScrollBar : MonoBehaviour {

    // if true, the scroll bar will be hidden and scrolling disabled if there is no need to scroll 
    public bool alsoDisableScrolling = false;
  

    // ------- Private data -------
    
    // below is the amount of offset between no scrolling and scrolling, since we hit 0.99 instead
    // of 1.0 when we want to trigger the scroll bar hide.
    private const float DISABLE_RANGE = 0.99f;

    /// <summary>
    /// Filled in Start via RequireComponent, so Update needs no null check for it.
    /// </summary>
    private ScrollRect scrollRect;

    // cache scroll bar informaiton 
    private class ScrollbarClass
    {
        public Scrollbar bar;
        /// <summary>
        /// Tracks the shown state of the bar so the GameObject is toggled only when the state
        /// changes, not every frame.
        /// </summary>
        public bool active;
    }

    private ScrollbarClass scrollbarVertical;
    private ScrollbarClass scrollbarHorizontal;



	/// <summary>
	/// A missing bar leaves its field null, and Update then skips that axis.
	/// </summary>
	void Start () {

        // find UI scroll bar component
        scrollRect = gameObject.GetComponent<ScrollRect>();

        // note if vertical scroll bar was found
        if (scrollRect.verticalScrollbar != null)
        {
            // Starts as active to match a bar that is visible in the scene; the first Update hides
            // it if the content fits.
            scrollbarVertical = new ScrollbarClass()
            {
                bar = scrollRect.verticalScrollbar,
                active = true
            };
        }

        // note if horizontal scroll bar was found
        if (scrollRect.horizontalScrollbar != null)
        {
            scrollbarHorizontal = new ScrollbarClass()
            {
                bar = scrollRect.horizontalScrollbar,
                active = true
            };
        }

        // If no scroll bar found let's let the developer know
        if (scrollbarVertical == null && scrollbarHorizontal == null)
        {
            Debug.LogWarning(transform.name + " must have a horizontal or vertical scrollbar attached to the Scroll Rect for AutoHideUIScrollbar to work");
        }
    } // Start()
	
	// The scroll bar size ranges from 0.0 when it is off all the way to 1.0 when we can scroll the full screen. So
    // for example, if the scroll bar is half way (meaning half the screen is hidden) the size_ = 0.5f, for example.
	void Update () {
	    // Checked every frame because content size can change at any time, for example when list
	    // items are added.
	    if (scrollbarVertical != null)
        {
            SetScrollBar(scrollbarVertical, true);
        }

        if (scrollbarHorizontal != null)
        {
            SetScrollBar(scrollbarHorizontal, false);
        }
	}

    // This method decides whether we need to show the current scroll bar or hide it, and also decides whether to 
    // disable the scroll rect when there is nothing to scroll.
    // 'vertical' controls whether we are checking for a vertical or horizontal scroll bar.
    void SetScrollBar(ScrollbarClass scrollbar, bool vertical)
    {
        // if we are currently showing and we shouldn't be, then hide
        if (scrollbar.active && scrollbar.bar.size > DISABLE_RANGE)
        {
            // A size above 0.99 means the content nearly fits in the view, so the bar is hidden. A
            // size of exactly 0.99 matches neither branch and leaves the state unchanged.
            SetBar(scrollbar, false, vertical);

        }
        // if we are hiding the scroll bar and we should be showing it, then show it!
        else if (!scrollbar.active && scrollbar.bar.size < DISABLE_RANGE)
        {
            SetBar(scrollbar, true, vertical);
        }
    } // SetScrollBar()

    void SetBar(ScrollbarClass scrollbar, bool active, bool vertical)
    {
        // first hide the actual scroll bar control
        scrollbar.bar.gameObject.SetActive(active);
        // also note the state of the scroll bar
        scrollbar.active = active;

        // if we are also disabling scrolling if the scroll bar is hidden, let's do that too
        if (alsoDisableScrolling)
        {
            // disable the vertical scroll rect 
            if (vertical)
            {
                // Scrolling on an axis is turned back on together with its bar, so the axis only
                // scrolls while its bar is shown.
                scrollRect.vertical = active;
            }
            // disable the horizontal scroll rect
            else
            {
                scrollRect.horizontal = active;
            }
        }   // if (_alsoDisableScrolling)
    } // SetBar()
}
