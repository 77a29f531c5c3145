using System.Collections.Generic;
using NUnit.Framework;

[TestFixture]
public class WorldMapTests
{
    const string Root = "UIManager/NURoot/";
    const string Rows = Root + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string MapButton = "click " + Root + "NUPanelTop(Clone)/WMTButton";
    const string Lock = "click wayObjectRootTr frame/wayObjectRootTr/Portland_Boston(Clone)";
    const string Ship = "where waterObjectRootTr frame/waterObjectRootTr/WMShipView(Clone)";

    static string Play(string[] before, params string[] lines)
    {
        List<string> all = new List<string>(GameRun.NewGame);
        all.AddRange(before);
        all.AddRange(lines);
        return GameRun.Play(GameRun.NewDataDir(), all.ToArray());
    }

    // The README's travel to Salem up to the bandits' conversation, then one answer.
    static string MeetBandits(params string[] lines)
    {
        string[] road = { MapButton, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
            "click " + Root + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", MapButton, "run 120", MapButton, "run 120",
            "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", "click " + Root + "UIWorldMapRouteDialog(Clone)/TravelButton", "run 400" };
        return Play(road, lines);
    }

    [Test]
    public void BanditsPaidOffLetTheTrainOnToSalem()
    {
        string output = MeetBandits("click " + Rows + "Say 4", "run 400", "look");
        StringAssert.Contains("BD DIALOG AGGR NPC {Value=Money}", output);
        StringAssert.Contains("> scene Salem", output);
        Assert.AreEqual(1980 - 80 - GameRun.SalemCoal(output), GameRun.Money(output));
    }

    [Test]
    public void BanditsSkippedLetTheTrainOnToSalem()
    {
        string output = MeetBandits("click " + Rows + "Say 6", "run 400", "look");
        StringAssert.Contains("BD DIALOG PEACEFUL NPC {Value=Skip station}", output);
        StringAssert.Contains("> scene Salem", output);
        Assert.AreEqual(1980 - GameRun.SalemCoal(output), GameRun.Money(output));
    }

    [Test]
    public void BanditsTradeOpensTheirStation()
    {
        string output = MeetBandits("click " + Rows + "Say 5", "run 400", "look");
        StringAssert.Contains("> scene BanditCamp", output);
        StringAssert.Contains("EconomyPile_Fur(Clone)/Fur(Clone)/PrefEconomyPileLabel(Clone)/Panel/Quantity: x8", output);
    }

    [Test]
    public void LockedRoadOpensWhenPaidAndNotWithoutTheMoney()
    {
        string[] unlock = { MapButton, "run 60", Lock, "run 100", "click " + Rows + "Say 2", "run 100",
            "click townObjectRootTr frame/townObjectRootTr/Boston", "run 2", "look" };
        string output = Play(new string[0], unlock);
        StringAssert.Contains("componentText: $200", output);
        StringAssert.Contains("UIWorldMapRouteDialog(Clone)/TimeValue: 3h", output);

        // The mercenary's hire leaves $1,500, less than the license.
        output = Play(new[] { "click Mercenary", "run 100", "click " + Rows + "Say 2", "run 100", "click " + Rows + "Say 6", "run 100" }, unlock);
        StringAssert.Contains("componentText: $1,500", output);
        StringAssert.DoesNotContain("UIWorldMapRouteDialog(Clone)/TimeValue", output);
    }

    // The first ship's place, printed to one decimal, every 60 frames (a ship sails 0.1 to 0.12 in that time). The first
    // ship may reach its end and leave the first place to another, which can print where it printed, so the places are
    // taken ten times: ships that sail show more than one, ships that stand show one.
    [Test]
    public void ShipsSail()
    {
        List<string> lines = new List<string>();
        for (int i = 0; i < 10; i++) lines.AddRange(new[] { Ship, "run 60" });
        string output = Play(new[] { MapButton, "run 700" }, lines.ToArray());
        HashSet<string> places = new HashSet<string>();
        foreach (System.Text.RegularExpressions.Match at in System.Text.RegularExpressions.Regex.Matches(output, "WMShipView\\(Clone\\) at (.+)"))
            places.Add(at.Groups[1].Value);
        Assert.Greater(places.Count, 1, output);
    }
}
