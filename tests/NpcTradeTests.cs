using System.Collections.Generic;
using NUnit.Framework;

[TestFixture]
public class NpcTradeTests
{
    const string Root = "UIManager/NURoot/";
    const string Rows = Root + "NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";
    const string MapButton = "click " + Root + "NUPanelTop(Clone)/WMTButton";
    const string Trade = "click " + Root + "NUMoveGoodsDialog(Clone)/Main/BottomRow/ButtonTrade";

    // The README's road to Salem, the bandits' trade answer, and the trader's medkits in their station:
    // the whole stack ($2,000) is more than the money and refused, two of them are bought.
    [Test]
    public void TraderAtTheBanditStationSellsMedkits()
    {
        List<string> lines = new List<string>(GameRun.NewGame)
        {
            MapButton, "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
            "click " + Root + "UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal", MapButton, "run 120", MapButton, "run 120",
            "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", "click " + Root + "UIWorldMapRouteDialog(Clone)/TravelButton", "run 400",
            "click " + Rows + "Say 5", "run 400", "click Trader", "run 100", "click " + Rows + "Say 2", "run 100",
            "drag " + Root + "NUPersonDialog(Clone)/Main/InventoryRow/NUPersonInventory/chest/slots/SlotItem(Clone) "
                + Root + "NUPersonDialog(Clone)/Left/Shop/NUTeammate/nuPersonEquipped/beltHolder/ItemSlot",
            "run 5", Trade, "run 5", "look",
            "set " + Root + "NUMoveGoodsDialog(Clone)/Main/SliderRow/Slider 2", "run 2", Trade, "run 100", "look"
        };
        string output = GameRun.Play(GameRun.NewDataDir(), lines.ToArray());
        StringAssert.DoesNotContain("Exception", output);
        string[] parts = output.Split(new[] { "> set " }, 2, System.StringSplitOptions.None);
        Assert.AreEqual(2, parts.Length, output);

        StringAssert.Contains("ButtonTrade/Text: Buy <color=#440000>$2,000</color>", parts[0]);
        StringAssert.Contains("componentText: $1,980", parts[0]);
        StringAssert.Contains("NUPersonInventory/chest/slots/SlotItem(Clone)/count: x20", parts[0]);

        StringAssert.Contains("componentText: $1,780", parts[1]);
        StringAssert.Contains("Main/InventoryRow/NUPersonInventory/chest/slots/SlotItem(Clone)/count: x18", parts[1]);
        StringAssert.Contains("Left/Shop/NUTeammate/MainPanel/panelInventory/Inventory/NUPersonInventory/chest/slots/SlotItem(Clone)/count: x1", parts[1]);
        StringAssert.DoesNotContain("ButtonTrade/Text:", parts[1]);
    }

    // A cloned list of persons is a list of its own: a person added to the clone is not added to the source.
    [Test]
    public void ClonedPersonListIsItsOwn()
    {
        var source = new PersonFList();
        PersonFList clone = source.Clone();
        clone.Add(new Person(1));
        Assert.AreEqual(0, source.Count);
        Assert.AreEqual(1, clone.Count);
    }
}
