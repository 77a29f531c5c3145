using System;
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;

// Auctions in Portland's town hall: a donation raises the town's attitude to the auctions' access, the lots are listed and
// one is entered. The lot's town is drawn with the game's clock-seeded random numbers (about a fifth of the company lots and
// under a half of the share lots fall on Portland), so each test skips time until the events list names a Portland lot.
static class AuctionGame
{
    public const string U = "UIManager/NURoot/";
    public const string R = U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    public const string A = U + "NUAuctionDialog(Clone)/NUAuction/";
    public const string P = U + "NUPanelTop(Clone)/";

    // The town hall's auctions answer, a donation each, then the lots ("Show me the lots." follows the last donation by one row).
    static string[] ToLots(int donations)
    {
        var lines = new System.Collections.Generic.List<string> { "click Portland/TownHall", "run 100", "click " + R + "Say 6", "run 100" };
        for (int i = 0; i < donations; i++) lines.AddRange(new[] { "click " + R + "Say " + (9 + 5 * i), "run 100" });
        lines.AddRange(new[] { "click " + R + "Say " + (10 + 5 * donations), "run 100", "look" });
        return lines.ToArray();
    }

    // The time options' day and night stop, off or back on (the skip then stops at the next event, or at daytime).
    static readonly string[] DayStop = { "click " + P + "TimeOptionsButton", "click " + P + "eventsPanel/TS_DayNightStarted", "click " + P + "TimeOptionsButton" };
    static readonly string[] Skip = { "click " + P + "TimeSkipButton", "run 100", "click " + U + "NUMailDialog(Clone)/okButton", "click " + U + "NUStatisticDialog(Clone)/btnOk", "run 5" };

    // A live game whose events list names a Portland lot of that kind, with the town hall's lots listed after that many
    // donations, and that lot's row. The skip runs from event to event (a company lot every 3 to 4 days), up to 15 skips
    // in each of 4 games; a share lot must be the first (on the third day: an unbid lot's shares go to the Opponent), so
    // up to 20 games of 4 skips.
    public static GameRun.Live WithLot(bool shares, int donations, out string row)
    {
        string kind = shares ? "% of shares - Auction on " : "/Caption/Text: Auction in ";
        for (int i = 0; i < (shares ? 20 : 4); i++)
        {
            var game = new GameRun.Live();
            string look = game.Send("look");
            int skips = 0;
            while (!look.Contains(kind + "Portland") && skips < (shares ? 4 : 15) && !(shares && look.Contains(kind)))
                look = game.Send((skips++ == 0 ? DayStop : new string[0]).Concat(Skip).Concat(new[] { "look" }).ToArray());
            if (look.Contains(kind + "Portland"))
            {
                if (skips > 0) game.Send(DayStop.Concat(Skip).ToArray());
                Match lot = Regex.Matches(game.Send(ToLots(donations)), @"Rows/(Say \d+)/TextBlock/Text: I would like to participate in (.+) Auction\.")
                    .Cast<Match>().First(m => (m.Groups[2].Value == "NPRC Shares") == shares);
                row = lot.Groups[1].Value;
                return game;
            }
            game.Dispose();
        }
        throw new AssertionException("no such lot in Portland");
    }
}

[TestFixture]
public class CompanyAuctionTests
{
    [Test]
    public void CompanyAuctionIsWonOverTheOtherMembersPaidAndListedInTheProperty()
    {
        string row;
        using (var game = AuctionGame.WithLot(false, 1, out row))
        {
            string auction = game.Send("click " + AuctionGame.R + row, "run 100", "look", "click " + AuctionGame.A + "btnStart", "run 120");
            StringAssert.Contains("NUAuction/members/memberItem(Clone)#3/panelName/txt: ", auction);
            string price = Regex.Match(auction, @"NUAuction/lotPrice/txtPrice: (\$[\d,]+)").Groups[1].Value;
            for (int i = 0; i < 5; i++) game.Send("click " + AuctionGame.A + "bids/bidButton(Clone)#3", "run 60");
            string won = game.Send("run 400", "look", "click " + AuctionGame.U + "NUCustomInfoDialog(Clone)/NUCustomInfo/bottom/panelButtonClose(Clone)/btnClose",
                "run 5", "click " + AuctionGame.P + "TrainCargoButton", "run 5", "look");
            int paid = int.Parse(Regex.Match(won, @"You have purchased property in Portland for \$([\d,]+)").Groups[1].Value.Replace(",", ""));
            Assert.That(paid, Is.GreaterThan(int.Parse(price.Substring(1).Replace(",", ""))));
            StringAssert.Contains("animatedMoneyLabel/componentText: " + string.Format("${0:N0}", 1500 - paid), won);
            StringAssert.Contains("NUPlayerStuff(Clone)/table/lineTemplate(Clone)#2/townName/townNameTemplate(Clone)/text: Portland", won);
            StringAssert.DoesNotContain("Exception", game.Output);
        }
    }

    [Test]
    public void BidAboveTheMoneyIsRefusedAndTheLotIsLost()
    {
        string row;
        using (var game = AuctionGame.WithLot(false, 3, out row))
        {
            // $500 over the start price is more than the $500 left: the button is off and the click bids nothing
            string refused = game.Send("click " + AuctionGame.R + row, "run 100", "click " + AuctionGame.A + "btnStart", "run 1",
                "click " + AuctionGame.A + "bids/bidButton(Clone)#3", "run 1", "look");
            string start = Regex.Match(refused, @"NUAuction/lotDescription: Start price is: (\$[\d,]+)").Groups[1].Value;
            StringAssert.Contains("NUAuction/lotPrice/txtPrice: " + start, refused);
            StringAssert.DoesNotContain("NUAuction/members/memberItem(Clone)/panelBid/txt", refused);
            string lost = game.Send("run 3600", "look");
            StringAssert.Contains("NUInfoDialog(Clone)/infoText: You could not buy the lot. Try to win next time.", lost);
            StringAssert.Contains("animatedMoneyLabel/componentText: $500", lost);
            StringAssert.DoesNotContain("NUAuctionDialog(Clone)", game.Send("click " + AuctionGame.U + "NUInfoDialog(Clone)/yesButton", "run 5", "look"));
            StringAssert.DoesNotContain("Exception", game.Output);
        }
    }
}

[TestFixture]
public class ShareAuctionTests
{
    [Test]
    public void ShareAuctionIsBoughtIntoAndTheSharesShow()
    {
        string P = AuctionGame.P;
        string row;
        using (var game = AuctionGame.WithLot(true, 1, out row))
        {
            game.Send("click " + AuctionGame.R + row, "run 100", "click " + AuctionGame.A + "btnStart", "run 120");
            for (int i = 0; i < 5; i++) game.Send("click " + AuctionGame.A + "bids/bidButton(Clone)#3", "run 60");
            string bought = game.Send("run 400", "click " + P + "Shares", "run 200", "look");
            string shares = Regex.Match(bought, @"NUPanelTop\(Clone\)/Shares: (\d+)%").Groups[1].Value;
            Assert.That(int.Parse(shares), Is.InRange(2, 5));
            StringAssert.Contains("NUSharesDialog(Clone)/textLeftBowl: " + shares + "%", bought);
            StringAssert.Contains("NUSharesDialog(Clone)/textRightBowl: 30%", bought);
            StringAssert.DoesNotContain("Exception", game.Output);
        }
    }
}
