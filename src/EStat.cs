/// <summary>
/// Identifiers for tracked stats, from cash, property, travel and delivery goals to kills, quests
/// and faction standing; names with X leave the target amount out, while others, such as CASH_10K
/// or OWN_3_OIL_WELLS, carry it in the name.
/// </summary>
public enum EStat
{
    CASH_10K,
    CASH_25K,
    CASH_50K,
    EARN_X_FROM_DEPOSITS,
    OWN_X_PROPERTIES,
    SMUGGLE_X_TIMES,
    OWN_3_OIL_WELLS,
    OWN_PRODUCTION_CHAIN,
    EARN_X_MONEY,
    BUY_SIERRA,
    COLLECT_ALL_LOCOMOTIVES,
    GET_MAX_SPEED,
    COVER_380K_KM_BY_ONE_LOCO,
    COVER_X_MILES,
    WIN_AUCTION,
    OPEN_ALL_ROADS,
    WIN_THE_GAME,
    NO_FAILED_QUESTS,
    READ_CREDITS_STATS,
    KILL_X_ENEMIES,
    DOUBLE_KILL,
    TRIPPLE_KILL,
    KILL_X_WANTED,
    DELIVER_X_PASSENGERS,
    FIND_ALL_SIBLINGS,
    COMPLETE_X_QUESTS,
    DELIVER_X_CARGO,
    DELIVER_X_MESSAGES,
    BECOME_WANTED,
    UNION_FRIEND,
    CONFEDERATE_FRIEND,
}
