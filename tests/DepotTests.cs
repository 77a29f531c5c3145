/*
 * Drives the depot, the arsenal and the newspaper in Portland from one shared saved route.
 * OneTimeSetUp plays the route into a fresh data dir and keeps only that dir; its output is
 * discarded. Each test then passes the dir and its own commands to GameRun.Continue. The constants
 * are the click paths the scripts repeat: the world map button, the route dialog's travel button,
 * the station panel's left button that enters the depot, and the carriage dialog prefix. Several
 * tests split the output at a repeated marker, so each piece holds one screen state, in order.
 */
using System;
using System.IO;
using NUnit.Framework;

// The depot in Portland, open once the train has left the town by travel (the README's route: Salem through the road
// fight, then back to Portland). The route is played once; each test continues a copy of that game.
[TestFixture]
public class DepotTests
{
    const string Map = "click UIManager/NURoot/NUPanelTop(Clone)/WMTButton";
    const string Travel = "click UIManager/NURoot/UIWorldMapRouteDialog(Clone)/TravelButton";
    const string Depot = "click UIManager/NURoot/NUPanelTop(Clone)/stationButtonsPanel/buttonLeft";
    const string Dialog = "click UIManager/NURoot/NUCarriageDialog(Clone)/";

    /// <summary>
    /// Path of the data dir that holds the played route.
    /// </summary>
    string route;

