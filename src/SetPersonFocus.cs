/*
 * Highlights person puid from the person pool with a circle scaled by camera zoom; the step
 * completes on the base click or timer alone.
 */
using UnityEngine;

public class SetPersonFocus : SetFocusAction
{
    public int puid;
    private Person _person;

    public float radius = 100f;
    public Vector3 offsetVector = new Vector3(0f, 1f, 0f);

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.PersonAction;
        }
    }

    protected override bool InitializeFocusComponent()
    {
        _person = null;
        _person = Game.personPool.PersonById(puid);
        // A missing person or character fails initialization, which disables the step.
        return _person != null && _person.character != null;
    }


    protected override void UpdateInternal(float dt)
    {
        if (_person != null && _person.character != null)
        {
            // GetScaleFactor gives 2 - RelativeZoom in action or station mode, else 1.
            var scale = GetScaleFactor();
            focusComponent.Set(_person.character.Position + offsetVector, radius, radius * 1.25f, scale);
        }
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }
}
