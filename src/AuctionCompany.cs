/*
 * Represents an auction for a single business in a town. The first constructor builds a new lot
 * from a StationCompany and an AuctionHolder, draws random start and finish prices and posts an
 * announcement to the info panel; the second rebuilds one from a saved AuctionCompanyModifier. The
 * business itself is never stored: Company looks it up on each read by sguid and TownId, so Name,
 * Description and Finish see null once the town or business is gone. Start lets the player in only
 * if they can afford the start price, and Finish reports a loss or, on a player win, charges the
 * lot price and hands the business to the player.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Zallelia.Dbtool;


public class AuctionCompany : AuctionBase
{
    public AuctionCompany( DateTime startTime, DateTime finishTime, StationCompany company, int townId, AuctionHolder holder
        , ActionSet actions = null
        )
        : base( actions )
    {
        // sguid and TownId must be set before Company is read further down, because the Company
        // property finds the business through both of them.
        sguid = company.sguid;
        StartDate = startTime;
        FinishDate = finishTime;
        TownId = townId;
        Type = EAuctionType.Company;

        // This level-dependent term goes into the finish multiplier only, not into the start one.
        float rate = holder.GetFinishPriceRateByGameLevel(GameLevel.CurrentLevel);

        float fold = holder.foldValue;
        // Both prices multiply the company price by one plus a rate scaled by its own
        // Game.random.Value draw, then pass through MathHelper.RoundIntegerPart with foldValue.
        // For example, price 1000, startPriceRate 0.2 and a draw of 0.5 give 1100 before rounding;
        // finishPriceRate 0.5, a draw of 0.4 and a level rate of 0.1 give 1300 before rounding.
        PriceStart = MathHelper.RoundIntegerPart( company.Price * ( 1 + holder.startPriceRate * Game.random.Value ), fold );
        PriceFinish = MathHelper.RoundIntegerPart( company.Price * ( 1 + holder.finishPriceRate * Game.random.Value + rate ), fold );

        // The announcement is built with placeholders first and filled by Replace afterwards, so
        // the localized templates may put {duration}, {townName}, {info} and {startPrice} in any
        // order.
        var sb = new StringBuilder(SystemClassExtension.Localize("AUCTION", ELCategory.GameLogic));
        sb.AppendLine(string.Empty);
        sb.AppendLine(SystemClassExtension.Localize("For {duration} day(s) in {townName} will held an auction", ELCategory.GameLogic));

        sb.Append(SystemClassExtension.Localize(Company.Name, ELCategory.GameLogic));
        sb.AppendLine(", {info}");
        sb.Append(SystemClassExtension.Localize("Start price is: {startPrice}", ELCategory.GameLogic));

        sb.Replace("{townName}", SystemClassExtension.SetColor(SystemClassExtension.Localize(WorldMap.TownNameById(TownId), ELCategory.Name), UIHelper.ClrHighlight));
        // The duration is total days formatted with "0", so 3.4 days shows as 3.
        sb.Replace("{duration}", SystemClassExtension.SetColor((FinishDate - StartDate).TotalDays.ToString("0"), UIHelper.ClrHighlight));
        sb.Replace("{info}", Company.ProfitToString);
        sb.Replace("{startPrice}", SystemClassExtension.SetColor(UIHelper.MoneyToString(PriceStart, true, false), UIHelper.ClrHighlight));

        UIManager.instance.InfoPanel.AddText(sb.ToString());

    }


    /// <summary>
    /// Restores a saved auction through the base constructor; no announcement is posted and no
    /// prices are drawn.
    /// </summary>
    public AuctionCompany( AuctionCompanyModifier modifier )
        : base( modifier )
    {

    }


    /// <summary>
    /// Resolved on every read rather than cached. It returns null when the town id no longer maps
    /// to a town or when no business in that town's economy has this sguid.
    /// </summary>
    public override StationCompany Company
    {
        get
        {
            var town = Game.wmNodeManager.GetTown( TownId );
            if ( town == null )
            {
                return null;
            }
            return town.Economy.StationCompanyList.Find( x => x.sguid == sguid );
        }
    }


    public override void Start()
    {
        // Entry is refused only when the start price is above the player's money; exactly equal
        // money is enough to open the dialog.
        if ( PriceStart > Game.player.Money )
        {
            var sb = new StringBuilder();
            sb.AppendLine(SystemClassExtension.Localize("You can't take part in auction", ELCategory.GameLogic));
            sb.AppendLine(SystemClassExtension.Localize("The minimum amount of participation in the auction is {money}", ELCategory.GameLogic));
            sb.Replace("{money}", SystemClassExtension.SetColor(UIHelper.MoneyToString(PriceStart, true, false), UIHelper.ClrHighlight));

            UIManager.messagePool.AddMessage(SystemClassExtension.Localize("Info", ELCategory.GameLogic), sb.ToString(), SystemClassExtension.Localize("Ok", ELCategory.GameLogic));

        }
        else
        {
            UIManager.instance.AuctionDialog.Show( true, this );
        }
    }


    public override string Name
    {
        get
        {
            // Returns an empty name rather than failing when the business can no longer be found.
            if ( Company == null )
            {
                return string.Empty;
            }
            var sb = new StringBuilder(SystemClassExtension.Localize("{companyName} Auction", ELCategory.GameLogic)); 
            sb.Replace("{companyName}", SystemClassExtension.Localize(Company.Name, ELCategory.Name));
            return sb.ToString();
        }
    }


    public override string Description
    {
        get
        {
            // Same guard as Name; the profit text is read from the business at call time, so it
            // reflects its current state.
            if ( Company == null )
            {
                return string.Empty;
            }
            var sb = new StringBuilder(SystemClassExtension.Localize("Auction for {companyName}, {profit}, initial bid {initialBid}", ELCategory.GameLogic));
            sb.Replace( "{companyName}", SystemClassExtension.Localize(Company.Name, ELCategory.Name) );
            sb.Replace( "{profit}", Company.ProfitToString );
            sb.Replace( "{initialBid}", UIHelper.MoneyToString( PriceStart, true, false ) );
            return sb.ToString();
        }
    }



    public override string ToString()
    {
        // Uses the raw town name without localization, unlike the announcement built in the
        // constructor.
        var sb = new StringBuilder("{townName}, {day} day(s)");
        sb.Replace("{townName}", WorldMap.TownNameById(TownId));
        sb.Replace("{day}", Days.ToString());
        return sb.ToString();
    }



    public override void Finish( NUAuction.EState state, float lotPrice )
    {
        // The base Finish runs first for every state; the switch only adds the player-facing
        // result.
        base.Finish( state, lotPrice );

        // States other than EnemyBid and PlayerBid, such as the Idle state AuctionManager passes
        // when an auction expires, get nothing beyond the base call.
        switch ( state )
        {
            case NUAuction.EState.EnemyBid:
                if ( Type == EAuctionType.Company )
                {
                    UIManager.instance.InfoDialog.Show(SystemClassExtension.Localize("Auction Company Lost Result", ELCategory.GameLogic)
                                                      , null
                                                      , SystemClassExtension.Localize("You could not buy the lot. Try to win next time.", ELCategory.GameLogic)
                                                      , SystemClassExtension.Localize("Continue", ELCategory.GameLogic)
                                                      , null
                                                      , null
                                                      , (yes, value) =>
                                                        {
                                                            // The auction dialog closes only once the player
                                                            // confirms the result.
                                                            UIManager.instance.AuctionDialog.Show(false);
                                                        }
                                                      );
                }
                else
                {

                    UIManager.instance.InfoDialog.Show(SystemClassExtension.Localize("Auction Shares Lost Result Title", ELCategory.GameLogic)
                                                      , null
                                                      , SystemClassExtension.Localize("Auction Shares Lost Result Body Text", ELCategory.GameLogic)
                                                      , SystemClassExtension.Localize("Continue", ELCategory.GameLogic)
                                                      , null
                                                      , null
                                                      , (yes, value) =>
                                                        {
                                                            UIManager.instance.AuctionDialog.Show(false);
                                                        }
                                                      );
                }
                break;

            // Company is read several times below; this branch stops early if the business has
            // vanished.
            case NUAuction.EState.PlayerBid:
                if ( Company == null )
                {
                    UIManager.instance.AuctionDialog.Show(false);
                    break;
                }

                var sb = new StringBuilder();
                sb.AppendLine(SystemClassExtension.SetColor(SystemClassExtension.Localize(Company.Name, ELCategory.Items), UIHelper.ClrHighlight));
                sb.Append(SystemClassExtension.Localize("You have purchased property in {townName} for {money}", ELCategory.GameLogic));

                
                sb.Replace("{money}", UIHelper.MoneyToString(lotPrice, true, false));
                sb.Replace("{townName}", SystemClassExtension.Localize(Game.wmNodeManager.CurrentTown.Name, ELCategory.Name));

                // Money is charged and ownership set before the count below, so
                // OwnedCompaniesCount already includes this purchase when the quest counter is
                // updated.
                Game.player.ChangeMoney(-lotPrice, EPayment.StationCompany);
                Company.IsOwnedByPlayer = true;

                int ownedCount = Game.economyManager.OwnedCompaniesCount();
                Game.questManager.SetCounter(QuestManager.options.achievementOwnXPropertiesIn1Game, ownedCount);
                
                if (Game.economyManager.IsOwnProductionChain())
                    SALManager.UnlockAchievement(EAchievement.ECONOMY_OWN_PRODUCTION_CHAIN);
                
                Game.statisticManager.SendEvent(EStatKey.BuyStationCompany, Company.Type.ToString());

                // Total Statistic
                ETotalStatKey companyTypeId = StationCompany.IsProductCompany(Company.Type) ? ETotalStatKey.CompanyProductsOwned : ETotalStatKey.CompanyServicesOwned;
                // Product and service companies are counted under separate totals, chosen by
                // StationCompany.IsProductCompany on the company type.
                Game.statisticManager.IncrementTotalStatistic(companyTypeId);

                UIManager.instance.CustomInfoDialog.Show( true, sb.ToString(), Company.SmallIcon );
                // Because achivements featured ( Try 15 boxes of guns in vice market )
                Game.featureManager.CheckConditions();
                break;
        }
    }
}
