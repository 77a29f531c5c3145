/*
 * Holds one auction's dates, town, prices, share and type, and settles the auction when it ends.
 * Its status properties read the live game date and player money, so they change as time passes
 * without being set. Finish reports the outcome to statistics and runs the fail or success
 * actions, then the common actions. It then removes the auction from the economy and history
 * managers, refreshes quests and, if a UI is alive, the event panel and top panel.
 */
using System;
using UnityEngine;

public class AuctionBase {
    public AuctionBase(ActionSet _actions = null) {
        // A null argument gets a fresh empty ActionSet, so Finish can use actions on this path
        // without a null check.
        actions = _actions ?? new ActionSet();
    }

    public AuctionBase(AuctionCompanyModifier modifier) { ApplyModifier(modifier); }

    public string sguid { get; protected set; }
    public DateTime StartDate { get; protected set; }
    public DateTime FinishDate { get; protected set; }
    public int TownId { get; protected set; }
    /// <summary>
    /// Strictly after the finish date, so on the finish date itself the auction still counts as
    /// open.
    /// </summary>
    public bool IsFinished { get { return Game.timeLine.Date > FinishDate; } }
    public bool IsAllowed { get { return Game.player.Money >= PriceStart; } }
    /// <summary>
    /// Whole days left, truncated toward zero; e.g. 2.9 days remaining gives 2, and once more than
    /// a day has passed the value turns negative.
    /// </summary>
    public int Days { get { return (int)(FinishDate - Game.timeLine.Date).TotalDays; } }
    public float PriceStart { get; protected set; }
    public float PriceFinish { get; protected set; }
    public int Share { get; protected set; }
    public EAuctionType Type { get; protected set; }
    public virtual StationCompany Company { get { return null; } }
    public virtual string Name { get { return string.Empty; } }
    public virtual string Description { get { return string.Empty; } }
    public ActionSet actions;

    public void ApplyModifier(AuctionCompanyModifier modifier) {
        sguid = modifier.sguid;
        StartDate = modifier.startTime;
        FinishDate = modifier.finishTime;
        TownId = modifier.townId;
        PriceStart = modifier.priceStart;
        PriceFinish = modifier.priceFinish;
        Share = (int)modifier.share;
        Type = modifier.type;
        actions = modifier.actions;
    }

    public virtual void Start() {
    }

    public virtual void Finish(NUAuction.EState state, float lotPrice) {
        // Only an enemy bid and a player bid are told apart; every other state is handled exactly
        // like a loss.
        if (state == NUAuction.EState.EnemyBid) {
            Game.statisticManager.SendEvent(EStatKey.Auction, EStatVal.AuctionLose);
            actions.DoFailActions();
        }
        else if (state == NUAuction.EState.PlayerBid) {
            Game.statisticManager.SendEvent(EStatKey.Auction, EStatVal.AuctionWin);
            actions.DoSuccessActions();
            SALManager.UnlockAchievement(EAchievement.ACTION_WIN_AUCTION);
        }
        else {
            Game.statisticManager.SendEvent(EStatKey.Auction, EStatVal.AuctionLose);
            actions.DoFailActions();
        }

        // The common actions run after the outcome-specific ones, whatever the outcome.
        actions.DoActions();

        Game.economyManager.auctionManager.Remove(this);
        Game.historyEventManager.RemoveAuctionEvent(this);
        Game.questManager.Update();

        // Guarded so an auction can be settled even when no UI instance is alive.
        if (UIManager.IsAlive) {
            UIManager.instance.UpdateEventPanel();
            UIManager.instance.PanelTop.UpdateInfo();
        }
    }
}
