/*
 * Represents an auction for a package of the main game company's shares. The main constructor
 * prices the package from the player's level and a random spread, places it in a town, posts an
 * announcement, and generates a quest with a mail that activates it; the auction's success and
 * fail actions then complete or fail that quest. A second constructor restores a saved auction
 * without repeating any of this. Start opens the dialog for a share auction in the player's
 * current town, and Finish charges the player on a win or shows a loss notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Zallelia.Dbtool;


public class AuctionShare : AuctionBase
{
    public AuctionShare( DateTime start, DateTime finish, float share, string townName, ActionSet actions ) : base( actions )
    {
        var holder = AuctionManager.Holder;

        Type = EAuctionType.Share;

        // Unlike company auctions, each share auction gets a fresh guid rather than one taken from
        // an existing object.
        var guid = Guid.NewGuid();
        sguid = guid.ToString();
        // The share amount is truncated to an int, so 2.7 becomes 2.
        Share = (int)share;
        StartDate = start;
        FinishDate = finish;

        // The start price is the base price scaled to the share percent and raised by level. Base
        // 10000, 5 percent, rate 0.1 and level 2 give 500 times 1.2, which is 600.
        PriceStart = holder.allShareBasePrice * Share / 100f * ( 1 + holder.sharePriceRateByGameLevel * Game.player.Level );
        var finalPrice = PriceStart * ( 1 + holder.shareFinalPriceRateByGameLevel * Game.player.Level );
        // percent multiplies finalPrice directly rather than as one plus a rate.
        // shareFinalPriceRate sets the level of the finish price, and the spread adds a random
        // part on top.
        float percent = holder.shareFinalPriceRate + holder.shareFinalPriceRateSpread * Game.random.Value;
        PriceFinish = finalPrice * percent;



        // select randon town for AuctionShare, preferbule cities only

        var towns = Game.wmNodeManager.TownList;
        // Candidate towns are big or medium stations. This list must not be empty, because an
        // index is drawn from it.
        var listTown = new List<WorldMapTown>();
        foreach ( var item in towns )
        {
            if ( ( item.StationType == EStationType.BigStation ) | ( item.StationType == EStationType.MediumStation ) )
            {
                listTown.Add( item );
            }
        }

        TownId = listTown[ Game.random.Range( 0, listTown.Count ) ].ParentId;
        // A given townName overrides the random pick; otherwise the name is derived from the
        // picked id. Either way, TownId and townName refer to one town for the lookups below.
        if (!string.IsNullOrEmpty(townName))
        {
            TownId = WorldMap.TownIdByName(townName);
        }
        else
        {
            townName = WorldMap.TownNameById(TownId);
        }


        var town = Game.wmNodeManager.GetTown( townName );
        var duration = FinishDate - StartDate;
        float days = (float)duration.TotalDays;



        var sb1 = new StringBuilder(SystemClassExtension.Localize("AUCTION", ELCategory.GameLogic));
        sb1.AppendLine(string.Empty);
        sb1.AppendLine(SystemClassExtension.Localize("For {duration} day(s) in {townName} will held an auction", ELCategory.GameLogic));

        sb1.Append(SystemClassExtension.Localize("{shares} shares of {MainGameCompany}", ELCategory.GameLogic));
        sb1.Append(", ");
        sb1.Append(SystemClassExtension.Localize("Start price is: {startPrice}", ELCategory.GameLogic));

        sb1.Replace("{townName}",   SystemClassExtension.SetColor(SystemClassExtension.Localize(townName, ELCategory.Name), 
                                    UIHelper.ClrHighlight
                        ));
        sb1.Replace("{duration}",   SystemClassExtension.SetColor(days.ToString("0"), UIHelper.ClrHighlight));
        sb1.Replace("{shares}",     UIHelper.IntPercentToString(Share));
        sb1.Replace("{startPrice}", SystemClassExtension.SetColor(UIHelper.MoneyToString(PriceStart, true, false), UIHelper.ClrHighlight));
        sb1.Replace("{MainGameCompany}", SystemClassExtension.Localize("MainGameCompany", ELCategory.GameLogic));

        UIManager.instance.InfoPanel.AddText( sb1.ToString() );



        // The town must have a town hall building; its person becomes the quest clerk and the
        // mail's sender.
        var cityHallBuilding = town.BuildingData( ETownBuilding.TownHall );
        var cityHallBuildingManager = new PersonRef(cityHallBuilding.person);

        var factList = new WariantFList();
        var wShare = new Wariant();
        wShare.AddValue<VValueInt>("sharePercent").value = Share;
        var wPrice = new Wariant();
        wPrice.AddValue<VValueFloat>("startPrice").value = PriceStart;
        var wGuid = new Wariant();
        wGuid.AddValue<VValueString>("auctionGuid").value = sguid;
        var wTown = new Wariant();
        wTown.AddValue<VValueString>("town").value = townName;
        var wManager = new Wariant();
        wManager.AddValue<VValuePersonRef>("cityHallClerk").value = cityHallBuildingManager;

        factList.Add( wShare );
        factList.Add( wPrice );
        factList.Add( wGuid );
        factList.Add( wTown );
        factList.Add( wManager );
        // The facts are applied before the quest is created from the template, and the same list
        // later fills the mail's placeholders.
        factList.ApplyValues();

        var quest = Game.questManager.CreateQuestBytemplate( "Shares Auction", ref factList );
        Game.questManager.AddGeneratedQuest( quest );

        var questRef = new QuestRef(quest.id);

        var data = new MailData
        {
            type = EMailType.FYI,
            name = "Shares Auction in {town}",
            subject = "Shares_Auction_Mail_Subject {sharePercent} {town} {duration} {startPrice} {cityHallClerk}",
            body = "Shares_Auction_Mail_Body {sharePercent} {town} {duration} {startPrice} {cityHallClerk}",
            quest = questRef,
            guid = new GuidContext(),
            from = cityHallBuildingManager,
            watermark = new SpriteRef(),
        }
            ;
        var mail = new Mail(data, factList, Game.timeLine.GameDays);


        // Opening the mail activates the quest; the auction's own actions complete it on a win and
        // fail it on a loss.
        mail.data.actions.actions.Add(QuestAction.ActivateQuestAction(questRef));
        actions.successActions.Add(QuestAction.CompleteQuestAction(questRef));
        actions.failActions.Add(QuestAction.FailQuestAction(questRef));

        Game.mailManager.AddMail(mail);
        Game.mailManager.ShowMailIfAny();
    }


    public AuctionShare( AuctionCompanyModifier modifier ) : base( modifier )
    {

    }


    public override string Name
    {
        get
        {
            var sb = new StringBuilder(SystemClassExtension.Localize("NPRC Shares Auction", ELCategory.GameLogic));
            return sb.ToString();
        }
    }


    public override string Description
    {
        get
        {
            var sb = new StringBuilder(SystemClassExtension.Localize("Auction for {MainGameCompany} shares, package {share}", ELCategory.GameLogic));
            sb.Replace("{MainGameCompany}", SystemClassExtension.Localize("MainGameCompany", ELCategory.GameLogic));
            sb.Replace( "{share}", UIHelper.IntPercentToString( Share ) );
            return sb.ToString();
        }
    }


    /// <summary>
    /// Opens the first share auction whose TownId equals the player's current node, which need not
    /// be this instance. Does nothing when none matches.
    /// </summary>
    public override void Start()
    {
        foreach ( var auction in Game.economyManager.auctionManager.AuctionList )
        {
            if ( auction.Type == EAuctionType.Share && auction.TownId == Game.player.CurrentNodeId )
            {
                UIManager.instance.AuctionDialog.Show( true, auction );
                break;
            }
        }
    }


    public override string ToString()
    {
        var sb = new StringBuilder("Share {share}, {day} day(s)");
        sb.Replace("{share}", SystemClassExtension.SetColor(UIHelper.IntPercentToString(Share), UIHelper.ClrHighlight));
        sb.Replace("{day}", Days.ToString());
        return sb.ToString();
    }



    public override void Finish( NUAuction.EState state, float lotPrice )
    {
        base.Finish( state, lotPrice );

        switch ( state )
        {
            case NUAuction.EState.EnemyBid:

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
                break;

            case NUAuction.EState.PlayerBid:
                // A win only charges the lot price here; the share transfer is set up in the
                // success actions instead.
                Game.player.ChangeMoney(-lotPrice, EPayment.None);
                UIManager.instance.AuctionDialog.Show(false);
                break;
        }
    }

}
