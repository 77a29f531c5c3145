/*
 * Holds the cursor textures for each kind of pointer action, such as attack, repair, heal, turret
 * targeting and the sniper levels, plus a disabled cursor. It also holds two colors for ability
 * zones. Designers fill these serializable fields in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class SpecialModifiersMouseContext : BaseSpecialModifiersContext
{
    public Texture2D defaultCursor;
    public Texture2D enemyCursor;
    public Texture2D fireCursor;
    public Texture2D fixCursor;
    public Texture2D coalCursor;
    public Texture2D healCursor;
    public Texture2D turretCursor;

    public Texture2D speakCursor;
    public Texture2D standCursor;
    public Texture2D sitCursor;

    public Texture2D knifeCursor;
    public Texture2D bombCursor;
    public Texture2D dynamiteCursor;

    public Texture2D turretTargetCursor;

    public Texture2D sniper1Cursor;
    public Texture2D sniper2Cursor;
    public Texture2D sniper3Cursor;

    public Texture2D disabledCursor;

    /// <summary>
    /// By default an allowed ability zone is drawn green and a disallowed one red.
    /// </summary>
    public Color abilityEnabledZoneColor = Color.green;
    public Color abilityDisabledZoneColor = Color.red;
}
