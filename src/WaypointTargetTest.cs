/*
 * NUnit tests for WaypointTarget on small hand-made graphs. DummyPosProvider maps a node's 2D
 * position (x, y) to the world point (x, 0, y), so distances can be worked out by hand. SetupTest
 * also creates the user train, which Advance reads when choosing a link at a reached node. The
 * tests never copy Advance's result back into the character, so every call measures again from the
 * start position. The expected values depend on that.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class WaypointTargetTest : BaseTest
{
    private Character _character;
    private WaypointTargetTest.DummyPosProvider _posProvider;

    public WaypointTargetTest()
      : base()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        // This character is the entity whose position each Advance starts from.
        this._character = TestHelper.CreateAllyCharacter("Walker", 30, 15, 15, 10, false);
        this._posProvider = new WaypointTargetTest.DummyPosProvider();
        // Must exist before any Advance reaches a node with outgoing links, since the link choice
        // reads Train.userTrain.
        TestHelper.CreateTrain(100f, 5, 3, 3, 1);
    }

    [Test]
    public void OneLinkAndEnd()
    {
        WaypointNode startNode = new WaypointNode();
        startNode.position = new Vector2(0.0f, 0.0f);
        startNode.Init(this._posProvider);
        WaypointNode endNode = new WaypointNode();
        endNode.position = new Vector2(1f, 0.0f);
        endNode.Init(this._posProvider);
        startNode.LinkWith(endNode, 1f);
        this._character.Position = this._posProvider.WorldPos(startNode.position);
        // startNode has a single link, so Instantiate's random pick always takes it.
        WaypointTarget target = WaypointTarget.Instantiate(this._character, startNode, float.MaxValue, null);
        Assert.IsNotTrue(target.IsOver);
        float deltaDist = 0.0f;
        // A zero budget leaves the position at the start node.
        Assert.AreEqual(this._posProvider.WorldPos(startNode.position), target.Advance(ref deltaDist));
        deltaDist = 0.5f;
        // Half of the 1-unit segment: the point (0.5, 0, 0).
        Assert.AreEqual(this._posProvider.WorldPos(startNode.position + endNode.position) * 0.5f, target.Advance(ref deltaDist));
        Assert.AreEqual(deltaDist, 0.0f);
        deltaDist = 1.5f;
        // The character was never moved, so this call measures from the start again. The budget of
        // 1.5 exceeds the 1-unit segment and the end node has no links, so the end position is
        // returned with 0.5 unspent and the target is over.
        Assert.AreEqual(this._posProvider.WorldPos(endNode.position), target.Advance(ref deltaDist));
        Assert.AreEqual(deltaDist, 0.5f);
        Assert.IsTrue(target.IsOver);
    }

    [Test]
    public void TwoLinks()
    {
        WaypointNode startNode = new WaypointNode();
        startNode.position = new Vector2(0.0f, 0.0f);
        startNode.Init(this._posProvider);
        WaypointNode middleNode = new WaypointNode();
        middleNode.position = new Vector2(1f, 0.0f);
        middleNode.Init(this._posProvider);
        WaypointNode endNode = new WaypointNode();
        endNode.position = new Vector2(1f, 1f);
        endNode.Init(this._posProvider);
        startNode.LinkWith(middleNode, 1f);
        middleNode.LinkWith(endNode, 1f);
        this._character.Position = this._posProvider.WorldPos(startNode.position);
        WaypointTarget target = WaypointTarget.Instantiate(this._character, startNode, float.MaxValue, null);
        float deltaDist = 1.5f;
        Vector3 expectedPos = Vector3.Lerp(this._posProvider.WorldPos(middleNode.position), this._posProvider.WorldPos(endNode.position), 0.5f);
        // 1.5 covers the 1-unit segment to (1,0,0), and the remaining 0.5 covers half of the
        // 1-unit segment to (1,0,1). This needs the middle node's only link to pass the train-size
        // filter with a positive weight; otherwise the walk would end on the middle node.
        Assert.AreEqual(expectedPos, target.Advance(ref deltaDist));
        Assert.AreEqual(deltaDist, 0.0f);
    }

    [Test]
    public void WaypointNode()
    {
        WaypointNode startNode = new WaypointNode();
        startNode.position = new Vector2(0.0f, 0.0f);
        startNode.Init(this._posProvider);
        WaypointNode middleNode = new WaypointNode();
        middleNode.position = new Vector2(1f, 0.0f);
        middleNode.Init(this._posProvider);
        WaypointNode endNode = new WaypointNode();
        endNode.position = new Vector2(1f, 1f);
        endNode.Init(this._posProvider);
        startNode.LinkWith(middleNode, 1f);
        middleNode.LinkWith(endNode, 1f);
        this._character.Position = this._posProvider.WorldPos(startNode.position);
        WaypointTarget target = WaypointTarget.Instantiate(this._character, startNode, float.MaxValue, null);
        // Same walk as TwoLinks, also checking that a start node with a link is not over.
        Assert.IsNotTrue(target.IsOver);
        float deltaDist = 1.5f;
        Vector3 expectedPos = Vector3.Lerp(this._posProvider.WorldPos(middleNode.position), this._posProvider.WorldPos(endNode.position), 0.5f);
        Assert.AreEqual(expectedPos, target.Advance(ref deltaDist));
        Assert.AreEqual(deltaDist, 0.0f);
    }

    [Test]
    public void SingleWaypointNode()
    {
        WaypointNode singleNode = new WaypointNode();
        singleNode.position = new Vector2(0.0f, 0.0f);
        singleNode.Init(this._posProvider);
        this._character.Position = this._posProvider.WorldPos(singleNode.position);
        WaypointTarget target = WaypointTarget.Instantiate(this._character, singleNode, float.MaxValue, null);
        float deltaDist = 10f;
        float initialDeltaDist = deltaDist;
        // Without links the target is over from creation, and Advance returns the entity position.
        Assert.IsTrue(target.IsOver);
        Assert.IsTrue(Mathf.Approximately((this._character.Position - target.Advance(ref deltaDist)).magnitude, 0.0f));
        // The early return spends nothing, so the budget comes back unchanged.
        Assert.IsTrue(Mathf.Approximately(deltaDist, initialDeltaDist));
    }

    [Test]
    public void CharacterMovementWithMiniGameData()
    {
        Character character = TestHelper.CreateEnemyCharacter("olli", 15, 10, 10, 10);
        MiniGame miniGame = TacticalPointInMiniGameSearchTest.CreateSimpledMiniGameWithGraph(character, new WalkableNodeTest.DummyPositionProvider(), new NodesPathfinder());
        // The character starts on its current node so the first segment begins there.
        character.SetPosition(miniGame.GetWaypointNode(character.MiniGameData.CurrentNodeId).GetWorldPosition());
        MiniGameData miniGameData = character.MiniGameData;
        WaypointNode waypointNode = miniGame.GetWaypointNode(miniGameData.CurrentNodeId);
        WaypointNode[] allNodes = miniGame.AllNodes;
        int length = allNodes.Length;
        IWalkable[] walkables = new IWalkable[length];
        // Every graph node, in AllNodes order, is handed to the checker as the expected path, so
        // the walk must visit the nodes in that order.
        for (int index = 0; index < length; ++index)
            walkables[index] = allNodes[index];
        // The character is both the moving entity and the data holder whose MiniGameData the
        // checker inspects.
        WaypointTarget target = WaypointTarget.Instantiate(character, waypointNode, float.MaxValue, character);
        WalkableTargetTest.CheckMiniGameDataCharacterMovement(character, miniGame, target, walkables);
    }

    private class DummyPosProvider : IWorldPositionProvider
    {
        /// <summary>
        /// Uses the 2D y as world z and fixes world y at 0.
        /// </summary>
        public Vector3 WorldPos(Vector2 localPos)
        {
            return new Vector3(localPos.x, 0, localPos.y);
        }
    }
}
