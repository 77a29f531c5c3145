using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;

// The road bandits' fight (the README's travel lines up to the chat's Say 2), then the action scene's own controls.
static class Fight
{
    public const string Panel = "UIManager/NUWorldRoot/NUTrainControlPanel(Clone)";

    public const string Chat = "click UIManager/NURoot/NUPersonDialog(Clone)/Main/Chat/ChatWindow/NUChat/Main/ScrollArea/Mask/Rows/";

    public static string Play(params string[] lines)
    {
        return Play(new string[0], lines);
    }

    // The README's travel lines from Portland up to the bandits' stop on the road to Salem (their chat open).
    public static readonly string[] ToTheBandits = {
        "click UIManager/NURoot/NUPanelTop(Clone)/WMTButton", "run 60", "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2",
        "click UIManager/NURoot/UIWorldMapRouteDialog(Clone)/automaticallyBuyCoal",
        "click UIManager/NURoot/NUPanelTop(Clone)/WMTButton", "run 120", "click UIManager/NURoot/NUPanelTop(Clone)/WMTButton", "run 120",
        "click townObjectRootTr frame/townObjectRootTr/Salem", "run 2", "click UIManager/NURoot/UIWorldMapRouteDialog(Clone)/TravelButton", "run 400" };

    // The lines before the travel come right after the new game's.
    public static string Play(string[] before, params string[] lines)
    {
        return GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(before.Concat(ToTheBandits).Concat(new[] { Chat + "Say 2" }).Concat(lines).ToArray()));
    }
}

// The train control panel: the power slider speeds the train up, the brake stops it (a second brake on a standing train
// is refused), reverse with power takes it back; the hero rides the locomotive, so each 'where Hero' is the train's place.
[TestFixture]
public class TrainControlTests
{
    [Test]
    public void PowerBrakeAndReverseChangeTheTrainsSpeed()
    {
        string output = Fight.Play("run 100", "where Hero", "run 300", "where Hero", "set " + Fight.Panel + "/slider 1", "run 300",
            "where Hero", "run 300", "where Hero", "click " + Fight.Panel + "/btnBrake", "run 300", "where Hero", "click " + Fight.Panel + "/btnBrake",
            "run 300", "where Hero", "click " + Fight.Panel + "/btnReverse", "set " + Fight.Panel + "/slider 1", "run 300", "where Hero");
        float[] x = Regex.Matches(output, @"> Hero at \((-?[0-9.]+),").Cast<Match>()
            .Select(m => float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Assert.AreEqual(7, x.Length, output);
        Assert.Greater(x[3] - x[2], x[1] - x[0] + 1f, "full power runs faster than the start's half power");
        Assert.AreEqual(x[4], x[5], "braked, the train stands");
        Assert.Less(x[6], x[5] - 1f, "reversed with power, it runs back");
        StringAssert.DoesNotContain("Exception", output);
    }
}

// The sample level's missions: an enemy left to kill beside the distance; the locomotive destroyed (the debug panel's
// damage button) loses the fight, and the Fail dialog's Load Game loads the last save.
[TestFixture]
public class FightLossTests
{
    [Test]
    public void LocomotiveDestroyedLosesAndLoadGameLoadsTheLastSave()
    {
        const string damage = "gui <color=#FF0000FF>- HP</color>";
        const string saves = "UIManager/NURoot/NUSaveLoadDialog2(Clone)";
        string output = Fight.Play("run 300", "look", "key Q", "run 2", damage, "run 1", damage, "run 1", damage, "run 1", damage, "run 1",
            damage, "run 60", "look", "click UIManager/NURoot/NUInfoDialog(Clone)/midButton", "run 5", "look",
            "click " + saves + "/ScrollArea/Content/template(Clone)#2", "click " + saves + "/actionButton", "run 120", "look");
        string[] parts = output.Split(new[] { "> key Q" }, StringSplitOptions.None);
        StringAssert.Contains("missionDescription: 1 enemy left", parts[0]);
        StringAssert.Contains("BATTLE RESULT {Value=Lose}", parts[1]);
        StringAssert.Contains("NUInfoDialog(Clone)/Panel/TU/TopLabel: Fail", parts[1]);
        StringAssert.Contains("midButtonText: Load Game", parts[1]);
        StringAssert.Contains(saves + "/Panel/TU/TopLabel: Load Game", parts[1]);
        StringAssert.Contains("> scene Portland", parts[1]);
        StringAssert.DoesNotContain("Exception", output);
    }
}


// An order to shoot: the hero takes the hired mercenary's revolver from the chest (the items example), the train brakes
// in the Road Bandit's range, and the hero, picked on the crew panel, is ordered to shoot him (the action panel's shoot
// button, then a click on him) until he is dead: the fight is won on AllEnemiesDead with the distance not covered.
[TestFixture]
public class OrderedShotTests
{
    [Test]
    public void HeroOrderedToShootKillsTheBandit()
    {
        const string Mate = "UIManager/NURoot/NUTeammateDialog(Clone)/NUTeammate/";
        string[] hire = { "click Mercenary", "run 100", Fight.Chat + "Say 2", "run 100", Fight.Chat + "Say 6", "run 100",
            "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/DialogButton", "run 5",
            "drag " + Mate + "MainPanel/panelInventory/Inventory/NUPersonInventory/chest/slots/SlotItem(Clone) " + Mate + "nuPersonEquipped/Primary/ItemSlot",
            "run 5", "key Escape", "run 5" };
        List<string> lines = new List<string> { "run 1200", "click " + Fight.Panel + "/btnBrake" };
        for (int i = 0; i < 9; i++)
            lines.AddRange(new[] { "click UIManager/NURoot/NUCharacterPanel(Clone)/bigMate(Clone)/Icon", "run 1",
                "click UIManager/NURoot/NUActionPanelView(Clone)/headActionButton/button", "click Road Bandit", i == 5 ? "run 600" : "run 70" });
        lines.AddRange(new[] { "run 120", "look" });
        string output = Fight.Play(hire, lines.ToArray());
        string fight = output.Substring(output.IndexOf("> scene MainActionScene", StringComparison.Ordinal));
        StringAssert.Contains("missionDescription: 0 enemies left", fight);
        StringAssert.DoesNotContain("missionDescription: 0m", fight);
        StringAssert.Contains("BATTLE RESULT {Value=Win}", fight);
        StringAssert.Contains("TopLabel: Victory", fight);
        StringAssert.DoesNotContain("Exception", output);
    }
}

// A sprite-sheet effect as it is made from a TextureAnimation (size 2 by 1, three frames at 25 a second) and played, then
// stepped a frame (0.05 s) at a time: each playing effect is a quad of the effect's mesh, two triangles.
[TestFixture]
public class SpriteSheetEffectTests
{
    static SpriteSheetEffect Effect(string name, bool looped, out UnityEngine.Mesh mesh)
    {
        TextureAnimation animation = new UnityEngine.GameObject(name).AddComponent<TextureAnimation>();
        animation.size = new UnityEngine.Vector2(2, 1);
        animation.clip = new TextureAnimation.Clip { frames = new[] { new TextureAnimation.Frame(), new TextureAnimation.Frame(), new TextureAnimation.Frame() }, looped = looped };
        SpriteSheetEffect effect = new SpriteSheetEffect(animation);
        mesh = UnityEngine.GameObject.Find("BakedEffect_" + name).GetComponent<UnityEngine.MeshFilter>().sharedMesh;
        return effect;
    }

