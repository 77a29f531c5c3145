/*
 * Points the focus highlight at the world position of focusObject with a fixed radius. The
 * position is refreshed every update, so a moving object stays covered. Setup succeeds whenever
 * focusObject is assigned, and completion is immediate.
 */
using UnityEngine;

public class Set3DFocus : SetFocusAction
{
    public GameObject    focusObject;
    public float         radius = 50.0f;

    public override GameActionType Actiontype
    {
        get { return GameActionType.UIAction; }
    }

    protected override bool InitializeFocusComponent()
    {
        if (focusObject != null)
        {
            return true;
        }
        return false;
    }

    protected override void UpdateInternal(float dt)
    {
        if (focusObject != null)
        {
            // The position is re-read each update and scaled by GetScaleFactor.
            focusComponent.Set(focusObject.transform.position, radius, GetScaleFactor());
        }
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }
}
