/*
 * Holds a flat, serializable snapshot of one auction, company or share, so AuctionManager can save
 * and restore it.
 */
using System;


[Serializable]
public class AuctionCompanyModifier
{
    public string sguid;
    public DateTime startTime;
    public DateTime finishTime;
    public int townId;
    public float priceStart;
    public float priceFinish;
    public float share;
    public EAuctionType type;
    public ActionSet actions;

    public AuctionCompanyModifier()
    {
        this.actions = new ActionSet();
    }

    /// <summary>
    /// Copies the fields one by one; the ActionSet is shared rather than copied, and a null set is
    /// replaced by an empty one.
    /// </summary>
    public AuctionCompanyModifier( AuctionCompanyModifier reference )
    {
        this.sguid = reference.sguid;
        this.startTime = reference.startTime;
        this.finishTime = reference.finishTime;
        this.townId = reference.townId;
        this.priceStart = reference.priceStart;
        this.priceFinish = reference.priceFinish;
        this.share = reference.share;
        this.type = reference.type;
        this.actions = reference.actions ?? new ActionSet();
    }

    /// <summary>
    /// Captures a live auction for saving. It accepts any AuctionBase, so share auctions are stored
    /// in this type too.
    /// </summary>
    public AuctionCompanyModifier( AuctionBase reference )
    {
        this.sguid = reference.sguid;
        this.startTime = reference.StartDate;
        this.finishTime = reference.FinishDate;
        this.townId = reference.TownId;
        this.priceStart = reference.PriceStart;
        this.priceFinish = reference.PriceFinish;
        this.share = reference.Share;
        this.type = reference.Type;
        this.actions = reference.actions ?? new ActionSet();
    }
}
