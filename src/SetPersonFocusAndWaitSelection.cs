/*
 * Highlights person puid, optionally centring the action camera on them, and stays open until that
 * person's character controller is selected. A selection also counts as a click in HandleClick, so
 * selecting the unit directly starts the fade-out without clicking the highlight;
 * CompleteActionInternal then holds completion until the selection is true.
 */
using UnityEngine;

public class SetPersonFocusAndWaitSelection : SetFocusAction
{
    public int puid;
    private Person _person;

    public float radius = 100f;
    /// <summary>
    /// Only takes effect in action mode, where the camera rig is the main camera's parent.
    /// </summary>
    public bool centerCamera = true;
    public Vector3 offsetVector = new Vector3(0f, 1f, 0f);

    private CameraLocomotion _locomotion;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.UIAction;
        }
    }

    protected override bool InitializeFocusComponent()
    {
        if (Game.personPool != null)
        {
            _person = Game.personPool.PersonById(puid);
            if (centerCamera && Game.IsAction)
            {
                if (Camera.main.transform.parent != null)
                {
                    var target = Camera.main.transform.parent;
                    if (target != null)
                    {
                        _locomotion = target.GetComponent<CameraLocomotion>();
                        if (_locomotion != null && _person != null && _person.character != null)
                        {
                            var pos = _person.character.Position;
                            // Keeps the person's x and z but uses the railroad height for y.
                            _locomotion.SetTarget(new Vector3(pos.x, Railroad.RailroadYOffset, pos.z));
                        }
                    }
                }
            }

            // Succeeds whenever the person is found, even if the camera could not be centred.
            return _person != null;
        }

        return false;
    }

    protected override bool CompleteActionInternal()
    {
        if (_person != null && _person.characterController != null)
        {
            var isSelected = _person.characterController.Selected;
            if(isSelected)
            {
                BaseInputManager.IsMouseOverTutorialFocus = null; //reset offset for other ui components
            }
            return isSelected;
        }

        // Logs and returns false, so IsComplete stays false while the person or controller is
        // missing.
        Debug.LogWarning("Skip " + name + " hero or enemy is null");
        return false;
    }

    protected override void UpdateInternal(float dt)
    {
        if (_person != null && _person.character != null && focusComponent != null)
        {
            var scale = GetScaleFactor();
            focusComponent.Set(_person.character.Position + offsetVector, radius, radius * 1.25f, scale);
        }
    }

    protected override bool HandleClick()
    {
        return base.HandleClick() || (_person.characterController != null && _person.characterController.Selected);
    }
}
