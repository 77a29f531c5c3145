/// <summary>
/// Event keys for statistics: NPC dialogs, station visits, purchases, battle results, upgrades,
/// auctions, quests, language and reading the credits.
/// </summary>
public enum EStatKey
{
    DialogAggrNpc,
    DialogPeacefulNpc,
    VisitStation,
    BuyCarriage,
    BuyLocomotive,
    BuyGoods,
    BattleResult,
    GameType,
    CarriageUpgrade,
    BuyStationCompany,
    Auction,
    Quest,
    Language,
    ReadCredits,
}
