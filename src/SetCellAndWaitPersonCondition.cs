/*
 * A cell focus that cannot be clicked through. Instead, it counts as clicked once the character of
 * person puid stands within 0.01 of the focused cell.
 */
using UnityEngine;

public class SetCellAndWaitPersonCondition : SetCellFocusAction
{
    public int puid;

    private Character _character;

    protected override bool InitializeFocusComponent()
    {
        // Click completion is switched off before the base class resolves the cell.
        isFocusAllowClick = false;
        Person person = Game.personPool.PersonById(puid);
        if (person != null && person.character != null)
        {
            _character = person.character;
        }

        return base.InitializeFocusComponent();
    }

    protected override void UpdateInternal(float dt)
    {
        // Recomputed on every update before base.UpdateInternal applies the focus.
        isClicked = _character != null && _character.DistanceTo(_cell) <= 0.01f;
        base.UpdateInternal(dt);
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }
}
