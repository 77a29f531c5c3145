using System;
using System.Collections.Generic;
using NUnit.Framework;

// A turret in the road fight, by play: after the README's first fight the crew hires the mercenary, buys the armored car
// and a Gatling turret in Portland and waits in town until the road bandits are back (10-15 days); in a second run the
// bandits stop the train, the mercenary mans the turret (right click on it), and the turret, aimed at the Road Bandit,
// fires and kills him.
[TestFixture]
public class TurretTests
{
    const string U = "UIManager/NURoot/";
    const string P = U + "NUPanelTop(Clone)/";
    const string Map = "click " + P + "WMTButton";
    const string Travel = "click " + U + "UIWorldMapRouteDialog(Clone)/TravelButton";
    const string Chat = "click " + U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string Confirm = "click " + U + "NUMoveGoodsDialog(Clone)/Main/BottomRow/ButtonTrade";

    [Test]
    public void MannedTurretFiresAtTheRoadBanditAndKillsHim()
    {
        string data = GameRun.NewDataDir();
        List<string> lines = new List<string>(GameRun.AfterNewGame(
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
            "click " + U + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", Map, "run 120", Map, "run 120",
            "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", Travel, "run 400", Chat + "Say 2", "run 2000",
            "click " + U + "NUActionSceneStatistic(Clone)/continueButton", "run 200",
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Portland", "run 2", Travel, "run 400",
            "click Mercenary", "run 100", Chat + "Say 2", "run 100", Chat + "Say 6", "run 100",
            "click " + P + "stationButtonsPanel/buttonLeft", "run 100", "drag Armored Car DeWitt Clinton", "run 5", Confirm, "run 100",
            "click " + P + "stationButtonsPanel/buttonRight", "run 30", "click " + P + "stationButtonsPanel/buttonRight", "run 30",
            "click Gatling Turret", "run 5", "click " + U + "NUTurretDialog2(Clone)/tradeButton", "run 5", Confirm, "run 100",
            "click " + P + "stationButtonsPanel/buttonLeft", "run 30", "click " + P + "TimeOptionsButton", "click " + P + "eventsPanel/TS_OneDayPassed", "click " + P + "TimeOptionsButton"));
        Skips(lines, 12);
        lines.AddRange(new[] { Map, "run 120", Map, "run 120", "look" });
        StringAssert.Contains("componentText: $172", GameRun.Play(data, lines.ToArray()));

        // The bandits wake in this second run: the Road Bandit's person, dropped from the pool when they were beaten,
        // is back after the load.
        lines = new List<string> { "run 3", "click continueButton", "run 120",
            "click " + P + "TimeOptionsButton", "run 2", "click " + P + "eventsPanel/TS_DayNightStarted", "click " + P + "TimeOptionsButton" };
        Skips(lines, 12);
        lines.AddRange(new[] { Map, "run 120", Map, "run 120",
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", Travel, "run 400", Chat + "Say 2", "run 100",
            "click Mercenary", "run 2", "rclick Gatling Turret/GatlingTurret_View(Clone)/base", "run 1200", "look",
            "rclick Road Bandit/Cowboy(Clone)/Clickable", "run 400", "look" });
        string output = GameRun.Play(data, lines.ToArray());
        string[] parts = output.Split(new[] { "> rclick Road Bandit" }, StringSplitOptions.None);
        Assert.AreEqual(2, parts.Length, output);
        StringAssert.Contains("GatlingTurret_View(Clone)/TurretHpBar(Clone)/mainPanel/ammo: 20 / 180", parts[0]);
        StringAssert.Contains("Road Bandit/Cowboy(Clone)/CharacterHpBar(Clone)/mainPanel/hpPanel/hpCountText: 10", parts[0]);
        StringAssert.IsMatch("TurretHpBar\\(Clone\\)/mainPanel/ammo: 1?[0-9] / 180", parts[1]);
        StringAssert.Contains("KILL_X_ENEMIES val(int): 1", parts[1]);
        StringAssert.Contains("missionDescription: 0 enemies left", parts[1]);
        StringAssert.Contains("BATTLE RESULT {Value=Win}", parts[1]);
        StringAssert.DoesNotContain("Exception", output);
    }

    // Time skips of up to 30 hours each; the monthly report of 1 Sep and the share lot's mail are closed when they show.
    static void Skips(List<string> lines, int count)
    {
        for (int i = 0; i < count; i++)
            lines.AddRange(new[] { "click " + P + "TimeSkipButton", "run 30", "click " + U + "NUStatisticDialog(Clone)/btnOk",
                "click " + U + "NUMailDialog(Clone)/okButton" });
    }
}
