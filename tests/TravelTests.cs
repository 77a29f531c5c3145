using System;
using NUnit.Framework;

// One trip, as the README gives it: the world map to Salem, the road bandits stop the train, the fight is won and the
// train goes on to Salem; then back to Portland, where the market (open once the train has left the town by travel)
// buys and sells cotton.
[TestFixture]
public class TravelTests
{
    const string Map = "click UIManager/NURoot/NUPanelTop(Clone)/WMTButton";
    const string Salem = "click townObjectRootTr frame/townObjectRootTr/Salem";
    const string Travel = "click UIManager/NURoot/UIWorldMapRouteDialog(Clone)/TravelButton";
    const string Fight = "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say 2";
    const string Continue = "click UIManager/NURoot/NUActionSceneStatistic(Clone)/continueButton";
    const string Trade = "click UIManager/NURoot/NUMoveGoodsDialog(Clone)/Main/BottomRow/ButtonTrade";

    string output;

    [OneTimeSetUp]
    public void Play()
    {
        output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            Map, "run 60", Salem, "run 2", "click UIManager/NURoot/UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal",
            Map, "run 120", Map, "run 120", Salem, "run 2", Travel, "run 400", "look",
            Fight, "run 2000", "look", Continue, "run 200", "look",
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Portland", "run 2", Travel, "run 400",
            "click UIManager/NURoot/NUPanelTop(Clone)/stationButtonsPanel/buttonRight", "run 30",
            "click EconomyPile_Cotton(Clone)", "run 5", Trade, "run 300", "look",
            "click EconomyPile_Cotton(Clone)", "run 5", Trade, "run 300", "look"));
    }

    // What the game printed after the n-th time the line was typed, up to the next time.
    string After(string line, int n = 1)
    {
        string[] parts = output.Split(new[] { "> " + line + Environment.NewLine }, StringSplitOptions.None);
        Assert.Greater(parts.Length, n, "no " + line);
        return parts[n];
    }

    [Test]
    public void BanditsStopTheTrainOnTheRoad()
    {
        string road = After(Travel).Split(new[] { "> " + Fight }, StringSplitOptions.None)[0];
        StringAssert.Contains("personName: Road Bandit", road);
        StringAssert.Contains("Stop the train! This road is ours.", road);
    }

    [Test]
    public void FightIsWonAndTheTrainGoesOnToSalem()
    {
        string fight = After(Fight);
        StringAssert.Contains("> scene MainActionScene", fight);
        StringAssert.Contains("BATTLE RESULT {Value=Win}", fight);
        StringAssert.Contains("TopLabel: Victory", fight);
        string salem = After(Continue);
        StringAssert.Contains("> scene Salem", salem);
        StringAssert.Contains("TownName: Salem", salem);
    }

    [Test]
    public void MarketBuysAndSellsCotton()
    {
        string buy = After(Trade);
        StringAssert.Contains("BUY GOODS {Value=Cotton}", buy);
        StringAssert.Contains("animatedText: -$216", buy);
        string sell = After(Trade, 2);
        StringAssert.Contains("animatedText: +$192", sell);
        StringAssert.Contains("Cotton(Clone)/PrefEconomyPileLabel(Clone)/Panel/Tag/Price: $18", sell);
    }
}
