/*
 * Runs scripted game sessions through GameRun.Play, each in a fresh data directory, and checks the
 * printed output of the economy screens; one test checks EconomyEntityContext's copy constructor
 * directly with no session. Each script is a list of clicks, sets, frame runs and 'look' dumps.
 * Most tests split the output at a repeated click line so that each piece holds the state before
 * or after one action. The constants U and Say build those click paths, and InPortlandMarket gives
 * the market tests a shared route to Portland's market, onto which each test adds its own lines.
 */
using System;
using System.Linq;
using NUnit.Framework;

// The economy's screens from the top panel: reputation (raised by a bank credit returned early), the economy overview,
// the property screen and the monthly report at the turn of a month; the goods-on-market panel and a typed trade amount in a market;
// an auction announced in the events list.
[TestFixture]
public class EconomyTests
{
    /// <summary>
    /// Prefix for clicks on the UI root; every path built from it is also the marker that the
    /// output is split on.
    /// </summary>
    const string U = "click UIManager/NURoot/";
    /// <summary>
    /// Ends in a space, so Say + 2 gives the click on the chat row "Say 2".
    /// </summary>
    const string Say = U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say ";

    [Test]
    public void ReputationRisesWithACreditReturned()
    {
        // The Attitude button is clicked twice, once before the bank credit steps and once after
        // them, and each click is followed by a look.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            U + "NUPanelTop(Clone)/Attitude", "run 5", "look", U + "NUReputation(Clone)/Panel/TRU/closeButton",
            "click Portland/Bank", "run 100", Say + 2, "run 100", U + "NUPersonDialog(Clone)/Left/BankPanel/NUBankPanel/button", "run 100",
            U + "NUPersonDialog(Clone)/Left/BankOps/NUBankOps/currentOperationItemParentGO/0/Right/btnTake", "run 5",
            U + "NUInfoDialog(Clone)/yesButton", "run 100", Say + 4, "run 100", U + "NUPanelTop(Clone)/Attitude", "run 5", "look"));
        // Two Attitude clicks give three pieces: screens[0] is everything before the first click,
        // screens[1] is the reputation before the credit and screens[2] is the reputation after
        // it; the count of 3 proves there were exactly two clicks.
        string[] screens = output.Split(new[] { "> " + U + "NUPanelTop(Clone)/Attitude" }, StringSplitOptions.None);
        Assert.AreEqual(3, screens.Length);
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("NUReputation(Clone)/Union/value: 0", screens[1]);
        StringAssert.Contains("NUReputation(Clone)/Union/text: Neutral", screens[1]);
        StringAssert.Contains("NUReputation(Clone)/Union/value: +2", screens[2]);
        StringAssert.Contains("NUReputation(Clone)/Bandits/value: 0", screens[2]);
    }

    [Test]
    public void OverviewPropertyAndMonthlyReport()
    {
        string P = U + "NUPanelTop(Clone)/";
        // A list, so that the ten time skips can be added in a loop before the final lines.
        var lines = new System.Collections.Generic.List<string>(GameRun.AfterNewGame(
            P + "Money", "run 5", U + "NUEconomy(Clone)/header/buttonSortByTownName", "run 2", "look", U + "NUEconomy(Clone)/Panel/TRU/closeButton",
            P + "TrainCargoButton", "run 5", U + "NUPlayerStuff(Clone)/togleShowAllTowns", U + "NUPlayerStuff(Clone)/header/sortByTownName", "run 2", "look",
            U + "NUPlayerStuff(Clone)/Panel/TRU/closeButton",
            "click Portland/Bank", "run 100", Say + 2, "run 100", U + "NUPersonDialog(Clone)/Left/BankPanel/NUBankPanel/button", "run 100", Say + 4, "run 100",
            P + "TimeOptionsButton", P + "eventsPanel/TS_OneDayPassed", P + "eventsPanel/TS_DayNightStarted", P + "TimeOptionsButton", "run 2"));
        // Ten skips, each followed by 30 frames, carry the game past the turn of the month, where
        // the statistic dialog opens.
        for (int i = 0; i < 10; i++) lines.AddRange(new[] { P + "TimeSkipButton", "run 30" });
        lines.AddRange(new[] { "look", U + "NUStatisticDialog(Clone)/btnOk", "run 2", "look" });
        string output = GameRun.Play(GameRun.NewDataDir(), lines.ToArray());
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("NUEconomy(Clone)/scroll/content/lineItem (0)/panelTown/txtTown: Boston", output);
        StringAssert.Contains("NUEconomy(Clone)/scroll/content/lineItem (1)/panelTown/txtTown: Portland", output);
        StringAssert.Contains("NUPlayerStuff(Clone)/table/lineTemplate(Clone)#2/townName/townNameTemplate(Clone)/text: Boston", output);
        StringAssert.Contains("NUPlayerStuff(Clone)/table/lineTemplate(Clone)#3/townName/townNameTemplate(Clone)/text: Portland", output);
        // report[0] holds everything up to the OK click and report[1] everything after it; the
        // dialog's absence from report[1] shows that OK closed it.
        string[] report = output.Split(new[] { "> " + U + "NUStatisticDialog(Clone)/btnOk" }, StringSplitOptions.None);
        StringAssert.Contains(" Sep 1860", report[0]);
        StringAssert.Contains("NUStatistic/panelMain/comboboxDate/Label: August, 1860", report[0]);
        // The newline joined with "> " requires the $500 credit line to come directly after the
        // credit heading in the dump.
        StringAssert.Contains("Bank credit statistic</color>" + Environment.NewLine + "> UIManager/NURoot/NUStatisticDialog(Clone)/NUStatistic/panelMain/header/itemGoTotal(Clone)#2/txtCredit: $500", report[0]);
        StringAssert.DoesNotContain("NUStatisticDialog(Clone)", report[1]);
    }

    // The property screen's travel time to a town is the same in metric and American units; only the distance differs.
    [Test]
    public void PropertyTravelTimeKeepsToTheRouteInEitherUnits()
    {
        // The same lines open the property screen in both runs, so only the unit setting differs
        // between them.
        string[] stuff = { U + "NUPanelTop(Clone)/TrainCargoButton", "run 5", U + "NUPlayerStuff(Clone)/togleShowAllTowns",
            U + "NUPlayerStuff(Clone)/header/sortByTownName", "run 2", "look" };
        string metric = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(stuff));
        string options = "UIManager/NURoot/NUGameOptionsDialog2(Clone)";
        // The options set in the main menu, once the first start's notes are closed (NewGame's first two lines).
        string american = GameRun.Play(GameRun.NewDataDir(), GameRun.NewGame.Take(2).Concat(new[] {
            "click optionsButton", "run 2", "set " + options + "/miscSection/unitsSystemDropdown 1", "click " + options + "/ButtonOk", "run 2" })
            .Concat(GameRun.NewGame.Skip(2)).Concat(stuff).ToArray());
        // One check covers both sessions by concatenating their outputs.
        StringAssert.DoesNotContain("Exception", metric + american);
        const string Row = "NUPlayerStuff(Clone)/table/lineTemplate(Clone)#2/distance/";
        // Index 0 is the distance text and index 1 is the travel time, both taken from the same
        // row of the table.
        string[] m = Shown(metric, Row), a = Shown(american, Row);
        Assert.AreNotEqual(m[0], a[0]);
        Assert.AreEqual(a[1], m[1]);
    }

    static string[] Shown(string output, string row)
    {
        // '.' does not match a newline, so the group takes the rest of the first matching line;
        // Trim drops a trailing carriage return left by Windows line ends.
        var value = System.Text.RegularExpressions.Regex.Match(output, System.Text.RegularExpressions.Regex.Escape(row) + "txtValue: (.*)");
        var time = System.Text.RegularExpressions.Regex.Match(output, System.Text.RegularExpressions.Regex.Escape(row) + "txtTime: (.*)");
        // The whole output is passed as the failure message, so a missing row shows the full
        // session.
        Assert.IsTrue(value.Success && time.Success, output);
        return new[] { value.Groups[1].Value.Trim(), time.Groups[1].Value.Trim() };
    }

    // A copied economy context holds goods of its own: changing the copy's quantity leaves the source's as it was.
    [Test]
    public void CopiedContextKeepsItsOwnGoods()
    {
        var source = new EconomyEntityContext();
        source[EEconomyGoodsType.Coal].Quantity = 5;
        // If the copy shared the source's goods objects, setting 9 on the copy would change the
        // source to 9 as well, and the first assertion below would fail.
        var copy = new EconomyEntityContext(source);
        copy[EEconomyGoodsType.Coal].Quantity = 9;
        Assert.AreEqual(5, source[EEconomyGoodsType.Coal].Quantity);
        Assert.AreEqual(9, copy[EEconomyGoodsType.Coal].Quantity);
    }

    // The README's market example: to Salem through the road fight, back to Portland and into its market.
    static string[] InPortlandMarket(params string[] lines)
    {
        // The fight is won by choosing Say 2 and running 2000 frames. The world map then routes
        // the train back to Portland, and the station's right-hand button enters the market; the
        // caller's lines follow.
        return GameRun.AfterNewGame(Fight.ToTheBandits.Concat(new[] {
            Say + 2, "run 2000", U + "NUActionSceneStatistic(Clone)/continueButton", "run 200",
            U + "NUPanelTop(Clone)/WMTButton", "run 60", "click townObjectRootTr frame/townObjectRootTr/Portland", "run 2",
            U + "UIWorldMapRouteDialog(Clone)/TravelButton", "run 400",
            U + "NUPanelTop(Clone)/stationButtonsPanel/buttonRight", "run 30" }).Concat(lines).ToArray());
    }

    [Test]
    public void GoodsOnMarketListsTheTownsSorted()
    {
        // G.Substring(6) strips the six characters "click " so that G matches the paths printed by
        // look; Where prints the panel's position.
        const string G = U + "NUPanelGoodsOnMarker(Clone)/rootGo/", Where = "where UIManager/NURoot/NUPanelGoodsOnMarker(Clone)";
        string output = GameRun.Play(GameRun.NewDataDir(), InPortlandMarket(G + "buttonsTableRootGo/Coal", "run 2",
            G + "sortButtons/TownName", "run 2", "look", Where, G + "buttonHide", "run 60", Where, G + "buttonHide", "run 60", Where));
        StringAssert.DoesNotContain("Exception", output);
        // The hide button slides the panel's root 760 to the right and back.
        string at = "NUPanelGoodsOnMarker\\(Clone\\) at \\(";
        // [\s\S]* spans lines, so the three positions must appear in this order: x 960, then 960 +
        // 760 = 1720 after the first hide, then back at 960.
        StringAssert.IsMatch(at + "960.0, 1060.0[\\s\\S]*" + at + "1720.0, 1060.0[\\s\\S]*" + at + "960.0, 1060.0", output);
        StringAssert.Contains(G.Substring(6) + "goodsCaption: Coal", output);
        StringAssert.Contains(G.Substring(6) + "lineRootGo/lineItem (0)/town/txtTown: Boston", output);
        StringAssert.Contains(G.Substring(6) + "lineRootGo/lineItem (1)/town/txtTown: Portland", output);
        // Row 1 is Portland, so this is Portland's own buying price for coal.
        StringAssert.Contains(G.Substring(6) + "lineRootGo/lineItem (1)/goods/txtPriceBuy: $2", output);
        StringAssert.Contains(G.Substring(6) + "lineRootGo/lineItem (2)/town/txtTown: Salem", output);
    }

    // A typed amount sets the trade: over the pile it is held to the pile, 3 buys 3; the 3 bought, sold back, leave
    // the player's pile for the market's.
    [Test]
    public void TypedAmountIsTraded()
    {
        // The trailing space lets the amount be appended directly to the set line.
        const string Input = "set UIManager/NURoot/NUMoveGoodsDialog(Clone)/Main/ValueRow/Input ";
        const string Trade = U + "NUMoveGoodsDialog(Clone)/Main/BottomRow/ButtonTrade", Pile = "/Cotton(Clone)/PrefEconomyPileLabel(Clone)/Panel/Quantity: x";
        string output = GameRun.Play(GameRun.NewDataDir(), InPortlandMarket("click EconomyPile_Cotton(Clone)", "run 5",
            Input + "50", "run 2", "look", Input + "3", "run 2", "look", Trade, "run 300", "look",
            "click EconomyPile_Cotton(Clone)#2", "run 5", Trade, "run 300", "look"));
        StringAssert.DoesNotContain("Exception", output);
        // typed[1] covers the session after 50 was typed, and typed[2] covers everything from
        // typing 3 onwards, including both trades.
        string[] typed = output.Split(new[] { "> " + Input }, StringSplitOptions.None);
        // $216 for an amount held to the pile: 3 units cost $54, which is $18 each, and 216 / 18 =
        // 12, the whole market pile.
        StringAssert.Contains("ButtonTrade/Text: Buy <color=#440000>$216</color>", typed[1]);
        // traded[0] is before the purchase, traded[1] is after buying 3 and traded[2] is after
        // selling them back.
        string[] traded = typed[2].Split(new[] { "> " + Trade }, StringSplitOptions.None);
        StringAssert.Contains("ButtonTrade/Text: Buy <color=#440000>$54</color>", traded[0]);
        StringAssert.Contains("animatedText: -$54", traded[1]);
        // The market pile drops from 12 to 9, and the player's pile, the second Cotton pile, shows
        // the 3 bought.
        StringAssert.Contains("EconomyPile_Cotton(Clone)" + Pile + "9", traded[1]);
        StringAssert.Contains("EconomyPile_Cotton(Clone)#2" + Pile + "3", traded[1]);
        // Selling the 3 brings in $48, which is $16 each, restores the market pile to 12 and
        // removes the player's pile.
        StringAssert.Contains("animatedText: +$48", traded[2]);
        StringAssert.Contains("EconomyPile_Cotton(Clone)" + Pile + "12", traded[2]);
        StringAssert.DoesNotContain("EconomyPile_Cotton(Clone)#2", traded[2]);
    }

    [Test]
    public void AuctionIsListedWithItsLot()
    {
        // "#2" selects the second event item in the list, which is the one whose info button is
        // clicked.
        string E = U + "NUPanelTop(Clone)/eventPanelManager/Events/upperContent/itemTemplate(Clone)";
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            U + "NUPanelTop(Clone)/eventPanelManager/EventsToggleButton", "run 5", E + "#2/Caption/Buttons/ButtonInfo", "run 5", "look",
            U + "NUAuctionSmallDialog(Clone)/NUAuctionSmall/btnClose", "run 2", "look"));
        // closed[0] holds the auction dialog's dump, and closed[1], after btnClose, must no longer
        // mention the dialog.
        string[] closed = output.Split(new[] { "> " + U + "NUAuctionSmallDialog(Clone)/NUAuctionSmall/btnClose" }, StringSplitOptions.None);
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("Caption/Text: Auction in ", closed[0]);
        StringAssert.Contains("NUAuctionSmall/txtLotInformation: Company lot", closed[0]);
        StringAssert.Contains("NUAuctionSmall/txtLotDescription: Start price is: $", closed[0]);
        StringAssert.Contains("visit the local City Hall.", closed[0]);
        StringAssert.DoesNotContain("NUAuctionSmallDialog(Clone)", closed[1]);
    }
}