    [OneTimeSetUp]
    public void PlayRoute()
    {
        route = GameRun.NewDataDir();
        // "run 2000" lets the road fight play out before its statistics screen is continued.
        // Portland is then chosen on the map and travelled to, which leaves the game in town with
        // the depot open.
        GameRun.Play(route, GameRun.AfterNewGame(
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
            "click UIManager/NURoot/UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", Map, "run 120", Map, "run 120",
            "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", Travel, "run 400",
            "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say 2", "run 2000",
            "click UIManager/NURoot/NUActionSceneStatistic(Clone)/continueButton", "run 200",
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Portland", "run 2", Travel, "run 400"));
    }

    /// <summary>
    /// The move-goods dialog's trade button, which confirms both buying and selling by drag.
    /// </summary>
    const string Confirm = "click UIManager/NURoot/NUMoveGoodsDialog(Clone)/Main/BottomRow/ButtonTrade";

    [Test]
    public void DraggedCarriageIsBoughtOntoTheTrainAndSoldBackAndALocomotiveTooDearIsRefused()
    {
        // Three drags, each confirmed and looked at: a Freight Car onto the DeWitt Clinton, the
        // Mogul locomotive onto the DeWitt Clinton, and the Freight Car onto the Mogul.
        string output = GameRun.Continue(route, Depot, "run 100", "look",
            "drag Freight Car DeWitt Clinton", "run 5", Confirm, "run 100", "look",
            "drag Mogul DeWitt Clinton", "run 5", Confirm, "run 100", "look",
            "drag Freight Car Mogul", "run 5", Confirm, "run 100", "look");
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("textButtonRight: Station", output);
        StringAssert.Contains("Mogul/DeWitt_Clinton_View(Clone)/CarriageLabel(Clone)/priceLabel/price: $5,000", output);
        // looks[0] holds the depot before any drag; looks[1], looks[2] and looks[3] hold the
        // screen after each drag in turn.
        string[] looks = output.Split(new[] { "> drag " }, StringSplitOptions.None);
        StringAssert.Contains("BUY CARRIAGES {Value=Freight Car}", looks[1]);
        StringAssert.Contains("componentText: $1,492", looks[1]);
        StringAssert.Contains("NUPanelTrainInfo(Clone)/cargo: 0/20", looks[1]);
        // The Mogul's trade button shows its $5,000 price in dark red and no BUY event is logged,
        // so the money stays $1,492.
        StringAssert.DoesNotContain("BUY CARRIAGES {Value=Mogul}", looks[2]);
        StringAssert.Contains("ButtonTrade/Text: Buy <color=#440000>$5,000</color>", looks[2]);
        StringAssert.Contains("componentText: $1,492", looks[2]);
        // Selling the Freight Car back raises the money from $1,492 to $1,828, a return of $336,
        // and the train's cargo capacity drops from 20 to 0.
        StringAssert.Contains("componentText: $1,828", looks[3]);
        StringAssert.Contains("NUPanelTrainInfo(Clone)/cargo: 0/0", looks[3]);
    }

    [Test]
    public void BoughtCarriageIsUpgradedAndRepaired()
    {
        // The Freight Car is bought through its dialog's TradeButton, then opened again. Its
        // armour upgrade is paid for and its repair started, with looks after the payment and
        // around the repair dialog.
        string output = GameRun.Continue(route, Depot, "run 100", "click Freight Car", "run 5", Dialog + "TradeButton", "run 100",
            "click Freight Car", "run 5", Dialog + "upgradePanelRoot/ContentPanel/CommonPanel/Armour/UpgradeItem(Clone)", "run 5",
            "click UIManager/NURoot/NUCarriageUpgrade(Clone)/buttonPay", "run 100", "look",
            Dialog + "FixButton", "run 5", "look", "click UIManager/NURoot/NURepairDialog(Clone)/btnRepair", "run 100", "look");
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("CARRIAGE UPGRADE {Value=CarriageArmorUpgrade}", output);
        StringAssert.Contains("InfoItemGo(Clone)#3/Value/txt: 30", output);
        StringAssert.Contains("componentText: $1,342", output);
        StringAssert.Contains("NURepairDialog(Clone)/btnRepair/txt: Start Repair <color=#440000FF>$24</color>", output);
        // The repair price shown is $24, and the money falls from $1,342 after the upgrade to
        // $1,318: 1,342 − 24 = 1,318.
        StringAssert.Contains("componentText: $1,318", output);
    }

    /// <summary>
    /// Suffix shared by every dialog's close button; it also separates the screens at the split
    /// below.
    /// </summary>
    const string Close = "/Panel/TRU/closeButton";

    [Test]
    public void LocomotiveInfoShowsTheDeWittClintonAndTheDepotDialogsCloseByTheirCloseButtons()
    {
        const string U = "click UIManager/NURoot/";
        // btnLocoHistoryInfoGo is clicked first on the Freight Car's dialog, which prints the "no
        // active Button" message asserted below. It is clicked again after the DeWitt Clinton is
        // selected. Each dialog is closed by its own close button before the next step, ending
        // with the turret dialog from the right station button.
        string output = GameRun.Continue(route, Depot, "run 100", "click Freight Car", "run 5", Dialog + "TradeButton", "run 100",
            "click Freight Car", "run 5", Dialog + "btnLocoHistoryInfoGo", Dialog + "FixButton", "run 5", "look",
            U + "NURepairDialog(Clone)" + Close, "run 5",
            "click DeWitt Clinton", "run 5", Dialog + "btnLocoHistoryInfoGo", "run 5", "look", U + "NULocomotiveInfo(Clone)" + Close, "run 5",
            Dialog + "upgradePanelRoot/ContentPanel/CommonPanel/Armour/UpgradeItem(Clone)", "run 5", "look",
            U + "NUCarriageUpgrade(Clone)" + Close, "run 5", "look", U + "NUCarriageDialog(Clone)" + Close, "run 5",
            U + "NUPanelTop(Clone)/stationButtonsPanel/buttonRight", "run 30", "click Gatling Turret", "run 5", "look",
            U + "NUTurretDialog2(Clone)" + Close, "run 5", "look");
        StringAssert.DoesNotContain("Exception", output);
        // looks[i] is the output between two close clicks, so each piece checks that the dialog
        // just closed is gone and the next one is shown.
        string[] looks = output.Split(new[] { Close }, StringSplitOptions.None);
        // The info button shows on locomotives only.
        StringAssert.Contains("no active Button or Toggle at UIManager/NURoot/NUCarriageDialog(Clone)/btnLocoHistoryInfoGo", looks[0]);
        StringAssert.Contains("NURepairDialog(Clone)/Panel/TU/TopLabel", looks[0]);
        StringAssert.DoesNotContain("NURepairDialog(Clone)", looks[1]);
        // Text shown on the locomotive info dialog for the DeWitt Clinton.
        StringAssert.Contains("NULocomotiveInfo(Clone)/date: 1831 - 1835", looks[1]);
        StringAssert.Contains("NULocomotiveInfo(Clone)/creatorName: West Point Foundry", looks[1]);
        StringAssert.DoesNotContain("NULocomotiveInfo(Clone)", looks[2]);
        StringAssert.Contains("NUCarriageUpgrade(Clone)/Panel/TU/TopLabel", looks[2]);
        StringAssert.DoesNotContain("NUCarriageUpgrade(Clone)", looks[3]);
        StringAssert.Contains("NUCarriageDialog(Clone)/Panel/TU/TopLabel: DeWitt Clinton", looks[3]);
        StringAssert.DoesNotContain("NUCarriageDialog(Clone)", looks[4]);
        StringAssert.Contains("NUTurretDialog2(Clone)/Panel/TU/TopLabel", looks[4]);
        StringAssert.DoesNotContain("NUTurretDialog2(Clone)", looks[5]);
    }

    [Test]
    public void ArsenalTurretShowsInItsDialogAndNeedsAFreeSlot()
    {
        // Enters by the right station button straight from the route, with the depot unvisited and
        // no carriage bought.
        string output = GameRun.Continue(route, "click UIManager/NURoot/NUPanelTop(Clone)/stationButtonsPanel/buttonRight", "run 30",
            "click Gatling Turret", "run 5", "click UIManager/NURoot/NUTurretDialog2(Clone)/tradeButton", "run 5", "look");
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("NUTurretDialog2(Clone)/Panel/TU/TopLabel: Gatling Turret", output);
        StringAssert.Contains("contentItemTemplateGo(Clone)#4/Value/txt: 20", output);
        StringAssert.Contains("tradeButton/txt: Buy <color=#440000FF>$400</color>", output);
        StringAssert.Contains("componentText: $1,972", output);
        // No move-goods dialog opens, so the trade does not go ahead without a free slot.
        StringAssert.DoesNotContain("NUMoveGoodsDialog", output);
    }

    [Test]
    public void TurretBoughtOntoACarriageIsRefilledOnEnteringATown()
    {
        // An Armored Car is bought first to give the turret a slot. The right station button is
        // clicked twice before the turret is bought and confirmed. The map is then opened and
        // closed twice, as in the route, which brings the train back into town.
        string output = GameRun.Continue(route, Depot, "run 100", "drag Armored Car DeWitt Clinton", "run 5", Confirm, "run 100",
            "click UIManager/NURoot/NUPanelTop(Clone)/stationButtonsPanel/buttonRight", "run 30",
            "click UIManager/NURoot/NUPanelTop(Clone)/stationButtonsPanel/buttonRight", "run 30",
            "click Gatling Turret", "run 5", "click UIManager/NURoot/NUTurretDialog2(Clone)/tradeButton", "run 5", Confirm, "run 100", "look",
            Map, "run 120", Map, "run 120", "look");
        StringAssert.DoesNotContain("Exception", output);
        StringAssert.Contains("componentText: $672", output);
        StringAssert.Contains("NUInfoPanel(Clone)/text: Gatling Turret recharged", output);
    }

    [Test]
    public void NewspaperTellsOfACarriageNewInSalem()
    {
        // Travels to Salem and back to Portland; only the final look, with the newspaper, is
        // checked.
        string output = GameRun.Continue(route, Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", Travel, "run 400",
            Map, "run 60", "click townObjectRootTr frame/townObjectRootTr/Portland", "run 2", Travel, "run 400", "look");
        // The new carriage is one of the two the depot holder offers that Salem does not have yet.
        StringAssert.IsMatch("NUNewspaper\\(Clone\\)/header: (Armored|Freight) Car available in Salem", output);
    }
}
