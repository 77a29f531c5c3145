/*
 * Highlights a world-map way between nodes from and to, looked up in the WayCells prefab. Its
 * HandleClick treats a left or right press landing on the highlight image as the click and
 * forwards it to buttons beneath, rather than waiting for a release.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SetWayFocus : SetFocusAction
{
    private WorldMapWayView _way;

    public int from;
    public int to;
    public float radius = 230f;
    bool hitNewUI = true;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.Common;
        }
    }

    protected override bool InitializeFocusComponent()
    {
        // Reads the cell component from the loaded prefab asset itself; a missing prefab or
        // unknown pair leaves _way null and fails initialization.
        var prefabWayCells = Preloader.LoadPrefab("Database/System/WorldMap/WayCells", string.Empty);
        if (prefabWayCells != null)
        {
            var wayCells = prefabWayCells.GetComponent<WMWayCells>();
            _way = wayCells.GetCell(from, to);
        }

        return _way != null;
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }

    protected override void UpdateInternal(float dt)
    {
        focusComponent.Set(_way.transform.position, radius);
    }

    protected override bool HandleClick()
    {
        if (hitNewUI)
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                var pointer = new PointerEventData(EventSystem.current);
                pointer.position = Input.mousePosition;

                var raycastResults = new List<RaycastResult>();

                EventSystem.current.RaycastAll(pointer, raycastResults);
                var isHit = false;
                // Results are ordered nearest first, so only buttons after the highlight image in
                // the list get the forwarded click.
                foreach (var result in raycastResults)
                {
                    var button = result.gameObject.GetComponent<Button>();

                    var isFocusComponent = result.gameObject.name == "FocusComponentImage";

                    if (isFocusComponent)
                    {
                        isHit = true;
                    }


                    if (button != null)
                    {
                        if (isHit)
                        {
                            button.OnPointerClick(pointer);
                        }
                    }
                }

                return isHit;
            }
        }

        // Frames without a press, or with hitNewUI off, use the base check.
        return base.HandleClick();
    }
}
