/*
 * Sets the hardware cursor texture from a cursor-type enum, looking textures up in the mouse
 * section of a shared settings context. It remembers the last type it applied, so repeated
 * requests for the same type skip Cursor.SetCursor unless forced. SetAsDefault remaps which
 * texture the Default type shows; it changes what later Default requests display, not the cursor
 * currently on screen.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class CursorManager : Singleton<CursorManager>
{
    private ECursorType _prevCursorType;
    /// <summary>
    /// The hotspot stays at the texture's top-left corner for every cursor type.
    /// </summary>
    private readonly Vector2 _cursorPos = Vector2.zero;
    private Texture2D _currentDefault;

    public CursorManager()
        :base()
    {
        // NumOf serves as a "nothing applied yet" marker, so the SetCursor call below always
        // differs from it and applies the texture.
        _prevCursorType = ECursorType.NumOf;
        _currentDefault = BaseSpecialModifiers<SpecialModifiersMouse, SpecialModifiersMouseContextHolder, SpecialModifiersMouseContext>.Context.defaultCursor;
        SetCursor( ECursorType.Default, false );

        Cursor.visible = true;
    }

    /// <summary>
    /// Empty override: this singleton registers nothing with the lifetime manager.
    /// </summary>
    protected override void RegisterInLifeTimeManager()
    {
    }

    private Texture2D GetTexture( ECursorType cursorType )
    {
        var context = BaseSpecialModifiers<SpecialModifiersMouse, SpecialModifiersMouseContextHolder, SpecialModifiersMouseContext>.Context;
        switch ( cursorType )
        {
            case (ECursorType.Default):
                // Returns the remapped default, not the context's defaultCursor.
                return _currentDefault;

            case ECursorType.Enemy:
                return context.enemyCursor;

            case ECursorType.Fire:
                return context.fireCursor;

            case ECursorType.FixPoint:
                return context.fixCursor;

            case ECursorType.Coal:
                return context.coalCursor;

            case ECursorType.Heal:
                return context.healCursor;

            case ECursorType.Turret:
                return context.turretCursor;

            case ECursorType.Speak:
                return context.speakCursor;

            case ECursorType.Stand:
                return context.standCursor;

            case ECursorType.Sit:
                return context.sitCursor;

            case ECursorType.Knife:
                return context.knifeCursor;

            case ECursorType.Bomb:
                return context.bombCursor;

            case ECursorType.Dynamite:
                return context.dynamiteCursor;

            case ECursorType.TurretTarget:
                return context.turretTargetCursor;

            case ECursorType.Sniper1:
                return context.sniper1Cursor;

            case ECursorType.Sniper2:
                return context.sniper2Cursor;

            case ECursorType.Sniper3:
                return context.sniper3Cursor;

            case ECursorType.Disabled:
                return context.disabledCursor;

            // Types without their own case, NumOf included, fall back to the context default
            // rather than the remapped one.
            default:
                return context.defaultCursor;
        }
    }

    public void SetCursor( ECursorType cursorType, bool force = false )
    {
        // After SetAsDefault while the cursor is already Default, force is needed, because the
        // type alone has not changed.
        if ( _prevCursorType != cursorType || force )
        {
            _prevCursorType = cursorType;
            var texture = GetTexture( cursorType );
            Cursor.SetCursor( texture, _cursorPos, CursorMode.Auto );
        }
    }

    public void SetAsDefault( ECursorType newType )
    {
        // Default is special-cased because passing it through GetTexture would return the current
        // remapped texture instead of restoring the context's own; any other type copies that
        // type's texture as it is at call time.
        _currentDefault = newType == ECursorType.Default ? BaseSpecialModifiers<SpecialModifiersMouse, SpecialModifiersMouseContextHolder, SpecialModifiersMouseContext>.Context.defaultCursor : GetTexture( newType );
    }
}
