/// <summary>
/// Flags for an HP label's name, icon, HP bar and morale bar, plus the character the label belongs
/// to.
/// </summary>
public struct HpLabelProperties
{
    public bool isEnemy;
    public bool alwaysShowName;
    public bool setNameColor;
    public bool nameColor;
    public bool hideNameOnStation;
    public bool hideIconOnStation;
    public bool drawHpBar;
    public bool drawMoraleBar;
    public Character character;
}
