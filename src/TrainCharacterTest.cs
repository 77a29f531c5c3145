/*
 * Fixture with only a setup, which builds a new user train before each test.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class TrainCharacterTest : BaseTest
{
    public TrainCharacterTest()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(100, 5, 3, 3, 1);
    }
}
