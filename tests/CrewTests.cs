/*
 * Crew tests run in two ways. Most script a new game with GameRun.Play and GameRun.AfterNewGame as
 * command lines (click or drag a path, run frames, key, gui, where, look). They then cut the
 * returned output at an echoed command ("> ..."), so each check reads only the text printed before
 * or after that step. The last two tests build objects directly instead: order-mode visitors are
 * counted through ActionVisitorHolder, and views are destroyed and counted after
 * EngineLoop.RunFrame.
 */
using System;
using NUnit.Framework;
using UnityEngine;

// The crew after a new game in Portland: the character dialog, firing, a skill picked, moving between train and platform,
// the hero's chest.
[TestFixture]
public class CrewTests
{
    /// <summary>
    /// A chat answer is clicked by its row name appended here, so Say + 2 gives ".../Rows/Say 2".
    /// </summary>
    const string Say = "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/Say ";
    /// <summary>
    /// The teammate dialog's path is used both for its buttons' clicks and for the look lines the
    /// checks expect.
    /// </summary>
    const string Mate = "UIManager/NURoot/NUTeammateDialog(Clone)/NUTeammate/";

    [Test]
    public void MercenaryIsFiredButNotTheHero()
    {
        // The unnumbered bigMate is the hero and #2 the hired mercenary. The first fire click
        // lands in the hero's dialog and does nothing. The second, confirmed with Yes, fires the
        // mercenary.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Mercenary", "run 100", Say + 2, "run 100", Say + 6, "run 100",
            "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/DialogButton", "run 5", "click " + Mate + "btnFire",
            "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)#2/DialogButton", "run 5", "look",
            "click " + Mate + "btnFire", "run 5", "click UIManager/NURoot/NUInfoDialog(Clone)/yesButton", "run 30", "look"));
        // This echo is what a click prints when the button at the path is not active, here the
        // hero's fire button.
        StringAssert.Contains("> no active Button or Toggle at " + Mate + "btnFire", output);
        // Everything before the Yes click's echo is the mercenary's dialog look (looks[0]);
        // everything after it is the look once he has gone (looks[1]).
        string[] looks = output.Split(new[] { "> click UIManager/NURoot/NUInfoDialog(Clone)/yesButton" }, StringSplitOptions.None);
        StringAssert.Contains(Mate + "personName: Mercenary", looks[0]);
        StringAssert.Contains(Mate + "txtExp: 0/1350", looks[0]);
        StringAssert.Contains(Mate + "attributeRootTr/attributeItem(Clone)/caption: STRENGTH", looks[0]);
        StringAssert.Contains("crew: 1/4", looks[1]);
        StringAssert.Contains("Mercenary left the team", looks[1]);
        StringAssert.Contains(Mate + "personName: Hero", looks[1]);
        StringAssert.DoesNotContain("Exception", output);
    }

    [Test]
    public void HeroPicksASkill()
    {
        // The level-up button of skill item #1 opens the skill choice, and clicking its template
        // picks the offered skill.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/DialogButton", "run 5",
            "click " + Mate + "skillsRoot/skillItem(Clone)#1/lvlUpButton", "run 5", "look",
            "click UIManager/NURoot/NUChooseSkillDialog(Clone)/Main/topPanel/template(Clone)", "run 5", "look"));
        StringAssert.Contains("NUChooseSkillDialog(Clone)/Panel/TU/TopLabel: Pick new skill for Hero", output);
        StringAssert.Contains("NUChooseSkillDialog(Clone)/Main/topPanel/template(Clone)/perkName: Revolver", output);
        StringAssert.Contains(Mate + "skillsRoot/skillItem(Clone)/level: 1", output);
        StringAssert.Contains(Mate + "skillsRoot/skillItem(Clone)/progressBarText: 0/300", output);
        StringAssert.DoesNotContain("Exception", output);
    }

    [Test]
    public void HeroLeavesTheTrainAndBoardsAgainAndOpensTheChest()
    {
        // A right click on the station's player grid walks the hero off the train, and a right
        // click on the locomotive's view brings him back. Each "where Hero" prints his position
        // after 60 frames.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Hero", "run 2", "rclick Station_StationView(Clone)/StationView(Clone)/playerGridRoot", "run 60", "where Hero", "look",
            "click Hero", "run 2", "rclick DeWitt Clinton/DeWitt_Clinton_View(Clone)", "run 60", "where Hero", "look",
            "click Chest/HeroChest(Clone)", "run 5", "look"));
        // Splitting at "> rclick " puts the platform's position and crew count in moves[1], and
        // the boarded position, crew count and chest dialog in moves[2].
        string[] moves = output.Split(new[] { "> rclick " }, StringSplitOptions.None);
        StringAssert.Contains("> Hero at (8.0, 0.0, 9.0)", moves[1]);
        StringAssert.Contains("crew: 0/4", moves[1]);
        StringAssert.Contains("> Hero at (-4.5, -0.5, 0.0)", moves[2]);
        StringAssert.Contains("crew: 1/4", moves[2]);
        StringAssert.Contains("NUChestDialog(Clone)/Panel/TU/TopLabel: Chest", moves[2]);
        StringAssert.DoesNotContain("Exception", output);
    }

    [Test]
    public void HeroTakesTheRevolverFromTheChest()
    {
        // Only the unnumbered chest tile is dragged. Once it is equipped the chest holds one tile
        // fewer, so the path with #2 no longer shows, and the item header turns from Fists to
        // Revolver.
        const string Tile = Mate + "MainPanel/panelInventory/Inventory/NUPersonInventory/chest/slots/SlotItem(Clone)";
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "click Mercenary", "run 100", Say + 2, "run 100", Say + 6, "run 100",
            "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/DialogButton", "run 5", "look",
            "drag " + Tile + " " + Mate + "nuPersonEquipped/Primary/ItemSlot", "run 5",
            "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/DialogButton", "run 5", "look"));
        string[] looks = output.Split(new[] { "> drag " }, StringSplitOptions.None);
        StringAssert.Contains(Tile + "#2/count: x1", looks[0]);
        StringAssert.Contains(Mate + "MainPanel/panelInventory/ItemInfo/NUItemInfoComponent/header: Fists", looks[0]);
        StringAssert.DoesNotContain(Tile + "#2", looks[1]);
        StringAssert.Contains(Mate + "MainPanel/panelInventory/ItemInfo/NUItemInfoComponent/header: Revolver", looks[1]);
        StringAssert.DoesNotContain("Exception", output);
    }

    [Test]
    public void HeroPicksAPerkTwoLevelsUp()
    {
        // Between the two Q keys the gui lines press "Add level" twice for Hero. The level text
        // then reads 3, and the perk dialog names level 2.
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "key Q", "run 1", "gui Character", "run 1", "gui Hero", "run 1", "gui Add level", "run 1", "gui Add level", "run 1",
            "key Q", "run 1", "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/DialogButton", "run 5",
            "click " + Mate + "btnLevelUp", "run 5", "look",
            "click UIManager/NURoot/NUChoosePerkDialog(Clone)/Main/List/template(Clone)", "run 5", "look"));
        // The perk dialog's click splits the output: before it the attribute still reads 10, after
        // it 11.
        string[] looks = output.Split(new[] { "> click UIManager/NURoot/NUChoosePerkDialog(Clone)" }, StringSplitOptions.None);
        StringAssert.Contains(Mate + "txtLevel: 3", looks[0]);
        StringAssert.Contains("NUChoosePerkDialog(Clone)/Main/Header/Text: Hero has reached a new level 2", looks[0]);
        StringAssert.Contains(Mate + "attributeRootTr/attributeItem(Clone)/value: 10", looks[0]);
        StringAssert.Contains("/perkName: Strong", looks[0]);
        StringAssert.DoesNotContain("/value: 11", looks[0]);
        StringAssert.Contains("/value: 11", looks[1]);
        StringAssert.DoesNotContain("Exception", output);
    }

    // Three levels up leave one level after the perk, too few for a second: the perk dialog does not come back.
    [Test]
    public void PerkDialogIsNotShownAgainWithOneLevelLeft()
    {
        string output = GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(
            "key Q", "run 1", "gui Character", "run 1", "gui Hero", "run 1", "gui Add level", "run 1", "gui Add level", "run 1",
            "gui Add level", "run 1", "key Q", "run 1", "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/DialogButton", "run 5",
            "click " + Mate + "btnLevelUp", "run 5", "click UIManager/NURoot/NUChoosePerkDialog(Clone)/Main/List/template(Clone)", "run 5", "look"));
        // LastIndexOf keeps only what follows the perk pick, so the level 4 text and the missing
        // header are checked after the dialog was used.
        string after = output.Substring(output.LastIndexOf("> click UIManager/NURoot/NUChoosePerkDialog(Clone)", StringComparison.Ordinal));
        StringAssert.Contains(Mate + "txtLevel: 4", after);
        StringAssert.DoesNotContain("NUChoosePerkDialog(Clone)/Main/Header/Text", after);
        StringAssert.DoesNotContain("Exception", output);
    }

    // The crew's order modes (the repair and heal buttons' action visitors): each one left is exited once, when it is
    // replaced, also when a second order replaces the first without going back to the default.
    class OrderMode : BaseActionVisitor
    {
        public int Entered, Exited;
        public override IHoverVisitor HoverVisitor { get { return null; } }
        public override void OnEnter() { Entered++; }
        public override void OnExit() { Exited++; }
    }

    [Test]
    public void SecondOrderExitsTheFirstOrderMode()
    {
        OrderMode normal = new OrderMode(), repair = new OrderMode(), heal = new OrderMode();
        ActionVisitorHolder.SetDefaultActionVisitor(normal);
        ActionVisitorHolder.SetActionVisitor(repair);
        ActionVisitorHolder.SetActionVisitor(heal);
        Assert.AreEqual(1, repair.Exited, "the repair mode is left for the heal mode");
        Assert.AreEqual(1, normal.Exited);
        ActionVisitorHolder.ResetToDefault();
        // Traced: setting the default enters normal (Entered 1). Repair exits normal (Exited 1).
        // Heal exits repair (1). Reset exits heal (1) and enters normal again (Entered 2).
        Assert.AreEqual(new[] { 1, 1, 2, 1 }, new[] { repair.Exited, heal.Exited, normal.Entered, normal.Exited });
    }

    // A view's teardown (its icons and markers) runs when the engine destroys its object, as when Destroy is called;
    // a view component removed before it was bound to a model tears nothing down.
    class MarkedContext : BaseContext { }
    class MarkedModel : TypedModel<MarkedContext, MarkedModel>
    {
        protected override MarkedModel InitWithContext(MarkedContext context) { return this; }
    }
    class MarkedView : BaseView<MarkedModel, MarkedContext>
    {
        public int TornDown;
        protected override void OnDestroyUIInternal() { TornDown++; }
    }

    [Test]
    public void ViewDestroyedByTheEngineRemovesItsMarkers()
    {
        // Only bound is parented and given a model. The component on unbound stays without one.
        GameObject holder = new GameObject("holder"), bound = new GameObject("bound"), unbound = new GameObject("unbound");
        bound.transform.parent = holder.transform;
        MarkedView view = bound.AddComponent<MarkedView>(), spare = unbound.AddComponent<MarkedView>();
        view.InitView(new MarkedModel(), new MarkedContext());
        // The bound view goes with its whole GameObject, while for unbound only the component is
        // destroyed. The counts are read after one frame has run.
        UnityEngine.Object.DestroyImmediate(bound);
        UnityEngine.Object.DestroyImmediate(spare);
        EngineLoop.RunFrame();
        Assert.AreEqual(1, view.TornDown);
        Assert.AreEqual(0, spare.TornDown);
        // Destroying only the spare component leaves its GameObject in place.
        Assert.IsTrue(unbound != null, "removing the unbound view keeps its object");
    }
}
