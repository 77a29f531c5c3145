/*
 * One session hires the mercenary, damages the Hero through the debug panel and opens the teammate
 * dialog. There the medkit is looked at in the chest, moved to the belt, selected there and
 * consumed. The output is split at the drag and at the item button's click into three looks, each
 * checked for the info panel's state at that step.
 */
using System;
using NUnit.Framework;

// A consumable used: the mercenary's medkit moved to the hero's belt, selected by a click on its tile and consumed.
[TestFixture]
public class ItemTests
{
    const string Say = "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say ";
    const string Mate = "UIManager/NURoot/NUTeammateDialog(Clone)/NUTeammate/";
    const string Dialog = "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/DialogButton";
    const string Info = Mate + "MainPanel/panelInventory/ItemInfo/NUItemInfoComponent/";

    [Test]
    public void HurtHeroUsesTheMedkitFromTheBeltNotFromTheChest()
    {
        // Tile is the chest's second slot, which holds the medkit in this session.
        const string Tile = Mate + "MainPanel/panelInventory/Inventory/NUPersonInventory/chest/slots/SlotItem(Clone)#2";
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Mercenary", "run 100", Say + 2, "run 100", Say + 6, "run 100",
            "key Q", "run 1", "gui Character", "run 1", "gui Hero", "run 1", "gui Add damage", "run 1", "key Q", "run 1",
            Dialog, "run 5", "click " + Tile, "run 5", "look",
            "drag " + Tile + " " + Mate + "nuPersonEquipped/beltHolder/ItemSlot", "run 5", Dialog, "run 5",
            "click " + Mate + "nuPersonEquipped/beltHolder/ItemSlot/SlotItem(Clone)", "run 5", "look",
            "click " + Info + "buttonTemplate(Clone)", "run 2", "key Escape", "run 300", Dialog, "run 5", "look"));
        // looks[0] runs before the drag, looks[1] up to the Consume click and looks[2] after it; a
        // repeat of either marker would shift these indexes.
        string[] looks = output.Split(new[] { "> drag ", "> click " + Info + "buttonTemplate(Clone)" }, StringSplitOptions.None);
        StringAssert.Contains(Info + "header: Medkit", looks[0]);
        // Selected in the chest, the medkit shows no Consume button; selected on the belt, it
        // does.
        StringAssert.DoesNotContain("buttonTemplate(Clone)/Text: Consume", looks[0]);
        StringAssert.Contains(Info + "header: Medkit", looks[1]);
        StringAssert.Contains(Info + "buttonTemplate(Clone)/Text: Consume", looks[1]);
        StringAssert.Contains(Mate + "txtHp: 8/10", looks[1]);
        StringAssert.Contains("Hero consume RestoreHP", looks[2]);
        // Consuming takes the Hero from 8/10 to 10/10.
        StringAssert.Contains(Mate + "txtHp: 10/10", looks[2]);
        StringAssert.DoesNotContain("Exception", output);
    }
}
