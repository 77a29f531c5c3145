using System;
using System.Collections.Generic;
using NUnit.Framework;

// The road bandits' leader in one session: after the README's first fight the band is destroyed and its area sleeps;
// back in Portland the time skips past its return, and on the road to Salem the woken area generates its leader from
// the BanditBoss set. He must be armed to join the fight (a leader left out shows "1 enemy left" with nobody there).
[TestFixture]
public class BanditBossTests
{
    const string U = "UIManager/NURoot/";
    const string P = U + "NUPanelTop(Clone)/";
    const string Map = "click " + P + "WMTButton";
    const string Travel = "click " + U + "UIWorldMapRouteDialog(Clone)/TravelButton";
    const string Chat = "click " + U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";

    [Test]
    public void GeneratedLeaderJoinsTheSecondFight()
    {
        List<string> lines = new List<string>(GameRun.AfterNewGame(
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
            "click " + U + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", Map, "run 120", Map, "run 120",
            "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", Travel, "run 400", Chat + "Say 2", "run 2000",
            "click " + U + "NUActionSceneStatistic(Clone)/continueButton", "run 200",
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Portland", "run 2", Travel, "run 400",
            "click " + P + "TimeOptionsButton", "run 2"));
        foreach (string stop in new[] { "OneDayPassed", "DayNightStarted", "HealingOrRepairComplete", "TaskChanged", "EventStarted" })
            lines.Add("click " + P + "eventsPanel/TS_" + stop);
        lines.Add("click " + P + "TimeOptionsButton");
        for (int i = 0; i < 21; i++)
            lines.AddRange(new[] { "click " + P + "TimeSkipButton", "run 30", "click " + U + "NUNewspaper(Clone)/Panel/TRU/closeButton",
                "click " + U + "NUStatisticDialog(Clone)/btnOk", "click " + U + "NUMailDialog(Clone)/okButton",
                "click " + U + "NUSharesDialog(Clone)/Panel/TRU/closeButton" });
        lines.AddRange(new[] { Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", Travel, "run 400",
            Chat + "Say 2", "run 100", "look" });
        string output = GameRun.Play(GameRun.NewDataDir(), lines.ToArray());
        // Each stop by the bandits logs the ambush; the second fight follows the last of them (each is printed and logged).
        string[] parts = output.Split(new[] { "Analytics event BD DIALOG AGGR NPC" }, StringSplitOptions.None);
        Assert.AreEqual(5, parts.Length, output);
        StringAssert.Contains("missionDescription: 1 enemy left", parts[4]);
        // The leader's own HP bar, under his generated name (the Road Bandit is not loaded back in this session).
        StringAssert.IsMatch("\n> (?!Hero/)[^/\n]+/Cowboy\\(Clone\\)/CharacterHpBar\\(Clone\\)/mainPanel/hpPanel/hpCountText: 10", parts[4]);
        StringAssert.DoesNotContain("Road Bandit", parts[4]);
        StringAssert.DoesNotContain("Exception", output);
    }
}
