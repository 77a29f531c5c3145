/*
 * Tests Train.BuildPath, which fills a caller-supplied PathNode array with the waypoints from a
 * character's current cell to a target cell and returns how many it wrote. The forward case checks
 * that a path into the next carriage passes through the current carriage's tail link and then the
 * next carriage's head link. The backward case checks that the opposite direction uses the reverse
 * order.
 */
using System;
using NUnit.Framework;
using UnityEngine;
using GOAP;
using Random = UnityEngine.Random;

[TestFixture]
public class CellTargetTest : BaseTest
{
    private Character _character;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 5, 7, 3);
        _train = Train.userTrain;
        _character = TestHelper.CreateAllyCharacter("1", 30, 15, 15, 10, false);
    }

    [Test]
    public void SimpleTest()
    {
        var carriage = Train.userTrain.GetCarriage(1);
        var sourceCell = carriage.Grid[3, 1];
        _train.SpawnCharacter(_character, sourceCell, 1);


        // One 32-slot buffer is reused for every call, and only the first nodesCount entries
        // matter after each one.
        var path = new Train.PathNode[32];
        int nodesCount = Train.userTrain.BuildPath(_character, sourceCell, path);

        // The character already stands on sourceCell, so no waypoints are needed.
        Assert.AreEqual(nodesCount, 0);

        var destCell = carriage.Grid[3, 2];
        nodesCount = Train.userTrain.BuildPath(_character, destCell, path);

        Assert.AreEqual(nodesCount, 1);
        Assert.AreEqual(path[0].provider.Position, destCell.Position);

        var secondCarriage = Train.userTrain.GetCarriage(2);
        var thirdCell = secondCarriage.Grid[0, 0];

        nodesCount = Train.userTrain.BuildPath(_character, thirdCell, path);

        // Three nodes: carriage 1's tail link, carriage 2's head link, then the target cell.
        Assert.AreEqual(nodesCount, 3);
        Assert.AreEqual(path[2].provider.Position, thirdCell.Position);
        Assert.AreEqual(path[1].provider.Position, secondCarriage.CarriageLinkHead.Position);
        Assert.AreEqual(path[0].provider.Position, carriage.CarriageLinkTail.Position);
    }

    [Test]
    public void BackwardPathTest()
    {
        Carriage carriage = Train.userTrain.GetCarriage(2);
        Cell sourceCell = carriage.Grid[1, 1];
        _train.SpawnCharacter(_character, sourceCell, 2);

        var path = new Train.PathNode[32];
        Carriage firstCarriage = Train.userTrain.GetCarriage(1);
        Cell firstCarriageCell = firstCarriage.Grid[0, 0];
        int nodesCount = Train.userTrain.BuildPath(_character, firstCarriageCell, path);

        // Going from carriage 2 back to carriage 1 flips the link order: the current carriage's
        // head comes first, then carriage 1's tail.
        Assert.AreEqual(nodesCount, 3);
        Assert.AreEqual(path[2].provider.Position, firstCarriageCell.Position);
        Assert.AreEqual(path[1].provider.Position, firstCarriage.CarriageLinkTail.Position);
        Assert.AreEqual(path[0].provider.Position, carriage.CarriageLinkHead.Position);
    }
}
