/// <summary>
/// Outcome values for stat events, grouped by prefix: dialog choices, battle results and auction
/// results.
/// </summary>
public enum EStatVal
{
    DlgMoney,
    DlgChase,
    DlgAmbush,
    DlgEnterStation,
    DlgSkipStatioin,
    BattleResultWin,
    BattleResultLose,
    AuctionWin,
    AuctionLose,
    AuctionSkip,
}