    static readonly int[] Quad = { 0, 1, 3, 1, 2, 3 };

    [Test]
    public void LoopedEffectKeepsPlayingAndAnEndedOneIsCleared()
    {
        UnityEngine.Mesh looped, once;
        SpriteSheetEffect loopedEffect = Effect("LoopedSmoke", true, out looped);
        SpriteSheetEffect onceEffect = Effect("OneBlast", false, out once);
        loopedEffect.Play(UnityEngine.Vector3.zero, UnityEngine.Vector3.right, UnityEngine.Vector3.up);
        onceEffect.Play(UnityEngine.Vector3.zero, UnityEngine.Vector3.right, UnityEngine.Vector3.up);
        loopedEffect.Update(0.01f);
        onceEffect.Update(0.01f);
        CollectionAssert.AreEqual(Quad, once.triangles.Take(6).ToArray(), "the effect is drawn");
        for (int i = 0; i < 5; i++)
        {
            loopedEffect.Update(0.05f);
            onceEffect.Update(0.05f);
        }
        CollectionAssert.AreEqual(Quad, looped.triangles.Take(6).ToArray(), "a looped effect plays on past its first frames");
        CollectionAssert.AreEqual(new int[6], once.triangles.Take(6).ToArray(), "an effect past its last frame is no longer drawn");
    }

    [Test]
    public void MovingEffectIsAStripAsWideAsTheEffect()
    {
        UnityEngine.Mesh mesh;
        SpriteSheetEffect effect = Effect("Trail", true, out mesh);
        TextureAnimation.Clip clip = UnityEngine.GameObject.Find("Trail").GetComponent<TextureAnimation>().clip;
        effect.Play(clip, UnityEngine.Vector3.zero, new UnityEngine.Vector3(10, 0, 0), 5f);
        for (int i = 0; i < 3; i++)
            effect.Update(0.05f);
        UnityEngine.Vector3[] v = mesh.vertices;
        CollectionAssert.AreEqual(Quad, mesh.triangles.Take(6).ToArray());
        Assert.AreEqual(new UnityEngine.Vector3(0, 0, 0.5f), v[0], "the strip's top edge starts half the effect's width to the side of the start");
        Assert.AreEqual(new UnityEngine.Vector3(0, 0, -0.5f), v[3], "its bottom edge, to the other side");
    }
}
