using System;
using System.IO;
using System.Linq;
using NUnit.Framework;

// Contraband and wanted: tobacco bought in Portland is contraband in Salem. The route (the README's: Salem
// through the road fight and back to Portland, auto-buy switched off for the way back, so the tender is light enough
// for a freight car) is played once; each test continues a copy of that game.
[TestFixture]
public class ContrabandTests
{
    const string U = "UIManager/NURoot/";
    const string Map = "click " + U + "NUPanelTop(Clone)/WMTButton";
    const string Travel = "click " + U + "UIWorldMapRouteDialog(Clone)/TravelButton";
    const string Market = "click " + U + "NUPanelTop(Clone)/stationButtonsPanel/buttonRight";
    const string Confirm = "click " + U + "NUMoveGoodsDialog(Clone)/Main/BottomRow/ButtonTrade";
    const string Say = "click " + U + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say ";
    const string Yes = "click " + U + "NUInfoDialog(Clone)/yesButton";
    const string Salem = "click townObjectRootTr frame/townObjectRootTr/Salem";
    const string Portland = "click townObjectRootTr frame/townObjectRootTr/Portland";

    // The depot's freight car bought, the tobacco pile dragged onto it and bought, the way to Salem, Yes to the warning
    // and the hero chosen as the owner.
    static readonly string[] Smuggle = {
        "click " + U + "NUPanelTop(Clone)/stationButtonsPanel/buttonLeft", "run 100", "drag Freight Car DeWitt Clinton", "run 5",
        Confirm, "run 100", Market, "run 100", Market, "run 100", "drag EconomyPile_Tobacco(Clone) Freight Car", "run 5", Confirm,
        "run 100", "look", Map, "run 60", Salem, "run 2", Travel, "run 400", "look", Yes, "run 200", "look",
        "click " + U + "NUSelectPersonDialog(Clone)/selectButton", "run 200", "look" };

    string route;

    [OneTimeSetUp]
    public void PlayRoute()
    {
        route = GameRun.NewDataDir();
        GameRun.Play(route, GameRun.AfterNewGame(
            Map, "run 60", Salem, "run 2", "click " + U + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", Map, "run 120", Map, "run 120",
            Salem, "run 2", Travel, "run 400", Say + "2", "run 2000", "click " + U + "NUActionSceneStatistic(Clone)/continueButton", "run 200",
            Map, "run 60", Portland, "run 2", "click " + U + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", Travel, "run 400"));
    }

    [Test]
    public void TobaccoFromPortlandIsFoundInSalemConfiscatedAndItsOwnerFinedAndJailed()
    {
        string output = GameRun.Continue(route, Smuggle);
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("BUY GOODS {Value=Tobacco}", output);
        StringAssert.Contains("NUPanelTrainInfo(Clone)/cargo: 4/20", output);
        StringAssert.Contains("NUInfoDialog(Clone)/infoText: In Salem the following products are contraband: Tobacco", output);
        StringAssert.Contains("Probability contraband detection is: <color=#FF5353FF>100%</color>", output);
        StringAssert.Contains("NUSelectPersonDialog(Clone)/title: All prohibited goods were confiscated. You lost:", output);
        StringAssert.Contains("Tobacco x 4\nYou need to pay additional fee", output);
        StringAssert.Contains("NUSelectPersonDialog(Clone)/crewItems/teammateTemplate(Clone)/Name: Hero", output);
        StringAssert.Contains("NUChapterBegin(Clone)/welcomeText: Hero was imprisoned and has spent", output);
        StringAssert.Contains("NUPanelTrainInfo(Clone)/cargo: 0/20", output);
    }

    [Test]
    public void HeroWantedInSalemIsJailedOnComingBack()
    {
        // Out to Portland and back; the road bandits, if they stop the train, are paid off (Say 4), and a midnight
        // newspaper, if one shows, is closed (on the way back before the bandits' stop or after it).
        string news = "click " + U + "NUNewspaper(Clone)/Panel/TRU/closeButton";
        string output = GameRun.Continue(route, Smuggle.Concat(new[] {
            "key Space", "run 100", "click " + U + "NUStatisticDialog(Clone)/btnOk", "run 5", "click " + U + "NUMailDialog(Clone)/okButton", "run 5",
            Map, "run 60", Portland, "run 2", Travel, "run 400", Say + "4", "run 400", news, "run 400",
            Map, "run 60", Salem, "run 2", Travel, "run 400", news, "run 400", Say + "4", "run 400", news, "run 400", "look",
            Yes, "run 200", "look" }).ToArray());
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("Hero wanted in Salem", output);
        StringAssert.Contains("infoText: The following persons are wanted in this town:\nHero\nThe probability they will be busted is <color=#FF5353FF>100%</color>.", output);
        string jailed = output.Substring(output.LastIndexOf("> " + Yes, StringComparison.Ordinal));
        StringAssert.IsMatch("NUChapterBegin\\(Clone\\)/welcomeText: Hero was imprisoned and has spent (59|60)days", jailed);
        StringAssert.Contains("TownName: Salem", jailed);
    }
}
