using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;

// The sample level's event marker picks Ambush_1 or Ambush_2 at random (the engine's clock-seeded Random), so the fight
// is played again until Ambush_2, the mini game with tactical points, is picked; its enemy, the Road Bandit, walks from
// his spawn to the shelter and stands in one of its slots (half a metre from the shelter's centre).
[TestFixture]
public class MiniGameTests
{
    // The x and z of a 'where' line's position, or null when the object is not there.
    static float[] At(string output, string name)
    {
        Match m = Regex.Match(output, "> " + Regex.Escape(name) + @" at \((-?[0-9.]+), -?[0-9.]+, (-?[0-9.]+)\)");
        return m.Success ? new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) } : null;
    }

    [Test]
    public void EnemyTakesTheShelterOfTheSecondMiniGame()
    {
        string output = null;
        float[] shelter = null;
        for (int i = 0; i < 20 && shelter == null; i++)
        {
            output = Fight.Play("run 200", "where Road Bandit", "where TacticalPoint_Shelter(Clone)", "where TacticalPoint_ShootingPoint(Clone)");
            StringAssert.DoesNotContain("Exception", output);
            shelter = At(output, "TacticalPoint_Shelter(Clone)");
        }
        Assert.IsNotNull(shelter, "Ambush_2 not picked in twenty fights: " + output);
        Assert.IsNotNull(At(output, "TacticalPoint_ShootingPoint(Clone)"), output);
        float[] bandit = At(output, "Road Bandit");
        Assert.IsNotNull(bandit, output);
        double d = System.Math.Sqrt((bandit[0] - shelter[0]) * (bandit[0] - shelter[0]) + (bandit[1] - shelter[1]) * (bandit[1] - shelter[1]));
        // Each place is printed to one decimal, so the distance between the two prints is within 0.15 of the true one.
        Assert.AreEqual(0.5, d, 0.15, "the bandit stands in a shelter slot: " + output);
    }
}

// A searcher on no node (as a transport's rider and passenger start in the mini game) may take any tactical point: the
// path it is given then leads straight to the point and its slot.
[TestFixture]
public class MiniGameSearchFromNoNodeTests : BaseTest
{
    [Test]
    public void SearcherOnNoNodeGoesStraightToThePoint()
    {
        var nodes = new System.Collections.Generic.List<WaypointNode> {
            new WaypointNode { position = new UnityEngine.Vector2(0f, 0f), Id = 0 }, new WaypointNode { position = new UnityEngine.Vector2(4f, 0f), Id = 1 } };
        foreach (WaypointNode node in nodes) node.Init(new WalkableNodeTest.DummyPositionProvider());
        nodes[0].LinkWith(nodes[1], 1f);
        nodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        Character rider = TestHelper.CreateEnemyCharacter("rider");
        MiniGame miniGame = TacticalPointInMiniGameSearchTest.CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(nodes, new[] { rider }, new NodesPathfinder());
        rider.MiniGameData = new MiniGameData(miniGame, miniGame.Id, null);
        Assert.AreEqual(nodes[1], miniGame.FindTacticalPointPathFillData(new NodeSearchProperties { searcher = rider }));
        Assert.AreEqual(new IWalkable[] { nodes[1], nodes[1].TacticalPoint.GetSlot(0) }, rider.MiniGameData.Target.Path);
    }
}

// The road bandits' chase answer (Full steam ahead!) names the courier level: its TimeLeftMission shows the time left
// beside the distance; covered in time, the Courier Task dialog reports Task Complete and Continue goes on to Salem.
// With the train braked the time runs out: Task Failed, and Continue takes the train to Salem a third of a day later.
[TestFixture]
public class CourierLevelTests
{
    const string Dialog = "UIManager/NURoot/NUInfoDialog(Clone)";

    static string Chase(params string[] lines)
    {
        return GameRun.Play(GameRun.NewDataDir(), GameRun.AfterNewGame(Fight.ToTheBandits.Concat(new[] { Fight.Chat + "Say 3" }).Concat(lines).ToArray()));
    }

    [Test]
    public void CoveredInTimeCompletesTheCourierTask()
    {
        string output = Chase("run 300", "look", "run 1700", "look", "click " + Dialog + "/yesButton", "run 200", "look");
        StringAssert.Contains("template(Clone)#2/missionDescription: 36s", output);
        StringAssert.Contains(Dialog + "/Panel/TU/TopLabel: Courier Task", output);
        StringAssert.Contains(Dialog + "/headerText: Task Complete", output);
        StringAssert.Contains("> scene Salem", output);
        StringAssert.DoesNotContain("Exception", output);
    }

    [Test]
    public void BrakedTheTimeRunsOutAndTheTaskFails()
    {
        string output = Chase("run 300", "click " + Fight.Panel + "/btnBrake", "run 2300", "look", "click " + Dialog + "/yesButton", "run 200", "look");
        StringAssert.Contains("template(Clone)#2/missionDescription: FAILED", output);
        StringAssert.Contains(Dialog + "/headerText: Task Failed", output);
        StringAssert.Contains("BATTLE RESULT {Value=Lose}", output);
        StringAssert.Contains("DateText: 26 Aug 1860", output);
        StringAssert.DoesNotContain("Exception", output);
    }
}
