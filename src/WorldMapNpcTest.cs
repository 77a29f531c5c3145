/*
 * Placeholder fixture: setup and teardown only defer to BaseTest, and the single test has an empty
 * body.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class WorldMapNpcTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    [Test]
    public void BaseTest()
    {
      
    }
}
