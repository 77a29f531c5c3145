using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;

// The road to Salem after the README's first fight: the lines there and back, the wait in town past the bandits'
// latest return (10 to 15 days after the fight), and the road to Salem again, where the bandits stop the train.
static class Road
{
    public const string U = "UIManager/NURoot/";
    public const string P = U + "NUPanelTop(Clone)/";
    public const string Map = "click " + P + "WMTButton";
    public const string Travel = "click " + U + "UIWorldMapRouteDialog(Clone)/TravelButton";
    public const string Chat = "click " + U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";

    // The new game, the first fight (won on distance) and back in Portland.
    public static List<string> FirstFightAndBack()
    {
        return new List<string>(GameRun.AfterNewGame(Fight.ToTheBandits.Concat(new[] { Chat + "Say 2", "run 2000",
            "click " + U + "NUActionSceneStatistic(Clone)/continueButton", "run 200",
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Portland", "run 2", Travel, "run 400" }).ToArray()));
    }

    // Time skips stopping only when a day has passed; the dialogs that stop the time (newspaper, monthly report,
    // mail, shares) are closed when they show. 21 skips take a 26 Aug game past 9 Sep, the latest drawn return;
    // then the road to Salem, the bandits' stop and the fight.
    public static void WaitAndGoBack(List<string> lines)
    {
        lines.AddRange(new[] { "click " + P + "TimeOptionsButton", "run 2" });
        foreach (string stop in new[] { "OneDayPassed", "DayNightStarted", "HealingOrRepairComplete", "TaskChanged", "EventStarted" })
            lines.Add("click " + P + "eventsPanel/TS_" + stop);
        lines.Add("click " + P + "TimeOptionsButton");
        for (int i = 0; i < 21; i++)
            lines.AddRange(new[] { "click " + P + "TimeSkipButton", "run 30", "click " + U + "NUNewspaper(Clone)/Panel/TRU/closeButton",
                "click " + U + "NUStatisticDialog(Clone)/btnOk", "click " + U + "NUMailDialog(Clone)/okButton",
                "click " + U + "NUSharesDialog(Clone)/Panel/TRU/closeButton" });
        lines.AddRange(new[] { Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", Travel, "run 400",
            Chat + "Say 2", "run 100" });
    }
}

// A turret in the road fight, by play: after the first fight the crew hires the mercenary and buys the armored car and
// a Gatling turret in Portland. In a second run (the load puts the Road Bandit, destroyed with the beaten band, back
// into the person pool) the train waits in town, the bandits stop it, the mercenary mans the turret (right click on
// it), and the turret, aimed at the Road Bandit, fires and kills him.
[TestFixture]
public class TurretTests
{
    const string U = Road.U;
    const string P = Road.P;
    const string Confirm = "click " + U + "NUMoveGoodsDialog(Clone)/Main/BottomRow/ButtonTrade";

    [Test]
    public void MannedTurretFiresAtTheRoadBanditAndKillsHim()
    {
        string data = GameRun.NewDataDir();
        List<string> lines = Road.FirstFightAndBack();
        lines.AddRange(new[] { "click Mercenary", "run 100", Road.Chat + "Say 2", "run 100", Road.Chat + "Say 6", "run 100",
            "click " + P + "stationButtonsPanel/buttonLeft", "run 100", "drag Armored Car DeWitt Clinton", "run 5", Confirm, "run 100",
            "click " + P + "stationButtonsPanel/buttonRight", "run 30", "click " + P + "stationButtonsPanel/buttonRight", "run 30",
            "click Gatling Turret", "run 5", "click " + U + "NUTurretDialog2(Clone)/tradeButton", "run 5", Confirm, "run 100",
            "click " + P + "stationButtonsPanel/buttonLeft", "run 30", Road.Map, "run 120", Road.Map, "run 120", "look" });
        StringAssert.Contains("componentText: $172", GameRun.Play(data, lines.ToArray()));

        lines = new List<string> { "run 3", "click continueButton", "run 120" };
        Road.WaitAndGoBack(lines);
        lines.AddRange(new[] { "click Mercenary", "run 2", "rclick Gatling Turret/GatlingTurret_View(Clone)/base", "run 1200", "look",
            "rclick Road Bandit/Cowboy(Clone)/Clickable", "run 400", "look" });
        string output = GameRun.Play(data, lines.ToArray());
        string[] parts = output.Split(new[] { "> rclick Road Bandit" }, StringSplitOptions.None);
        Assert.AreEqual(2, parts.Length, output);
        StringAssert.Contains("New person Road Bandit added", parts[0]);
        StringAssert.Contains("GatlingTurret_View(Clone)/TurretHpBar(Clone)/mainPanel/ammo: 20 / 180", parts[0]);
        StringAssert.Contains("Road Bandit/Cowboy(Clone)/CharacterHpBar(Clone)/mainPanel/hpPanel/hpCountText: 10", parts[0]);
        StringAssert.IsMatch("TurretHpBar\\(Clone\\)/mainPanel/ammo: 1?[0-9] / 180", parts[1]);
        StringAssert.Contains("KILL_X_ENEMIES val(int): 1", parts[1]);
        StringAssert.Contains("missionDescription: 0 enemies left", parts[1]);
        StringAssert.Contains("BATTLE RESULT {Value=Win}", parts[1]);
        StringAssert.DoesNotContain("Exception", output);
    }
}
