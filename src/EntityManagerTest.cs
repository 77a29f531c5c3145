/*
 * Tests `FireManager.GetNearestInCarriage` on one carriage grid of a train built in setup. Fires
 * are added one by one, each nearer to a fixed query cell than the last, and the result must
 * follow the nearest.
 */
using NUnit.Framework;

[TestFixture]
public class EntityManagerTest : BaseTest
{
    Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        _train = TestHelper.CreateTrain(100, 5, 4, 3, 1);
    }

    [Test]
    public void GetNearestInCarriageTest()
    {
        // Queries are made from cell [1,1] of carriage 4.
        var carriage = _train.GetCarriage(4);
        var cell = carriage.Grid[1, 1];
        var pos = cell.Position;

        // A null grid yields null, and a grid with no fire yields null too.
        Assert.IsTrue(FireManager.instance.GetNearestInCarriage(null, cell.Position, false) == null);
        Assert.IsTrue(FireManager.instance.GetNearestInCarriage(carriage.Grid, pos, false) == null);

        // Fire at [3,0] is two columns and one row away from [1,1], so it is the only candidate.
        Fire fire1 = carriage.SpawnFire(carriage.Grid[3, 0].Position, FireType.Small);
        Assert.IsNotNull(fire1);
        Assert.IsTrue(FireManager.instance.GetNearestInCarriage(null, cell.Position, false) == null);
        Assert.IsTrue(FireManager.instance.GetNearestInCarriage(carriage.Grid, pos, false) == fire1);

        // [2,2] is one step away on each axis, nearer than [3,0], so it takes over.
        Fire fire2 = carriage.SpawnFire(carriage.Grid[2, 2].Position, FireType.Small);
        Assert.IsNotNull(fire2);
        Assert.IsTrue(FireManager.instance.GetNearestInCarriage(carriage.Grid, pos, false) == fire2);

        // [1,2] is one step along a single axis and becomes the nearest.
        Fire fire3 = carriage.SpawnFire(carriage.Grid[1, 2].Position, FireType.Small);
        Assert.IsNotNull(fire3);
        Assert.IsTrue(FireManager.instance.GetNearestInCarriage(carriage.Grid, pos, false) == fire3);
    }
}
