/*
 * Draws rows of caption, value and an optional unit with immediate-mode GUI, one row per Draw
 * call. Pos works as a shared cursor: each call draws at it and then moves it down by height.
 * NextColumn starts a new column to the right, so calls must come in layout order. Nothing here
 * resets Pos between frames.
 */
using UnityEngine;
using UnityEngine.UI;

internal class UITextLine
{
    private const int borderX = 5;
    private const int borderY = 2;

    public static float width = 320f;
    public static float captionWidth = 0.6f;
    public static float valueWidth = 0.2f;
    public static float height = 25f;

    public static Rect Pos = new Rect(500, 500, width, height);

    static Rect tempPos;

    public static void Draw(string caption, string value, string dimension = "")
    {
        // The background box is the row rect grown by 5 on each side horizontally and by 2
        // vertically.
        tempPos.x = Pos.x - borderX;
        tempPos.y = Pos.y - borderY;
        tempPos.width = Pos.width + borderX * 2;
        tempPos.height = Pos.height + borderY * 2;
        GUI.Box(tempPos, string.Empty, UIHelper.GUIStyleFont);        
        
        tempPos = Pos;
        tempPos.x += borderX;
        // By default the caption takes 60% of the row width and the value 20%; with width 320 that
        // is 192 and 64.
        tempPos.width = Pos.width * captionWidth;
        // The shared style's alignment is changed for each label and stays as last set after the
        // call.
        UIHelper.GUIStyleFontEmptyBg.alignment = TextAnchor.MiddleLeft;
        GUI.Label(tempPos, caption, UIHelper.GUIStyleFontEmptyBg);
        
        tempPos.x += tempPos.width;
        tempPos.width = Pos.width * valueWidth;
        UIHelper.GUIStyleFontEmptyBg.alignment = TextAnchor.MiddleRight;
        GUI.Label(tempPos, value, UIHelper.GUIStyleFontEmptyBg);

        if (!string.IsNullOrEmpty(dimension))
        {
            // The unit gets the remaining share after a 5-pixel gap: 20%, or 64 pixels, with the
            // defaults.
            tempPos.x += tempPos.width + 5;
            tempPos.width = Pos.width * (1f - captionWidth - valueWidth);
            UIHelper.GUIStyleFontEmptyBg.alignment = TextAnchor.MiddleLeft;
            GUI.Label(tempPos, dimension, UIHelper.GUIStyleFontEmptyBg);
        }
        
        Pos.y += height;
    }

    public static void NextColumn(float posY)
    {
        // Moves right by one column width plus a 10-pixel gap and restarts the column at posY.
        Pos.x += width + 10;
        Pos.y = posY;
    }
}
