/// <summary>
/// Kinds of station, from big, medium and small stations to NPC, Washington, tutorial and
/// trading-post variants.
/// </summary>
public enum EStationType
{
    BigStation,
    MediumStation,
    SmallStation,
    NPCStation,
    WashingtonStation,
    Tutorial,
    TradingPost,
}
