/*
 * Item test fixture that builds a train and a test station before each test and destroys that
 * station afterwards.
 */
using NUnit.Framework;

[TestFixture]
public class ItemTests: BaseTest {

	[SetUp]
	public override void SetupTest() {
		base.SetupTest();
		TestHelper.CreateTrain(300, 4, 3, 3, 1);
		Station.CreateStationForUnitTests();
	}

	[TearDown]
	public override void FinalizeTest() {
		if(Station.Instance != null) {
			Station.Instance.DestroyForTests();
		}
		base.FinalizeTest();
	}

	[Test]
	public void EconomyItemCreationTest() { }
}
